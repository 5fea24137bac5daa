/*
 * Edits the branding values held in LessonSettings: a name, three contact lines and one image file
 * kept in the application images directory. Each text setter stores its value and persists it only
 * when SetValue reports a change. The image comes from a file picker that the view supplies
 * through ShowImageFilePicker. It is copied into the images directory, and its file name is saved.
 * Image rebuilds a bitmap from the stored name on every read, and CanRemoveImage tracks whether an
 * image is set.
 */
using System;
using System.IO;
using System.Linq.Expressions;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.LessonSharing;

namespace TelnoRen.ViewModel.Settings.LessonSharing;

public sealed class LessonBrandingSettingsVM : ViewModelBase, ILessonBrandingSettingsVM
{
    private readonly LessonSettings _lessonSettings;
    private readonly IApplicationPaths _applicationPaths;
    private DelegateCommand? _selecteImageCommand;
    private string _name = null!;
    private string _contactInformation = null!;
    private string? _contactInformation2;
    private string? _contactInformation3;

    public LessonBrandingSettingsVM(
        LessonSettings lessonSettings,
        ILicensedProductModel productModel,
        IApplicationPaths applicationPaths)
    {
        _lessonSettings = lessonSettings;
        _applicationPaths = applicationPaths;

        // CanRemoveImage starts true only when the stored file name exists on disk; a stale name
        // leaves it false.
        if (_lessonSettings.ImageFileName != null)
        {
            var imagePath = Path.Combine(_applicationPaths.ImagesDir.FullName, _lessonSettings.ImageFileName);
            CanRemoveImage = File.Exists(imagePath);
        }

        // Assigning through the setter also writes the value back to settings and clears
        // UseLicenseNameAsName whenever the value differs from the field's initial null.
        Name = _lessonSettings.UseLicenseNameAsName
            ? productModel.ProductOwner
            : _lessonSettings.Name;

        ContactInformation = _lessonSettings.ContactInformation;
        ContactInformation2 = _lessonSettings.ContactInformation2;
        ContactInformation3 = _lessonSettings.ContactInformation3;
    }

    /// <summary>
    /// The view must handle this and return the chosen file or null; with no handler the command
    /// does nothing.
    /// </summary>
    public event Func<FileInfo?>? ShowImageFilePicker;
    public ICommand SelectImageCommand => _selecteImageCommand ??= new DelegateCommand(SelectImage);


    private void SelectImage()
    {
        // A null result leaves everything unchanged. A failed delete of the old image is logged
        // and the new image is still copied.
        var filePath = ShowImageFilePicker?.Invoke();
        if (filePath != null)
        {
            if (_lessonSettings.ImageFileName != null)
            {
                try
                {
                    var fileInfo = new FileInfo(Path.Combine(_applicationPaths.ImagesDir.FullName, _lessonSettings.ImageFileName));
                    if (fileInfo.Exists)
                    {
                        fileInfo.Delete();
                    }
                }
                catch (Exception ex)
                {
                    Log.VM.Error(ex, "Failed to delete old image");
                }
            }

            // Only the file name is kept, so a picked file overwrites any image already stored
            // under that name.
            filePath.CopyTo(Path.Combine(_applicationPaths.ImagesDir.FullName, filePath.Name), overwrite: true);
            _lessonSettings.UpdateAndSaveIfNeeded(x => x.ImageFileName, filePath.Name);
            CanRemoveImage = true;
            // Image builds a new bitmap per read, so raising the change makes bindings load the
            // new file.
            RaisePropertyChanged(() => Image);
        }
    }

    public ICommand RemoveImageCommand => _removeImageCommand ??= new DelegateCommand(RemoveImage);

    public bool CanRemoveImage
    {
        get => _canRemoveImage;
        private set => SetValue(ref _canRemoveImage, value, false, nameof(CanRemoveImage));
    }

    private void RemoveImage()
    {
        var imageFileName = _lessonSettings.ImageFileName;
        // Clears the stored name by direct assignment, not through UpdateAndSaveIfNeeded. If the
        // delete fails, it is logged and the UI still shows no image.
        _lessonSettings.ImageFileName = null;
        if (imageFileName != null)
        {
            var imagePath = Path.Combine(_applicationPaths.ImagesDir.FullName, imageFileName);
            try
            {
                File.Delete(imagePath);
            }
            catch (Exception ex)
            {
                Log.VM.Warn(ex, "Unable to delete lesson branding image");
            }
        }

        CanRemoveImage = false;
        RaisePropertyChanged(() => Image);
    }


    public string Name
    {
        get => _name;
        set
        {
            // Persists only after SetValue reports a change; typing a name also turns off using
            // the product owner as the name.
            if (!SetValue(ref _name, value, false, nameof(Name)))
            {
                return;
            }

            _lessonSettings.UpdateAndSaveIfNeeded(x => x.Name, value);
            _lessonSettings.UpdateAndSaveIfNeeded(x => x.UseLicenseNameAsName, false);
        }
    }

    public string ContactInformation
    {
        get => _contactInformation;
        set
        {
            if (!SetValue(ref _contactInformation, value, false, nameof(ContactInformation)))
            {
                return;
            }

            _lessonSettings.UpdateAndSaveIfNeeded(x => x.ContactInformation, value);
        }
    }

    public string? ContactInformation2
    {
        get => _contactInformation2;
        set
        {
            if (!SetValue(ref _contactInformation2, value, false, nameof(ContactInformation2)))
            {
                return;
            }

            _lessonSettings.UpdateAndSaveIfNeeded(x => x.ContactInformation2, value);
        }
    }

    public string? ContactInformation3
    {
        get => _contactInformation3;
        set
        {
            if (!SetValue(ref _contactInformation3, value, false, nameof(ContactInformation3)))
            {
                return;
            }

            _lessonSettings.UpdateAndSaveIfNeeded(x => x.ContactInformation3, value);
        }
    }

    public BitmapImage? Image
    {
        get
        {
            if (_lessonSettings.ImageFileName != null)
            {
                var imagePath = Path.Combine(_applicationPaths.ImagesDir.FullName, _lessonSettings.ImageFileName);
                var src = new BitmapImage();
                src.BeginInit();
                src.CreateOptions = BitmapCreateOptions.DelayCreation;
                // OnLoad caches the decoded image in memory and releases the file, so SelectImage
                // and RemoveImage can delete it later.
                src.CacheOption = BitmapCacheOption.OnLoad;
                src.UriSource = new Uri(imagePath, UriKind.Absolute);
                src.EndInit();
                return src;
            }

            return null;
        }
    }

    private bool _canRemoveImage;
    private ICommand? _removeImageCommand;
}

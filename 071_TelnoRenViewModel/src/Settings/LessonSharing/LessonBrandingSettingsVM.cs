/*
 * View model for the lesson branding settings: a display name, three contact lines and an optional
 * image kept in the application's images directory. Each text setter saves to LessonSettings only
 * when the value really changed. The image commands copy or delete the file under the images
 * directory and store only its file name in settings. They then raise change notifications for
 * Image and CanRemoveImage so the view rebuilds the bitmap. The view supplies the file dialog
 * through the ShowImageFilePicker event; with no subscriber, or a null result, selecting does
 * nothing.
 */
using System;
using System.IO;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ReactiveUI;
using TelnoRen.Installation.Info;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.LessonSharing;

namespace TelnoRen.ViewModel.Settings.LessonSharing;

public sealed class LessonBrandingSettingsVM : ReactiveObject, ILessonBrandingSettingsVM
{
    private readonly LessonSettings _lessonSettings;
    private readonly IApplicationPaths _applicationPaths;
    private ICommand? _selecteImageCommand;
    private string _name;
    private string _contactInformation;
    private string _contactInformation2;
    private string _contactInformation3;
    private ICommand? _removeImageCommand;
    private bool _canRemoveImage;

    public LessonBrandingSettingsVM(
        LessonSettings lessonSettings,
        ILicensedProductModel productModel,
        IApplicationPaths applicationPaths)
    {
        _lessonSettings = lessonSettings;
        _applicationPaths = applicationPaths;

        // CanRemoveImage stays false unless the stored file name still points to an existing file
        // in the images directory.
        if (_lessonSettings.ImageFileName != null)
        {
            var currentImagePath = Path.Combine(_applicationPaths.ImagesDir.FullName, _lessonSettings.ImageFileName);
            CanRemoveImage = File.Exists(currentImagePath);
        }

        // This assignment goes through the Name setter, which compares against the still-unset
        // backing field. So any non-null value here is saved to settings and UseLicenseNameAsName
        // is set to false.
        Name = _lessonSettings.UseLicenseNameAsName ? productModel.ProductOwner : _lessonSettings.Name;
        ContactInformation = _lessonSettings.ContactInformation;
        ContactInformation2 = _lessonSettings.ContactInformation2;
        ContactInformation3 = _lessonSettings.ContactInformation3;
    }

    public ICommand SelectImageCommand => _selecteImageCommand ??= ReactiveCommand.Create(SelectImage);

    private void SelectImage()
    {
        var newFile = ShowImageFilePicker?.Invoke();
        if (newFile != null)
        {
            // The old image is deleted before the new one is copied in. A failure is only logged,
            // so a locked or vanished old file does not stop a new image from being chosen.
            if (_lessonSettings.ImageFileName != null)
            {
                try
                {
                    var currentImagePath = Path.Combine(_applicationPaths.ImagesDir.FullName, _lessonSettings.ImageFileName);
                    var currentImageFile = new FileInfo(currentImagePath);

                    if (currentImageFile.Exists)
                    {
                        currentImageFile.Delete();
                    }
                }
                catch (Exception e)
                {
                    Log.VM.Error(e, $"Failed to delete old image");
                }
            }

            // The copy overwrites a file of the same name. Only the bare name is stored, and Image
            // rebuilds the full path from ImagesDir each time.
            newFile.CopyTo(Path.Combine(_applicationPaths.ImagesDir.FullName, newFile.Name), true);
            _lessonSettings.UpdateAndSaveIfNeeded(v => v.ImageFileName, newFile.Name);

            CanRemoveImage = true;
            // Raising Image makes bindings call the getter again, which loads a fresh bitmap from
            // disk.
            this.RaisePropertyChanged(nameof(Image));
        }
    }

    public ICommand RemoveImageCommand => _removeImageCommand ??= ReactiveCommand.Create(RemoveImage);

    public bool CanRemoveImage
    {
        get => _canRemoveImage;
        private set => this.RaiseAndSetIfChanged(ref _canRemoveImage, value);
    }

    private void RemoveImage()
    {
        if (_lessonSettings.ImageFileName != null)
        {
            var currentImagePath = Path.Combine(_applicationPaths.ImagesDir.FullName, _lessonSettings.ImageFileName);
            try
            {
                // File.Delete does not throw when the file is already gone. Other failures are
                // logged as a warning, and the stored name is cleared anyway.
                File.Delete(currentImagePath);
            }
            catch (Exception e)
            {
                Log.VM.Warn(e, "Unable to delete lesson branding image");
            }
        }

        // Set directly on the settings object, not through UpdateAndSaveIfNeeded as SelectImage
        // does.
        _lessonSettings.ImageFileName = null;

        CanRemoveImage = false;
        this.RaisePropertyChanged(nameof(Image));
    }

    public event Func<FileInfo?>? ShowImageFilePicker;

    public string Name
    {
        get => _name;
        set
        {
            // The old value is kept so that settings are written only on a real change. A
            // hand-edited name also turns off UseLicenseNameAsName, so the typed name is kept over
            // the license owner next time.
            var oldValue = _name;
            this.RaiseAndSetIfChanged(ref _name, value);
            if (!Equals(oldValue, _name))
            {
                _lessonSettings.UpdateAndSaveIfNeeded(v => v.Name, value);
                _lessonSettings.UpdateAndSaveIfNeeded(v => v.UseLicenseNameAsName, false);
            }
        }
    }

    public string ContactInformation
    {
        get => _contactInformation;
        set
        {
            var oldValue = _contactInformation;
            // Same write-through pattern as Name, without touching UseLicenseNameAsName.
            this.RaiseAndSetIfChanged(ref _contactInformation, value);
            if (!Equals(oldValue, _contactInformation))
            {
                _lessonSettings.UpdateAndSaveIfNeeded(v => v.ContactInformation, value);
            }
        }
    }

    public string ContactInformation2
    {
        get => _contactInformation2;
        set
        {
            var oldValue = _contactInformation2;
            this.RaiseAndSetIfChanged(ref _contactInformation2, value);
            if (!Equals(oldValue, _contactInformation2))
            {
                _lessonSettings.UpdateAndSaveIfNeeded(v => v.ContactInformation2, value);
            }
        }
    }

    public string ContactInformation3
    {
        get => _contactInformation3;
        set
        {
            var oldValue = _contactInformation3;
            this.RaiseAndSetIfChanged(ref _contactInformation3, value);
            if (!Equals(oldValue, _contactInformation3))
            {
                _lessonSettings.UpdateAndSaveIfNeeded(v => v.ContactInformation3, value);
            }
        }
    }

    public BitmapImage? Image
    {
        get
        {
            // No stored file name means no image, and the view gets null.
            if (_lessonSettings.ImageFileName != null)
            {
                var currentImagePath = Path.Combine(_applicationPaths.ImagesDir.FullName, _lessonSettings.ImageFileName);

                // A new BitmapImage is built on every get. IgnoreImageCache makes a replaced file
                // at the same path be read again rather than served from the cache.
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                // BitmapImage.UriSource must be in a BeginInit/EndInit block
                bmp.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                // Prevents the locked till app is closed issue
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.UriSource = new Uri(currentImagePath, UriKind.Absolute);
                bmp.EndInit();
                return bmp;
            }

            return null;
        }
    }
}

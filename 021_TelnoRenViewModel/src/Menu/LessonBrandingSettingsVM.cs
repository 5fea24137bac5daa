/*
 * View model for editing the lesson branding settings: a display name, three contact lines and an
 * optional image. Each edit is written straight back to the shared LessonSettings object, which is
 * then saved. Only the image's file name is stored in the settings, while the file itself is
 * copied into the application's images directory. Selecting an image raises ShowImageFilePicker so
 * the view can return a chosen file. Selecting or removing an image updates CanRemoveImage and
 * raises a change notification for Image, which is rebuilt from the stored name each time it is
 * read.
 */
using System;
using System.IO;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MelraLin.WpfFramework.VM;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu
{
	public class LessonBrandingSettingsVM : ViewModelBase, ILessonBrandingSettingsVM
	{
		private readonly LessonSettings _lessonSettings;
		private readonly IApplicationPaths _applicationPaths;
		private DelegateCommand _selecteImageCommand;
		private string _name;
		private string _contactInformation;
		private string _contactInformation2;
		private string _contactInformation3;
		private ICommand _removeImageCommand;
		private bool _canRemoveImage;

		public LessonBrandingSettingsVM( LessonSettings lessonSettings, ILicensedProductModel productModel, IApplicationPaths applicationPaths )
		{
			_lessonSettings = lessonSettings;
			_applicationPaths = applicationPaths;

			// CanRemoveImage starts false and becomes true only when the stored name points at a
			// file that exists in the images directory.
			if( _lessonSettings.ImageFileName != null )
			{
				var imagePath = Path.Combine( _applicationPaths.ImagesDir.FullName, _lessonSettings.ImageFileName );
				CanRemoveImage = File.Exists( imagePath );
			}

			// These assignments go through the public setters, so any value that differs from the
			// initially null field runs the same write-back and save as a user edit.
			Name = _lessonSettings.UseLicenseNameAsName
				? productModel.ProductOwner
				: _lessonSettings.Name;

			ContactInformation = _lessonSettings.ContactInformation;
			ContactInformation2 = _lessonSettings.ContactInformation2;
			ContactInformation3 = _lessonSettings.ContactInformation3;
		}

		public ICommand SelectImageCommand => _selecteImageCommand ?? ( _selecteImageCommand = new DelegateCommand( SelectImage ) );

	
		/// <summary>
		/// A null result from the picker means there is no handler or nothing was chosen, and
		/// nothing changes. If deleting the previous image fails, the error is logged and the new
		/// image is still copied in.
		/// </summary>
		private void SelectImage()
		{
			var imageFile = ShowImageFilePicker?.Invoke();
			if( imageFile != null )
			{
				if(_lessonSettings.ImageFileName != null )
				{
					try
					{
						var oldImage = new FileInfo( Path.Combine( _applicationPaths.ImagesDir.FullName, _lessonSettings.ImageFileName ) );
						if( oldImage.Exists )
						{
							oldImage.Delete();
						}
					} catch( Exception ex )
					{
						Log.VM.Error( ex, $"Failed to delete old image" );
					}
				}

				// The copy keeps the source file name and overwrites any file of that name already
				// in the images directory.
				imageFile.CopyTo( Path.Combine( _applicationPaths.ImagesDir.FullName, imageFile.Name ), overWrite: true );

				// The settings are updated only after the copy has returned, so the stored name
				// refers to a file that was copied into the images directory.
				_lessonSettings.ImageFileName = imageFile.Name;
				_lessonSettings.Save();

				CanRemoveImage = true;
				RaisePropertyChanged( () => Image );
			}

		}

		public ICommand RemoveImageCommand => _removeImageCommand ?? ( _removeImageCommand = new DelegateCommand( RemoveImage ) );

		public bool CanRemoveImage
		{
			get => _canRemoveImage;
			private set => SetValue( ref _canRemoveImage, value );
		}

		/// <summary>
		/// The stored name is cleared and saved even when deleting the file fails; that failure is
		/// only logged as a warning.
		/// </summary>
		private void RemoveImage()
		{
			if( _lessonSettings.ImageFileName != null )
			{
				var imagePath = Path.Combine( _applicationPaths.ImagesDir.FullName, _lessonSettings.ImageFileName );

				try
				{
					File.Delete( imagePath );
				}
				catch( Exception ex )
				{
					Log.VM.Warn( ex, "Unable to delete lesson branding image" );
				}
			}

			_lessonSettings.ImageFileName = null;
			_lessonSettings.Save();

			CanRemoveImage = false;
			RaisePropertyChanged( () => Image );
		}

		/// <summary>
		/// Invoking a Func event returns the result of the last subscribed handler.
		/// </summary>
		public event Func<FileInfo> ShowImageFilePicker;

		public string Name
		{
			get => _name;
			set
			{
				var changed = SetValue( ref _name, value );

				if( changed == false )
					return;

				// The settings are saved when the stored name differs or when the license-owner
				// flag is set. Any edit therefore clears UseLicenseNameAsName, so the typed name
				// is used from then on.
				if( _lessonSettings.Name != value || _lessonSettings.UseLicenseNameAsName )
				{ 
					_lessonSettings.Name = value;
					_lessonSettings.UseLicenseNameAsName = false;
					_lessonSettings.Save();
				}

			}
		}

		public string ContactInformation
		{
			get => _contactInformation;
			set
			{
				// SetValue returns false when the value is unchanged, so no save happens.
				var changed = SetValue( ref _contactInformation, value );
				if( changed == false )
					return;

				_lessonSettings.ContactInformation = value;
				_lessonSettings.Save();
			}
		}

		public string ContactInformation2
		{
			get => _contactInformation2;
			set
			{
				var changed = SetValue( ref _contactInformation2, value );
				if( changed == false )
					return;

				_lessonSettings.ContactInformation2 = value;
				_lessonSettings.Save();
			}
		}

		public string ContactInformation3
		{
			get => _contactInformation3;
			set
			{
				var changed = SetValue( ref _contactInformation3, value );
				if( changed == false )
					return;

				_lessonSettings.ContactInformation3 = value;
				_lessonSettings.Save();
			}
		}

		/// <summary>
		/// Returns null when no name is stored. Otherwise each read builds a new bitmap from the
		/// path.
		/// </summary>
		public BitmapImage Image
		{
			get
			{ 
				if( _lessonSettings.ImageFileName != null )
				{
					var imagePath = Path.Combine( _applicationPaths.ImagesDir.FullName, _lessonSettings.ImageFileName );

					var bitmap = new BitmapImage();

					bitmap.BeginInit();
					bitmap.CreateOptions = BitmapCreateOptions.DelayCreation;
					// OnLoad reads the whole image into memory and releases the file, so it can
					// later be deleted or overwritten by the remove and select commands.
					bitmap.CacheOption = BitmapCacheOption.OnLoad;
					bitmap.UriSource = new Uri( imagePath, UriKind.Absolute );
					bitmap.EndInit();

					return bitmap;
				}

				return null;
			}
		}


	}
}

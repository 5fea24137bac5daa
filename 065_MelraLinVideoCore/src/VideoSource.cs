/*
 * Describes one video device as a ReactiveUI object with observable state flags, user-editable
 * name and angle text, and settings objects. In the constructor, Angle and Name are combined into
 * AngleOrName, and AngleOrName is parsed into CameraAngle. Setting CameraAngle writes a label into
 * Angle, which then flows back through that same chain. ImageSettingsTransforms turns the common
 * settings into a full set of filter objects on every read. Equality and hashing use Identifier
 * plus Type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Video;
using Nito.AsyncEx;
using ReactiveUI;
using Splat;

namespace MelraLin.Video.Core
{
	public abstract class VideoSource : ReactiveObject, IVideoSource, IEquatable<IVideoSource>, IEquatable<VideoSourceIdentifier>, IEquatable<VideoSource>
	{
		/// <summary>
		/// Backing fields for RaiseAndSetIfChanged, so bound views are notified only when a value
		/// actually changes.
		/// </summary>
		private bool _isConnected;
		private bool _isEnabled;
		private bool _isAvailable;
		private string _name;
		private string _angle;
		private bool _isLicensed;
		private bool _canBeEnabled;

		/// <summary>
		/// Read-only values produced by the reactive chains built in the constructor; they have no
		/// setters of their own.
		/// </summary>
		private readonly ObservableAsPropertyHelper<string> _angleOrNameProp;
		private readonly ObservableAsPropertyHelper<CameraAngleEnum> _cameraAngleProp;

		protected VideoSource()
		{
			CameraAngle = CameraAngleEnum.NotSet;
			SettingsCommon = new VideoSourceSettingsCommon();
			SettingsEncoding = new VideoSourceSettingsEncoding();

			VideoEncoderSettings = new VideoEncoderSettings();

			// AngleOrName is Angle when Angle is non-empty, otherwise Name; for example, Angle
			// null and Name "Cam1" gives "Cam1".
			_angleOrNameProp = this.WhenAnyValue(vm => vm.Angle, vm => vm.Name,
				(angle, name) =>
				{
					return string.IsNullOrEmpty(angle) ? name : angle;
				}).ToProperty(this, vm => vm.AngleOrName);

			// This chain watches AngleOrName, so it must be built after _angleOrNameProp; until it
			// yields a value, CameraAngle reads NotSet.
			_cameraAngleProp = this.WhenAnyValue(vm => vm.AngleOrName)
				.Select(name => CameraAngleNameParseHelper.ParseCameraAngle(name))
				.ToProperty(this, vm => vm.CameraAngle, CameraAngleEnum.NotSet);
		}

		protected VideoSource(VideoSourceIdentifier identifier, string name) : this()
		{
			// Type and OriginalSourceType start equal, as do Name and Originalname, so the
			// Original values keep the construction-time state after later edits.
			Type = identifier.Type;
			OriginalSourceType = identifier.Type;
			Identifier = identifier.Identifier;
			Name = name;
			Originalname = name;
		}

		public virtual bool Equals(IVideoSource other)
		{
			if (other == null)
				return false;

			// EqualityComparer<string>.Default compares ordinally and case-sensitively, and two
			// null identifiers count as equal; Type must match as well.
			return EqualityComparer<string>.Default.Equals(Identifier, other.Identifier)
				&& Type == other.Type;
		}

		public bool Equals(VideoSourceIdentifier other)
		{
			if (other == null)
				return false;

			return EqualityComparer<string>.Default.Equals(Identifier, other.Identifier)
				&& Type == other.Type;
		}

		public override string ToString()
		{
			return $"{GetType().Name}: {Name} ({CameraAngle})";
		}

		/// <summary>
		/// A new ImageProcessingTransforms is built on every read from the current SettingsCommon,
		/// so callers get a snapshot and edits to it do not reach the settings. Each disabled or
		/// missing filter setting yields a default-constructed filter rather than null.
		/// </summary>
		public ImageProcessingTransforms ImageSettingsTransforms
		{
			get
			{
				var deinter = new VideoDeinterlaceFilter();

				switch (SettingsCommon.InterlacedInputMode)
				{
					// Only the two Yes modes set a field order; every other mode keeps the default
					// deinterlace filter.
					case VideoInterlacedMode.YesField1:
						deinter = new VideoDeinterlaceFilter()
						{
							FieldOrder = VideoDeinterlaceFieldOrderEnum.Field1
						};
						break;
					case VideoInterlacedMode.YesField2:
						deinter = new VideoDeinterlaceFilter()
						{
							FieldOrder = VideoDeinterlaceFieldOrderEnum.Field2
						};
						break;
				}

				var flip = SettingsCommon.Flip;
				var mirror = SettingsCommon.Mirror;

				var rotate = new VideoRotateFilter()
				{
					Degrees = SettingsCommon.Rotate
				};

				var crop = new VideoCropFilter();
				// A crop filter with values is built only when at least one side is positive; for
				// example, CropLeft 10 with the others 0 gives a filter cropping 10 on the left
				// only.
				if (SettingsCommon.CropLeft > 0 || SettingsCommon.CropRight > 0 ||
					SettingsCommon.CropTop > 0 || SettingsCommon.CropBottom > 0)
				{
					crop = new VideoCropFilter()
					{
						CropLeft = SettingsCommon.CropLeft,
						CropRight = SettingsCommon.CropRight,
						CropTop = SettingsCommon.CropTop,
						CropBottom = SettingsCommon.CropBottom
					};
				}

				var unsharp = new VideoUnsharpFilter();
				if (SettingsCommon.UnsharpFilterSettings != null
					&& SettingsCommon.UnsharpFilterSettings.Enabled)
				{
					// Custom mode overrides all six luma and chroma values on a copy of
					// SaneDefaults, while default mode overrides only the two amounts and keeps
					// the default sizes.
					if (SettingsCommon.UnsharpFilterSettings.UseCustom)
					{
						unsharp = VideoUnsharpFilter.SaneDefaults.CopyWithChange(
							v =>
							{
								v.ChromaAmount = SettingsCommon.UnsharpFilterSettings.CustomChromaAmount;
								v.ChromaSizeX = SettingsCommon.UnsharpFilterSettings.CustomChromaSizeX;
								v.ChromaSizeY = SettingsCommon.UnsharpFilterSettings.CustomChromaSizeY;
								v.LumaAmount = SettingsCommon.UnsharpFilterSettings.CustomLumaAmount;
								v.LumaSizeX = SettingsCommon.UnsharpFilterSettings.CustomLumaSizeX;
								v.LumaSizeY = SettingsCommon.UnsharpFilterSettings.CustomLumaSizeY;
								return v;
							});
					}
					else
					{
						unsharp = VideoUnsharpFilter.SaneDefaults.CopyWithChange(
							v =>
							{
								v.LumaAmount = SettingsCommon.UnsharpFilterSettings.DefaultModeLumaAmount;
								v.ChromaAmount = SettingsCommon.UnsharpFilterSettings.DefaultModeChromaAmount;
								return v;
							});
					}
				}

				var denoise = new VideoDenoiseFilter();
				if (SettingsCommon.DenoiseFilterSettings != null
					&& SettingsCommon.DenoiseFilterSettings.Enabled)
				{
					// Every denoise parameter comes from the settings, on top of a copy of
					// SaneDefaults.
					denoise = VideoDenoiseFilter.SaneDefaults.CopyWithChange(
						v =>
						{
							v.NoiseLevel = SettingsCommon.DenoiseFilterSettings.NoiseLevel;
							v.LerpCoefficient = SettingsCommon.DenoiseFilterSettings.LerpCoefficient;
							v.WeightThreshold = SettingsCommon.DenoiseFilterSettings.WeightThreshold;
							v.CounterThreshold = SettingsCommon.DenoiseFilterSettings.CounterThreshold;
							v.GaussianSigma = SettingsCommon.DenoiseFilterSettings.GaussianSigma;
							v.WindowRadius = SettingsCommon.DenoiseFilterSettings.WindowRadius;
							return v;
						});
				}

				var gamma = new VideoGammaFilter();
				if (SettingsCommon.GammaFilterSettings != null
					&& SettingsCommon.GammaFilterSettings.Enabled)
				{
					gamma = new VideoGammaFilter()
					{
						Gamma = SettingsCommon.GammaFilterSettings.Gamma
					};
				}

				var lens = new VideoLensCorrectFilter();
				if (SettingsCommon.LensCorrectFilterSettings != null
					&& SettingsCommon.LensCorrectFilterSettings.Enabled)
				{
					lens = new VideoLensCorrectFilter()
					{
						K1 = SettingsCommon.LensCorrectFilterSettings.K1,
						K2 = SettingsCommon.LensCorrectFilterSettings.K2,
						K3 = SettingsCommon.LensCorrectFilterSettings.K3,
						ShowGrid = SettingsCommon.LensCorrectFilterSettings.ShowGrid
					};
				}

				var edges = new VideoShowEdgesFilter();
				if (SettingsCommon.ShowEdgesFilterSettings != null
					&& SettingsCommon.ShowEdgesFilterSettings.Enabled)
				{
					// The edge colour is built from four separate ARGB components in the settings.
					edges = new VideoShowEdgesFilter()
					{
						Luminance = System.Drawing.Color.FromArgb(
								SettingsCommon.ShowEdgesFilterSettings.LuminanceA,
								SettingsCommon.ShowEdgesFilterSettings.LuminanceR,
								SettingsCommon.ShowEdgesFilterSettings.LuminanceG,
								SettingsCommon.ShowEdgesFilterSettings.LuminanceB)
					};
				}

				return new ImageProcessingTransforms()
				{
					Flip = flip,
					Mirror = mirror,
					DeinterlaceFilter = deinter,
					RotateFilter = rotate,
					CropFilter = crop,
					UnsharpFilter = unsharp,
					DenoiseFilter = denoise,
					GammaFilter = gamma,
					LensCorrectFilter = lens,
					ShowEdges = edges
				};
			}
		}

		public VideoSourceType OriginalSourceType { get; set; }

		public VideoSourceSettingsEncoding SettingsEncoding { get; set; }
		public string Originalname { get; set; }

		public string AngleOrName => _angleOrNameProp.Value;

		public bool IsConnected
		{
			get => _isConnected;
			set => this.RaiseAndSetIfChanged(ref _isConnected, value);
		}

		public bool IsEnabled
		{
			get => _isEnabled;
			set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
		}

		public string Identifier { get; set; }
		public VideoSourceSettingsCommon SettingsCommon { get; set; }
		public VideoSourceType Type { get; set; }

		/// <summary>
		/// not the camera angle, the user given name
		///
		/// kept for the collect projects
		/// </summary>
		public string DisplayName
		{
			// DisplayName and Name share _name, so setting either changes both; a null or
			// whitespace name falls back to Identifier.
			get => !string.IsNullOrWhiteSpace(_name) ? _name : Identifier;
			set => this.RaiseAndSetIfChanged(ref _name, value);
		}

		public string Name
		{
			get => !string.IsNullOrWhiteSpace(_name) ? _name : Identifier;
			set => this.RaiseAndSetIfChanged(ref _name, value);
		}

		public string Angle
		{
			get => _angle;
			set
			{
				this.RaiseAndSetIfChanged(ref _angle, value);
				// CameraAngle is derived from Angle, so its change is announced here as well.
				this.RaisePropertyChanged(nameof(CameraAngle));
			}
		}

		public CameraAngleEnum CameraAngle
		{
			get
			{
				return _cameraAngleProp.Value;
			}
			set
			{
				// Each enum value maps to a fixed label stored in Angle, and CameraAngle is then
				// re-derived by parsing AngleOrName. Any value not listed throws
				// ArgumentOutOfRangeException before Angle changes.
				switch (value)
				{
					case CameraAngleEnum.NotSet: Angle = "Not set"; break;
					case CameraAngleEnum.Unknown: Angle = "Unknown"; break;
					case CameraAngleEnum.DownTheLine: Angle = "Down the line"; break;
					case CameraAngleEnum.TopDown: Angle = "Top Down"; break;
					case CameraAngleEnum.FaceOnRight: Angle = "Face on right"; break;
					case CameraAngleEnum.FaceOnLeft: Angle = "Face on left"; break;
					case CameraAngleEnum.Freehand: Angle = "Freehand"; break;
					default: throw new ArgumentOutOfRangeException(nameof(value));
				}
				this.RaisePropertyChanged(nameof(CameraAngle));
			}
		}

		public VideoEncoderSettings VideoEncoderSettings { get; set; }

		public bool CanBeEnabled
		{
			get => _canBeEnabled;
			set => this.RaiseAndSetIfChanged(ref _canBeEnabled, value);
		}

		/// <summary>
		/// This is the shared availability of a device. IsAvailable will be false
		/// if the device is used by this process as well as other processes. IsConnected
		/// will be false if this device is being exclusively used.
		/// </summary>
		public bool IsAvailable
		{
			get => _isAvailable;
			set => this.RaiseAndSetIfChanged(ref _isAvailable, value);
		}

		public bool IsLicensed
		{
			get => _isLicensed;
			set => this.RaiseAndSetIfChanged(ref _isLicensed, value);
		}

		/// <summary>
		/// Two nulls or the same reference are equal and exactly one null is not; otherwise both
		/// sides are compared through their VideoSourceIdentifier conversions.
		/// </summary>
		public static bool operator ==(VideoSource a, VideoSource b)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}

			if (a is null || b is null)
			{
				return false;
			}

			return ((VideoSourceIdentifier)a).Equals((VideoSourceIdentifier)b);
		}

		public static bool operator !=(VideoSource a, VideoSource b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// Objects of different runtime types are never equal here, even if they share
			// Identifier and Type.
			if (obj.GetType() != GetType())
			{
				return false;
			}

			return Equals((VideoSource)obj);
		}

		// Overriding with hashing the Identifier as well as the type
		public override int GetHashCode()
		{
			// The hash comes from the same VideoSourceIdentifier conversion used by the equality
			// members, so equal sources hash alike.
			return ((VideoSourceIdentifier)this).GetHashCode();
		}

		/// <summary>
		/// Writes straight into SettingsCommon, which raises no change notification from this
		/// object; the new angle shows up in the next ImageSettingsTransforms read.
		/// </summary>
		public void SetRotation(int value)
		{
			SettingsCommon.Rotate = value;
		}

		public bool Equals(VideoSource other)
		{
			if (other is null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			// Same comparison as the == operator, but without the runtime-type check that
			// Equals(object) applies.
			return ((VideoSourceIdentifier)this).Equals((VideoSourceIdentifier)other);
		}
	}
}

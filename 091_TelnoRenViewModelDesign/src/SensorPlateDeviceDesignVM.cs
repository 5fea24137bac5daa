/*
 * Builds a sensor plate device for the designer from a plate version; the parameterless
 * constructor uses version 15 (baseball with pressure). It composes a multi-plate description with
 * one pressure pad, one force plate and no data devices. It also lays out three plate rectangles
 * in centimetres, the first of them highlighted. The commands run empty actions, Dispose releases
 * nothing, and the remaining properties keep their default values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.WPF.Enums;
using MelraLin.WPF.VM;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
	public class SensorPlateDeviceDesignVM : ReactiveObject, ISensorPlateDeviceVM, IDisposable
	{
		private readonly ReadOnlyObservableCollection<IPlateLayoutEntryVM> _layoutEntries;

		public ICommand CalibrateCommand { get; }
		public bool CanConfigureSensorPlate { get; }
		public ICommand ConfigureHardwareDeviceCommand { get; }
		public IDataDeviceModel DataDevice { get; }
		public ICommand DiagnosticsCommand { get; }
		public bool EnableSensorEdgeDiagnostics { get; }
		public string[] ErrorMessages { get; }
		public SensorPlateDeviceWithHardwareDevices DescAndDevices { get; }
		public bool HasError { get; }
		public ThreeState IsCalibrated { get; }
		public string IsCalibratedText { get; }
		public bool IsConnected { get; }
		public string IsConnectedText { get; }
		public bool IsEnabled { get; set; }
		public string Name { get; }
		public ReadOnlyObservableCollection<IPlateLayoutEntryVM> LayoutEntries => _layoutEntries;
		public ReadOnlyCollection<IHardwareDeviceVM> HardwareDevices { get; }

		public ISensorPlateVersion DeviceVersion { get; }
		public IObservable<bool> DeviceUpdated { get; }
		public bool CanCalibrate { get; }

		public double Rotation { get; }

		public void Dispose()
		{
		}

		public SensorPlateDeviceDesignVM()
			: this(new SensorPlateVersion15_BaseballWithPressure())
		{
		}

		/// <summary>
		/// The version is dereferenced right away to read its Name, so passing null throws a
		/// NullReferenceException.
		/// </summary>
		public SensorPlateDeviceDesignVM(ISensorPlateVersion sensorPlateVersion)
		{
			DeviceVersion = sensorPlateVersion;
			Name = sensorPlateVersion.Name;

			// The pressure pad is tagged with the same version as the whole plate, and the force
			// plate uses a default identifier.
			DescAndDevices = new SensorPlateDeviceWithHardwareDevices(
				new SensorPlateDeviceMultiPlate(sensorPlateVersion, new List<SensorPlateDevicePressurePad>()
					{
						new SensorPlateDevicePressurePadWithVersion(new MelraLin.Collect.Core.PressurePad.PressurePadIdentifier("test", TelnoRen.Collect.HardwareVersions.PressurePadDeviceType.SI3x3x24), sensorPlateVersion)
					},
					new List<SensorPlateDeviceForcePlate>()
					{
						new SensorPlateDeviceForcePlate(new MelraLin.Collect.Core.ForcePlate.ForcePlateIdentifier()),
					}),
				sensorPlateVersion,
				new IDataDeviceModel[]
				{
				});

			// Corners are listed in the order (+x,+y), (-x,+y), (-x,-y), (+x,-y). This rectangle
			// spans x from -50 to 50 and y from -25 to 25, which gives a 100 by 50 cm cell centred
			// on the origin.
			var cellOrigin = new RectWithUnits(
				Length2d.FromCentimeters(50.0, 25.0),
				Length2d.FromCentimeters(-50.0, 25.0),
				Length2d.FromCentimeters(-50.0, -25.0),
				Length2d.FromCentimeters(50.0, -25.0));
			// Same corner order; it spans y from 25 to 155, a 100 by 130 cm cell whose near edge
			// meets the origin cell at y = 25.
			var cellBack = new RectWithUnits(
				Length2d.FromCentimeters(50, 155),
				Length2d.FromCentimeters(-50.0, 155),
				Length2d.FromCentimeters(-50, 25),
				Length2d.FromCentimeters(50, 25));
			// The first and third entries share the same rectangle, so they overlap exactly when
			// drawn. Only the first is highlighted.
			_layoutEntries = new ReadOnlyObservableCollection<IPlateLayoutEntryVM>(
				new ObservableCollection<IPlateLayoutEntryVM>()
				{
					new PlateLayoutEntryDesignVM(cellBack, "frontForcePlate") {IsHighlighted = true},
					new PlateLayoutEntryDesignVM(cellOrigin, "backForcePlate"),
					new PlateLayoutEntryDesignVM(cellBack, "pressurePad"),
				}
			);

			CalibrateCommand = new DelegateCommand(() => { });
			DiagnosticsCommand = new DelegateCommand(() => { });
			ConfigureHardwareDeviceCommand = new DelegateCommand(() => { });
			// An empty, read-only list, so no hardware device rows are shown.
			HardwareDevices = new ReadOnlyCollection<IHardwareDeviceVM>(new List<IHardwareDeviceVM>());
		}
	}
}

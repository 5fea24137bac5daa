/*
 * Supplies fixed values for a composite sensor-plate device view model, without any hardware. The
 * constructor takes the device version and name from the given sensor plate version. It then
 * builds two centimetre rectangles and wraps three layout entries in a read-only observable
 * collection, which LayoutEntries exposes. Commands, status, error and flag properties keep their
 * type defaults, and the device checks report that no plate or pad is attached.
 */
using MelraLin.Collect;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.WPF;
using MelraLin.WPF.Enums;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Utilities.Geometry;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows.Input;
using MelraLin.Collect.Core.PressurePad;
using UnitsNet;
using TelnoRen.Model.Interfaces.Interaction.Enums;
using TelnoRen.ViewModel.Interfaces.Hardware;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.ViewModel.Design
{
  public class CompositeHardwareDeviceDesignVM : ICompositeHardwareDeviceVM, IHardwareDeviceVM, IDisposable
  {
    private readonly ReadOnlyObservableCollection<IPlateLayoutEntryVM> _layoutEntries;

    public ICommand CalibrateCommand { get; }

    public bool CanConfigureSensorPlate { get; }

    public ICommand ConfigureHardwareDeviceCommand { get; }

    public IDataDeviceModel DataDevice { get; }

    public ICommand DiagnosticsCommand { get; }

    public bool EnableSensorEdgeDiagnostics { get; }
    public string[] ErrorMessages { get; }

    public bool HasError { get; }

    public ThreeState IsCalibrated { get; }

    public string IsCalibratedText { get; }

    public bool IsConnected { get; }

    public string IsConnectedText { get; }

    public bool IsEnabled { get; set; }

    public string Name { get; }

    public ISensorPlateVersion DeviceVersion { get; }
    public IObservable<bool> DeviceUpdated { get; }
    public bool CanCalibrate { get; }

    /// <summary>
    /// Does nothing; the instance holds nothing it must release.
    /// </summary>
    public void Dispose()
    {
    }

    public CompositeHardwareDeviceDesignVM(ISensorPlateVersion sensorPlateVersion)
    {
      DeviceVersion = sensorPlateVersion;
      Name = sensorPlateVersion.Name;

      // Back plate rectangle is 100 cm wide (x from -50 to 50) and 50 cm deep (y from -25 to 25);
      // its corners run from (50,25) round to (50,-25).
      var plateArea = new RectWithUnits(Length2d.FromCentimeters(50, 25),
        Length2d.FromCentimeters(-50, 25),
        Length2d.FromCentimeters(-50, -25),
        Length2d.FromCentimeters(50, -25));
      // Shares the plate's edge at y = 25 and reaches 130 cm beyond it, so its y runs from 25 to
      // 155 cm.
      var pressurePadArea = new RectWithUnits(Length2d.FromCentimeters(50, 25 + 130),
        Length2d.FromCentimeters(-50, 25 + 130),
        Length2d.FromCentimeters(-50, 25),
        Length2d.FromCentimeters(50, 25));

      // Entries keep this order: front force plate, back force plate, pressure pad. The first and
      // third take the same rectangle. The source collection is local, so nothing can add to or
      // remove from the exposed list.
      _layoutEntries = new ReadOnlyObservableCollection<IPlateLayoutEntryVM>
      (
        new ObservableCollection<IPlateLayoutEntryVM>
        {
          new PlateLayoutEntryDesignVM(pressurePadArea, "frontForcePlate"),
          new PlateLayoutEntryDesignVM(plateArea, "backForcePlate"),
          new PlateLayoutEntryDesignVM(pressurePadArea, "pressurePad")
        }
      );
    }

    public ReadOnlyObservableCollection<IPlateLayoutEntryVM> LayoutEntries => _layoutEntries;

    /// <summary>
    /// Does nothing; LayoutEntries keeps the three entries built in the constructor.
    /// </summary>
    public void UpdateLayout()
    {
    }

    /// <summary>
    /// Stays null, and the design device holds no real force plate or pressure pad.
    /// </summary>
    public IHardwareDeviceStatusVM DeviceStatus { get; }

    /// <summary>
    /// Both overloads return false for any identifier, the null one included.
    /// </summary>
    public bool CheckHasDevice(ForcePlateIdentifier id) => false;

    public bool CheckHasDevice(PressurePadIdentifier id) => false;
  }
}

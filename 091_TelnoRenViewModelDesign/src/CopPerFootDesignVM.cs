/*
 * Implements ICopPerFootVM with fixed sample values: a design data box, set label and identifier
 * text, no layout devices and an empty, read-only context menu. The constructor creates the data
 * and sizes Bounds from one sensor plate version.
 */
using System.Collections.ObjectModel;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using TelnoRen.ViewModel.Interfaces.DataBoxes;

namespace TelnoRen.ViewModel.Design;

public sealed class CopPerFootDesignVM : ReactiveUI.ReactiveObject, ICopPerFootVM
{
	public ICopPerFootData Data { get; }
	public bool ShowCopPerFoot { get; } = true;
	public string Label { get; } = "CopPerFoot";
	public string IdentifierText { get; } = "identifier";
	public double Rotation { get; set; }
	public RectWithUnits Bounds { get; }
	public Guid[] LayoutDeviceIds { get; } = Array.Empty<Guid>();
	public ReadOnlyObservableCollection<IDelegatedMenuItem> ContextMenuItems { get; } = new ReadOnlyObservableCollection<IDelegatedMenuItem>(new ObservableCollection<IDelegatedMenuItem>());
	public bool IsHighlighted { get; set; }

	public CopPerFootDesignVM()
	{
		Data = new DataBoxes.CopPerFootDesignData();

		DualForceSensorPlateVersion plateVersion = new SensorPlateVersion15_BaseballWithPressure();
		var plateSize = plateVersion.BackForcePlateSize;
		// Bounds starts at the zero origin and takes the back force plate's size, so its extent
		// matches that plate version.
		Bounds = new RectWithUnits(Length2d.Zero, plateSize.Size);
	}
}

/*
 * Gives cop-per-foot data boxes a common base in which subclasses supply only Bounds and Data. The
 * label is fixed, and the context menu, identifier text and device id list are all empty.
 * ShowCopPerFoot is not held in this object; it reads and writes the WeightShiftDataBox section of
 * the injected GUI settings, so its value is shared with anything else reading those settings.
 */
using System;
using System.Collections.ObjectModel;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using TelnoRen.ViewModel.Interfaces.DataBoxes;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
	/// <summary>
	/// Base class for VMs that represent valid plate components.
	/// </summary>
	public abstract class CopPerFootBaseVM : ReactiveObject, ICopPerFootVM
	{
		protected CopPerFootBaseVM(GuiSettings guiSettings)
		{
			// A null settings object is rejected here because the ShowCopPerFoot getter and setter
			// dereference it with no further check.
			_guiSettings = guiSettings ?? throw new ArgumentNullException(nameof(guiSettings));
		}

		private readonly GuiSettings _guiSettings;

		/// <see cref="IDataBoxVM.Bounds"/>
		public abstract RectWithUnits Bounds { get; }

		/// <see cref="IPlateLayoutIdentifiableEntryVM.ContextMenuItems"/>
		public ReadOnlyObservableCollection<IDelegatedMenuItem> ContextMenuItems { get; } =
			new ReadOnlyObservableCollection<IDelegatedMenuItem>(new ObservableCollection<IDelegatedMenuItem>());

		/// <see cref="IPlateLayoutIdentifiableEntryVM.Label"/>
		public string Label { get; } = "Cop per foot";

		/// <see cref="ISensorPlateDataBoxesStateDto.IsHighlighted"/>
		public bool IsHighlighted { get; set; }

		/// <see cref="ICopPerFootVM.ShowCopPerFoot"/>
		public bool ShowCopPerFoot
		{
			get => _guiSettings.WeightShiftDataBox.ShowCopPerFoot;
			private set
			{
				// The settings are written before the change is raised, so a view that re-reads
				// the getter on notification sees the new value.
				_guiSettings.WeightShiftDataBox.ShowCopPerFoot = value;
				this.RaisePropertyChanged();
			}
		}

		/// <see cref="ICopPerFootVM.Data"/>
		public abstract ICopPerFootData Data { get; }

		/// <see cref="IPlateLayoutIdentifiableEntryVM.IdentifierText"/>
		public string IdentifierText { get; } = string.Empty;

		/// <see cref="IPlateLayoutIdentifiableEntryVM.LayoutDeviceIds"/>
		public Guid[] LayoutDeviceIds { get; } = Array.Empty<Guid>();
	}
}

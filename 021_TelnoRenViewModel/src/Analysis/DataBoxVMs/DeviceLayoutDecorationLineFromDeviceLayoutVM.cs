using System;
using System.Collections.ObjectModel;
using System.Linq;
using ReactiveUI;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Settings.Program;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Utilities.Geometry;
using MelraLin.Utils.Extensions;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using MotionCatalyst.Logging;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
	/// <summary>
	/// Provides a line which splits the layout, used in a graph
	/// </summary>
	internal sealed class DeviceLayoutDecorationLineFromDeviceLayoutVM
		: ReactiveObject, // INPC capability for view models
			IDeviceLayoutDecorationLineVM // describes a decoration (line) in a device layout
	{
		#region Protected Data

		private bool _isDisposed;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new instance of the DeviceLayoutDecorationLineFromDeviceLayoutVM, an empty instance because the
		/// layout have not been fully loaded from the user settings.
		/// </summary>
		/// <param name="horOrVert">where this line is horizontal (<see langword="true"/>) or
		/// vertical (<see langword="false"/>)</param>
		public DeviceLayoutDecorationLineFromDeviceLayoutVM( bool horOrVert )
		{
			// The line goes from 0 to 1 on the axis along the layout. The bounds give it full
			// length on that axis and 0.1 on the other, until the layout settings are loaded.
			if (horOrVert)
			{
				X1 = 0;
				X2 = 1;
				Y1 = 0;
				Y2 = 0;

				Bounds = new RectWithUnits( Length2d.Zero, new Length2d( 1, 0.1 ) );
			}
			else
			{
				X1 = 0;
				X2 = 0;
				Y1 = 0;
				Y2 = 1;

				Bounds = new RectWithUnits( Length2d.Zero, new Length2d( 0.1, 1 ) );
			}
		}

		/// <summary>
		/// Creates a new instance of the DeviceLayoutDecorationLineVM
		/// </summary>
		/// <param name="analysisActiveLayout">the layout used to create this view model of layout</param>
		/// <param name="sensorPlateVersion">the plate version being used for the analysis</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="analysisActiveLayout"/> is <see langword="null"/>.
		/// -OR-
		/// <paramref name="sensorPlateVersion"/> is <see langword="null"/>.
		/// </exception>
		/// <exception cref="NotImplementedException">
		/// <paramref name="analysisActiveLayout"/> specifies 3+ plates.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="analysisActiveLayout"/> does not
		/// specify anchor offsets.</exception>
		public DeviceLayoutDecorationLineFromDeviceLayoutVM( DeviceLayoutSetting analysisActiveLayout, DualForceSensorPlateVersion sensorPlateVersion )
		{
			if (analysisActiveLayout == null)
			{
				throw new ArgumentNullException( nameof(analysisActiveLayout) );
			}

			if (sensorPlateVersion == null)
			{
				throw new ArgumentNullException( nameof(sensorPlateVersion) );
			}

			// Only one or two plates are handled. With one plate, the anchor checks below usually
			// find no offset, and the constructor throws ArgumentOutOfRangeException.
			if (analysisActiveLayout.ForcePlates.Count > 2)
			{
				throw new NotImplementedException( "Layout divider line for more than 2 forceplates is not implemented" ).AddData( analysisActiveLayout.ForcePlates.Count, "analysisActiveLayout.ForcePlates.Count" );
			}

			// Single throws if the front plate ID matches no plate or more than one.
			var frontPlate = analysisActiveLayout.ForcePlates.Single( v => v.LayoutDeviceId == sensorPlateVersion.LayoutFrontForcePlateId );

			// rotate the size of the plate (in regards to the layout)
			var frontSize = sensorPlateVersion.FrontForcePlateSize.Size.Rotate( analysisActiveLayout.Rotation.Value + frontPlate.Orientation );

			// rotate the plate offsets (in regards to the layout)
			var layoutSize = sensorPlateVersion.VirtualDimensions.Rotate( analysisActiveLayout.Rotation );

			// Any plate anchor with a Y offset after rotation means the plates sit one above the
			// other, so the divider is horizontal. The Y test comes first, so when plates are
			// offset on both axes, a horizontal line wins.
			if (analysisActiveLayout.ForcePlates.Any( v => Math.Abs( v.Anchor.Rotate( analysisActiveLayout.Rotation ).Y.Meters ) > 0 ))
			{
				// the layout is laid out horizontally, the lane divider is horizontal
				X1 = 0;
				X2 = 1;
				Y1 = 0;
				Y2 = 0;

				// The line is placed half the front plate's height from its anchor. For example, a
				// 60 cm tall plate puts it 30 cm along Y. The bounds span the full layout width
				// and are 10 cm thick.
				var anchor = frontPlate.Anchor.Rotate( analysisActiveLayout.Rotation ) +
				             Length2d.FromCentimeters( 0, frontSize.Centimeters.Y / 2 );
				var size = Length2d.FromCentimeters( layoutSize.Centimeters.X, 10 );
				Bounds = new RectWithUnits( anchor, size );
			}
			else if (analysisActiveLayout.ForcePlates.Any( v => Math.Abs( v.Anchor.Rotate( analysisActiveLayout.Rotation ).X.Meters ) > 0 ))
			{
				// the layout is laid out vertically, the lane divider is vertical
				X1 = 0;
				X2 = 0;
				Y1 = 0;
				Y2 = 1;

				// The line is placed half the front plate's width before its anchor on X. The
				// bounds span the full layout height and are 10 cm thick.
				var anchor = frontPlate.Anchor.Rotate( analysisActiveLayout.Rotation ) -
				             Length2d.FromCentimeters( frontSize.Centimeters.X / 2, 0 );
				var size = Length2d.FromCentimeters( 10, layoutSize.Centimeters.Y );
				Bounds = new RectWithUnits( anchor, size );
			}
			else
			{
				// Plates with all anchors at the origin give no axis to split along.
				throw new ArgumentOutOfRangeException( nameof(analysisActiveLayout), "Plates do not have any anchor offsets" );
			}
		} // end of constructor( analysisActiveLayout, sensorPlateVersion )

		#endregion

		#region Public Methods

		/// <inheritdoc />
		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}

			// The object owns no resources, so disposal only sets the flag.
			try
			{
			}
			finally
			{
				_isDisposed = true;
			}
		}

		#endregion

		#region Public Properties

		/// <inheritdoc />
		public RectWithUnits Bounds { get; }

		/// <inheritdoc />
		public ReadOnlyObservableCollection<IDelegatedMenuItem> ContextMenuItems => new ReadOnlyObservableCollection<IDelegatedMenuItem>( new ObservableCollection<IDelegatedMenuItem>() );

		/// <inheritdoc />
		public string IdentifierText => string.Empty;

		/// <inheritdoc />
		public bool IsHighlighted { get; set; }

		/// <inheritdoc />
		public string Label => "Layout divider line";

		/// <inheritdoc />
		public Guid[] LayoutDeviceIds => Array.Empty<Guid>();

		/// <inheritdoc />
		public double X1 { get; }

		/// <inheritdoc />
		public double X2 { get; }

		/// <inheritdoc />
		public double Y1 { get; }

		/// <inheritdoc />
		public double Y2 { get; }

		#endregion Public Properties
	}
}

using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Layout;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.BrisaVo;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces;
using UnitsNet;

namespace TelnoRen.ViewModel
{
	/// <summary>
	/// Builds a collection of layout entry view models from a sensor plate, a layout setting 
	/// and the different kind of tracked devices / identifiers.
	/// 
	/// Examples: MotionCatalyst, Calibration
	/// 
	/// </summary>
	public static class LayoutEntriesFactory
	{
		/// <summary>
		/// Main factory method – direct call with all previous dependencies.
		/// </summary>
		/// <param name="sensorPlateVersion">The sensor plate version.</param>
		/// <param name="layoutToUse">The layout settings to use.</param>
		/// <param name="pressurePadIdentifiers">The pressure pad identifiers.</param>
		/// <param name="forcePlateIdentifiers">The force plate identifiers.</param>
		/// <param name="deviceLayoutModel">The device layout model (registry + IDeviceSettingsSource merge). Required.</param>
		/// <param name="slotAssignments">Plate-to-layout-position mappings from the station configuration.</param>
		/// <param name="stationId">The station the hosting UI is bound to (stamped into every slot write-back for slot partitioning). Null for sweep-UI hosts that discover hardware before enlisting (Calibration).</param>
		/// <param name="connectedDeviceIds">HardwareIds of devices currently isHardwareConnected. Pressure pad slots for these devices
		/// never show the "no settings" icon — the device has sent data and is effectively configured.
		/// Null when called outside an IDeviceCoordinator context.</param>
		/// <param name="sport">Sport used for the side-aware naming of the force plates on multi-force sensor plates. Optional: when null no side name is set.</param>
		public static IPlateLayoutEntryVM[] MakeEntries(ISensorPlateVersion sensorPlateVersion, DeviceLayoutSetting layoutToUse, IReadOnlyCollection<PressurePadIdentifier> pressurePadIdentifiers, IReadOnlyCollection<ForcePlateIdentifier> forcePlateIdentifiers, IDeviceLayoutModel deviceLayoutModel, IReadOnlyList<PlateSlotAssignment>? slotAssignments = null, Guid? stationId = null, IReadOnlySet<string>? connectedDeviceIds = null, SportEnum? sport = null)
		{
			ArgumentNullException.ThrowIfNull(sensorPlateVersion);
			ArgumentNullException.ThrowIfNull(layoutToUse);
			ArgumentNullException.ThrowIfNull(deviceLayoutModel);
			List<PlateLayoutPressurePadEntryVM>? entriesPressurePad = CreatePressureLayoutEntries(sensorPlateVersion, pressurePadIdentifiers, deviceLayoutModel, layoutToUse, slotAssignments, stationId, connectedDeviceIds).ToList();
			List<PlateLayoutForcePlateEntryVM>? entriesForcePlate = CreateForceLayoutEntries(sensorPlateVersion, forcePlateIdentifiers, deviceLayoutModel, layoutToUse, slotAssignments, stationId, connectedDeviceIds, sport).ToList();

			List<IPlateLayoutEntryVM>? entries = new List<IPlateLayoutEntryVM>();

			// Determine the two set of entries that must be "merged" to be display as one unique item on the UI
			foreach (PlateLayoutForcePlateEntryVM? forcePlate in entriesForcePlate.ToArray())
			{
				foreach (PlateLayoutPressurePadEntryVM? pressurePad in entriesPressurePad.ToArray())
				{
					// A force plate and a pressure pad whose bounds agree within
					// BoundsMatchTolerance occupy the same spot, so they are shown as one combined
					// entry instead of two overlapping ones.
					if (forcePlate.Bounds.AlmostEquals(pressurePad.Bounds, PlateLayoutMultiEntryVM.BoundsMatchTolerance))
					{
						entriesForcePlate.Remove(forcePlate);
						entriesPressurePad.Remove(pressurePad);

						// The force plate's slot wins; the pad's slot is used only when the force
						// plate has none.
						PlateSlotAssignment? slotForPressurePadAndForcePlate = forcePlate.SlotAssignment ?? pressurePad.SlotAssignment;
						PlateLayoutMultiEntryVM? merged = new(Loc.Service.GetString("SensorPlate.Label.ForcePlateAndPressurePad"),
						                                    pressurePad,
						                                    forcePlate,
						                                    pressurePadIdentifiers,
						                                    forcePlateIdentifiers,
						                                    deviceLayoutModel,
						                                    slotForPressurePadAndForcePlate,
						                                    stationId,
						                                    connectedDeviceIds);

						entries.Add(merged);
					}
				}
			}

			// The result order is fixed: unmerged force plates first, then unmerged pressure pads,
			// then merged entries.
			return entriesForcePlate.OfType<IPlateLayoutEntryVM>()
				.Concat(entriesPressurePad)
				.Concat(entries)
				.ToArray();
		}

		private static IEnumerable<PlateLayoutForcePlateEntryVM> CreateForceLayoutEntries(ISensorPlateVersion sensorPlateVersion, IReadOnlyCollection<ForcePlateIdentifier> forcePlateIdentifiers, IDeviceLayoutModel deviceLayoutModel, DeviceLayoutSetting layoutSettings, IReadOnlyList<PlateSlotAssignment>? slotAssignments, Guid? stationId = null, IReadOnlySet<string>? connectedDeviceIds = null, SportEnum? sport = null)
		{
			if (sensorPlateVersion.ForcePlate is null || layoutSettings.ForcePlateLayout is null)
			{
				return [];
			}

			// A dual-force version paired with a layout that is not IDualForcePlateLayout yields
			// no force plate entries at all, rather than entries placed by the wrong layout.
			if (sensorPlateVersion is DualForceSensorPlateVersion && layoutSettings.ForcePlateLayout is not IDualForcePlateLayout)
			{
				return [];
			}

			// Multi-force sensor plates (e.g. Overland): if the user settings JSON has fewer entries than the version requires,
			// synthesize missing entries. Duplicate Version-2.0 settings (copied from a 1-force plate) cause all plates to share
			// the same LayoutDeviceId, which collapses them onto the same position. Synthesized entries get unique LayoutDeviceIds
			// from the version descriptor, and InitializeLayout's single-entry fallback then uses the full plate bounds.
			List<ForcePlateSettings>? effectiveForcePlates = layoutSettings.ForcePlates;
			// Synthesis runs only when the settings list is shorter than the version's descriptor
			// list. A longer or equal list is used as is, even if some entries share a
			// LayoutDeviceId.
			if (sensorPlateVersion is IMultiForceSensorPlateVersion multiForceVersion && effectiveForcePlates.Count < multiForceVersion.ForcePlates.Count)
			{
				// Descriptors whose LayoutDeviceId already appears in the settings are skipped, so
				// each position gets at most one synthesized entry. For example, 1 stored entry
				// and 3 descriptors gives 2 synthesized entries if the stored id matches one
				// descriptor.
				HashSet<Guid>? existingLayoutDeviceIds = new(effectiveForcePlates.Select(s => s.LayoutDeviceId));
				List<ForcePlateSettings>? fillMissing = new(effectiveForcePlates);

				foreach (ForcePlateDescriptor descriptor in multiForceVersion.ForcePlates)
				{
					if (existingLayoutDeviceIds.Contains(descriptor.LayoutDeviceId))
					{
						continue;
					}

					fillMissing.Add(new ForcePlateSettings(descriptor.Name)
					{
						DeviceType = sensorPlateVersion.ForcePlate.MeasurementDeviceType,
						Address = new ForcePlateAddress(string.Empty, sensorPlateVersion.ForcePlate.MeasurementDeviceType),
						Identifier = new ForcePlateIdentifier("ForcePlateIdentifier-NotSet", sensorPlateVersion.ForcePlate.MeasurementDeviceType),
						LayoutDeviceId = descriptor.LayoutDeviceId,
					});
				}

				effectiveForcePlates = fillMissing;
			}

			// If the user settings JSON has exactly one force plate, assume that settings
			// entry corresponds to this (sole) system plate and allow the slot fallback.
			bool canUseUnpositionedFallback = effectiveForcePlates.Count == 1;

			return effectiveForcePlates.Select(setting =>
			                                   {
				// Primary: stationSlot. Fallback: the unpositioned force plate slot when there is a single force plate setting.
				PlateSlotAssignment? slot = FindSlotByLayoutPosition(slotAssignments, setting.LayoutDeviceId);

				ForcePlateIdentifier? identifier;
				if (slot is not null)
				{
					// A slot's DeviceIdentifier may hold either the full string id or the bare
					// identifier, so both are compared, ignoring case.
					identifier = forcePlateIdentifiers.FirstOrDefault(fp =>
					                                                  string.Equals(fp.ToStringId(), slot.DeviceIdentifier, StringComparison.OrdinalIgnoreCase) ||
					                                                  string.Equals(fp.Identifier, slot.DeviceIdentifier, StringComparison.OrdinalIgnoreCase));
				}
				else if (canUseUnpositionedFallback && slotAssignments is { Count: > 0 })
				{
					// Fallback: pick up a slot with LayoutPositionId == null. Pre-populated layout files
					// otherwise show "not configured" forever for users upgrading.
					PlateSlotAssignment? unpositionedSlot = slotAssignments.FirstOrDefault(s => s.LayoutPositionId == null && !s.IsPressurePad);
					// When no unpositioned force plate slot exists, matching falls back to
					// comparing the settings entry itself against the identifiers.
					if (unpositionedSlot is not null)
					{
						identifier = forcePlateIdentifiers.FirstOrDefault(fp =>
						                                                  string.Equals(fp.ToStringId(), unpositionedSlot.DeviceIdentifier, StringComparison.OrdinalIgnoreCase) ||
						                                                  string.Equals(fp.Identifier, unpositionedSlot.DeviceIdentifier, StringComparison.OrdinalIgnoreCase));
						slot = unpositionedSlot;
					}
					else
					{
						identifier = forcePlateIdentifiers.FirstOrDefault(setting.Equals);
					}
				}
				else
				{
					identifier = forcePlateIdentifiers.FirstOrDefault(setting.Equals);
				}

				// With no matching identifier and no stored identifier there is nothing to show
				// for this position. The null is dropped by WhereNotNull.
				if (identifier is null && setting.Identifier is null)
				{
					return null;
				}

				// Side-aware Left/Right naming for multi-plate sports. Null for single-plate sports
				// (e.g. Golf) which keep the generic "Force Plate" title. The position-derived
				// Right(Position=0)/Left(Position=1) naming is re-derived by the consuming graph's
				// Position-aware binding; the tag here is the display override used by the layout
				// editor and by graphs whose bindings don't carry Position yet.
				string? sideName = null;
				// Side naming applies only to versions with 1 to 3 force plates, and only when a
				// sport is given.
				if (sport is not null && sensorPlateVersion is IMultiForceSensorPlateVersion multiPlateVersion
				    && multiPlateVersion.ForcePlates.Count is 1 or 2 or 3)
				{
					int plateCount = multiPlateVersion.ForcePlates.Count;
					int sideIndex = -1;
					// The side index is the position in the version's descriptor list, not in the
					// settings list. A settings entry whose LayoutDeviceId matches the second
					// descriptor gets index 1, whatever its own order.
					for (int i = 0; i < multiPlateVersion.ForcePlates.Count; i++)
					{
						if (multiPlateVersion.ForcePlates[i].LayoutDeviceId == setting.LayoutDeviceId)
						{
							sideIndex = i;
							break;
						}
					}
					// An entry whose LayoutDeviceId matches no descriptor keeps a null side name.
					if (sideIndex >= 0)
					{
						sideName = GraphEntryTitleHelper.GetForcePlateName(sport, sideIndex, plateCount);
					}
				}

				return new PlateLayoutForcePlateEntryVM(
					identifier ?? setting.Identifier!,
					setting.LayoutDeviceId,
					setting.GetRectLocalForce(sensorPlateVersion, layoutSettings.ForcePlateLayout),
					setting,
					forcePlateIdentifiers,
					deviceLayoutModel,
					slot,
					stationId,
					connectedDeviceIds: connectedDeviceIds,
					displayName: sideName);
			}).WhereNotNull();
		}

		private static IEnumerable<PlateLayoutPressurePadEntryVM> CreatePressureLayoutEntries(ISensorPlateVersion sensorPlateVersion, IReadOnlyCollection<PressurePadIdentifier> pressurePadIdentifiers, IDeviceLayoutModel deviceLayoutModel, DeviceLayoutSetting layoutSettings, IReadOnlyList<PlateSlotAssignment>? slotAssignments, Guid? stationId = null, IReadOnlySet<string>? connectedDeviceIds = null)
		{
			if (sensorPlateVersion.PressurePad is null || layoutSettings.PressurePadLayout is null)
			{
				return [];
			}

			if (pressurePadIdentifiers.Count > 0)
			{
				// Combined dual pad: one sensor plate device provides identifiers for both physical pads.
				// Single PressurePadSettings on disk; split into two entries using DualPressurePadLayout.
				if (sensorPlateVersion is IDualCombinedPressureSensorPlateVersion dualCombinedPressureSensorPlateVersion)
				{
					var layout = layoutSettings.PressurePadLayout;
					// The combined split needs a dual pad layout and exactly one identifier that
					// parses into parts. Otherwise control falls through to the per-setting path
					// below.
					if (layout is DualPressurePadLayout dualPressurePadLayout && pressurePadIdentifiers.Count == 1 &&
					    BrisaVoFirmwareIdentifierParser.TrySplitMultiDeviceIdentifier(pressurePadIdentifiers.First(), out var splitIdentifiers))
					{
						PressurePadSettings? setting = layoutSettings.PressurePads.FirstOrDefault(v => v.LayoutDeviceId == dualCombinedPressureSensorPlateVersion.LayoutPressurePadId);
						// Only a split into exactly two identifiers is used. Any other count, or a
						// missing setting for LayoutPressurePadId, also falls through to the
						// per-setting path.
						if (setting is not null && splitIdentifiers.Count() == 2)
						{
							return splitIdentifiers.Select(ppId =>
							{
								// Slot matched by the device identifier of the split pad.
								PlateSlotAssignment? slot = FindSlotByIdentifier(slotAssignments, ppId.Identifier);

								return new PlateLayoutPressurePadEntryVM(ppId,
								                                         setting.LayoutDeviceId,
								                                         setting.GetRectLocalForCombinedPressurePad(dualPressurePadLayout, pressurePadIdentifiers.First(), ppId),
								                                         pressurePadIdentifiers,
								                                         deviceLayoutModel,
								                                         slot,
								                                         stationId);
							}).WhereNotNull();
						}
					}
				}
			}

			// Single pad architecture: one sensor plate device with up to 2 pads on disk.
			// Each physical pad has its own LayoutDeviceId — build Left and Right (or Front/Middle/Back) entries.
			return layoutSettings.PressurePads.SelectMany(setting =>
			                                              {
				PlateSlotAssignment? slot = FindSlotByLayoutPosition(slotAssignments, setting.LayoutDeviceId);

				PressurePadIdentifier? identifier;
				if (slot is not null)
				{
					identifier = pressurePadIdentifiers.FirstOrDefault(pp =>
					                                                   string.Equals(pp.ToStringId(), slot.DeviceIdentifier, StringComparison.OrdinalIgnoreCase) ||
					                                                   string.Equals(pp.Identifier, slot.DeviceIdentifier, StringComparison.OrdinalIgnoreCase));
				}
				else if (slotAssignments is { Count: > 0 })
				{
					// Unlike force plates, the unpositioned pad slot fallback applies regardless
					// of how many pad settings exist, so several pads can pick up the same
					// unpositioned slot.
					var unpositionedSlot = slotAssignments.FirstOrDefault(s => s.LayoutPositionId == null && s.IsPressurePad);
					if (unpositionedSlot is not null)
					{
						identifier = pressurePadIdentifiers.FirstOrDefault(pp =>
						                                                   string.Equals(pp.ToStringId(), unpositionedSlot.DeviceIdentifier, StringComparison.OrdinalIgnoreCase) ||
						                                                   string.Equals(pp.Identifier, unpositionedSlot.DeviceIdentifier, StringComparison.OrdinalIgnoreCase));
						slot = unpositionedSlot;
					}
					else
					{
						identifier = pressurePadIdentifiers.FirstOrDefault(setting.Equals);
					}
				}
				else
				{
					identifier = pressurePadIdentifiers.FirstOrDefault(setting.Equals);
				}

				if (identifier is null && setting.Identifier is null)
				{
					// An empty array, not null, is returned here because SelectMany flattens it
					// away.
					return [];
				}

				return new[]
				{
					new PlateLayoutPressurePadEntryVM(
						identifier ?? setting.Identifier!,
						setting.LayoutDeviceId,
						setting.GetRectLocalPressure(layoutSettings.PressurePadLayout, true),
						pressurePadIdentifiers,
						deviceLayoutModel,
						slot,
						stationId),
				};
			}).WhereNotNull();
		}

		/// <summary>
		/// Find a slot assignment whose LayoutPositionId matches the given layout device ID.
		/// This is the primary matching strategy: stationSlot → layoutPositionId → JSON position.
		/// </summary>
		private static PlateSlotAssignment? FindSlotByLayoutPosition(IReadOnlyList<PlateSlotAssignment>? slotAssignments, Guid layoutPositionId)
		{
			// Guid.Empty never matches any slot, so an entry without a layout id cannot claim a
			// slot whose position is unset.
			if (slotAssignments is null || layoutPositionId == Guid.Empty)
			{
				return null;
			}

			// With several slots at the same position, the first in list order wins.
			return slotAssignments.FirstOrDefault(s => s.LayoutPositionId == layoutPositionId);
		}

		/// <summary>
		/// Find a slot assignment by device identifier (fallback for dual pads where position-based lookup fails).
		/// </summary>
		private static PlateSlotAssignment? FindSlotByIdentifier(IReadOnlyList<PlateSlotAssignment>? slotAssignments, string deviceIdentifier)
		{
			if (slotAssignments is null || deviceIdentifier is null)
			{
				return null;
			}

			// Besides an exact match, a slot id ending in "." plus the identifier also matches,
			// ignoring case. For example, a slot id "Plate.AB12" matches the identifier "ab12".
			return slotAssignments.FirstOrDefault(s => s.DeviceIdentifier is not null &&
			                                           (string.Equals(s.DeviceIdentifier, deviceIdentifier, StringComparison.OrdinalIgnoreCase) ||
			                                            s.DeviceIdentifier.EndsWith("." + deviceIdentifier, StringComparison.OrdinalIgnoreCase)));
		}
	}
}

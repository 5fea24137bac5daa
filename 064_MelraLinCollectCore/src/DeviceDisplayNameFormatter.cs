/*
 * Turns force plate and pressure pad identifiers, their "<type number>.<id>" string forms and
 * hardware version objects into display strings, in a compact form and a longer full form. Each
 * public entry point checks for null, switches on the device type enum and hands off to a
 * brand-specific private formatter. In the identifier-based methods, any type that is not listed
 * falls back to the raw identifier text. The Torbetro, AxioForce and BrisaVo formatters parse the
 * identifier and show the raw identifier in parentheses when that fails. GetCompositionSummary
 * joins the version-based compact names into one line. All members are static, share no state and
 * need no call order.
 */
using System;
using System.Linq;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.BrisaVo;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Collect.HardwareVersions;
using PressurePadVersion = MelraLin.Collect.Core.PressurePad.Versions.PressurePadVersion;

namespace MelraLin.Collect.Core
{
	public static class DeviceDisplayNameFormatter
	{
		/// <summary>
		/// Null yields a fixed placeholder. NI 9237 always gets a fixed name without its
		/// identifier.
		/// </summary>
		public static string GetCompactName(ForcePlateIdentifier identifier)
		{
			if (identifier == null)
				return "Unknown Force Plate";

			return identifier.Type switch
			{
				ForcePlateDeviceType.Torbetro => FormatTorbetroCompact(identifier),
				ForcePlateDeviceType.AxioForce => FormatAxioForceCompact(identifier),
				ForcePlateDeviceType.NI9237 => "National Instruments NI 9237",
				_ => identifier.Identifier,
			};
		}

		/// <summary>
		/// Uses the same dispatch as the compact form, but the brand formatters add sizes, serials
		/// or IDs where these can be parsed. NI 9237 appends the raw identifier in parentheses.
		/// </summary>
		public static string GetFullName(ForcePlateIdentifier identifier)
		{
			if (identifier == null)
				return "Unknown Force Plate";

			return identifier.Type switch
			{
				ForcePlateDeviceType.Torbetro => FormatTorbetroFull(identifier),
				ForcePlateDeviceType.AxioForce => FormatAxioForceFull(identifier),
				ForcePlateDeviceType.NI9237 => $"National Instruments NI 9237 ({identifier.Identifier})",
				_ => identifier.Identifier,
			};
		}

		/// <summary>
		/// T7 gets a fixed name, while BrisaVo and Zebris names are decided from the identifier
		/// contents.
		/// </summary>
		public static string GetCompactName(PressurePadIdentifier identifier)
		{
			if (identifier == null)
				return "Unknown Pressure Pad";

			return identifier.Type switch
			{
				PressurePadDeviceType.BrisaVo => FormatBrisaVoCompact(identifier),
				PressurePadDeviceType.T7 => "BodiTrak T7",
				PressurePadDeviceType.Zebris => FormatZebrisCompact(identifier),
				_ => identifier.Identifier,
			};
		}

		/// <summary>
		/// Zebris gets the same text in compact and full form, because both paths go through
		/// FormatZebrisCompact.
		/// </summary>
		public static string GetFullName(PressurePadIdentifier identifier)
		{
			if (identifier == null)
				return "Unknown Pressure Pad";

			return identifier.Type switch
			{
				PressurePadDeviceType.BrisaVo => FormatBrisaVoFull(identifier),
				PressurePadDeviceType.T7 => FormatBodiTrakFull(identifier),
				PressurePadDeviceType.Zebris => FormatZebrisCompact(identifier),
				_ => identifier.Identifier,
			};
		}

		/// <summary>
		/// Parses "&lt;number&gt;.&lt;identifier&gt;" and splits only at the first dot, so
		/// "2.ABC.1" gives type value 2 and identifier "ABC.1". A dot at position 0 or at the end,
		/// or a prefix that is not an integer, returns the input unchanged. The cast does not check
		/// the number against the defined enum members, so an undefined value ends in GetFullName's
		/// default branch.
		/// </summary>
		public static string GetFullNameFromStringId(string stringId)
		{
			if (string.IsNullOrEmpty(stringId))
				return "Unknown Force Plate";

			var dotIndex = stringId.IndexOf('.');
			if (dotIndex <= 0 || dotIndex >= stringId.Length - 1)
				return stringId;

			if (!int.TryParse(stringId.Substring(0, dotIndex), out int deviceTypeInt))
				return stringId;

			var identifier = stringId.Substring(dotIndex + 1);
			var deviceType = (ForcePlateDeviceType)deviceTypeInt;

			return GetFullName(new ForcePlateIdentifier(identifier, deviceType));
		}

		/// <summary>
		/// Pressure pad counterpart of GetFullNameFromStringId, with the same parsing and
		/// fallbacks; empty input gives the pressure pad placeholder.
		/// </summary>
		public static string GetPressurePadFullNameFromStringId(string stringId)
		{
			if (string.IsNullOrEmpty(stringId))
				return "Unknown Pressure Pad";

			var dotIndex = stringId.IndexOf('.');
			if (dotIndex <= 0 || dotIndex >= stringId.Length - 1)
				return stringId;

			if (!int.TryParse(stringId.Substring(0, dotIndex), out int deviceTypeInt))
				return stringId;

			var identifier = stringId.Substring(dotIndex + 1);
			var deviceType = (PressurePadDeviceType)deviceTypeInt;

			return GetFullName(new PressurePadIdentifier(identifier, deviceType));
		}

		/// <summary>
		/// Strips " (Dual)" before adding the brand, so a Torbetro version named "FP4060 (Dual)"
		/// becomes "Torbetro FP4060". Unlisted types show the stripped name alone.
		/// </summary>
		public static string GetCompactName(IForcePlateVersion fpVersion)
		{
			if (fpVersion == null)
				return "Force Plate";

			var name = fpVersion.ForcePlateName.Replace(" (Dual)", "");

			return fpVersion.MeasurementDeviceType switch
			{
				ForcePlateDeviceType.AxioForce => $"AxioForce {name}",
				ForcePlateDeviceType.Torbetro => $"Torbetro {name}",
				ForcePlateDeviceType.NI9237 => "National Instruments NI 9237",
				_ => name,
			};
		}

		/// <summary>
		/// The result depends only on the device type and so carries no serial or size; unlisted
		/// types and null both give "Pressure Pad".
		/// </summary>
		public static string GetCompactName(PressurePadVersion ppVersion)
		{
			if (ppVersion == null)
				return "Pressure Pad";

			return ppVersion.MeasurementDeviceType switch
			{
				PressurePadDeviceType.BrisaVo => "BrisaVo Dynamix Duo",
				PressurePadDeviceType.T7 => "BodiTrak T7",
				PressurePadDeviceType.Zebris => "Zebris FDM",
				_ => "Pressure Pad",
			};
		}

		/// <summary>
		/// Joins at most two parts with ", ", force plates first and then pressure pads; null, or a
		/// version with neither, gives an empty string. Example: Torbetro plates A, B and C sized
		/// 40×60, 40×60 and 60×90 cm, with two T7 pads, give "2x Torbetro FP4060 + Torbetro FP6090
		/// (A + B + C), 2x BodiTrak T7".
		/// </summary>
		public static string GetCompositionSummary(ISensorPlateVersion version)
		{
			if (version == null)
				return string.Empty;

			var parts = new System.Collections.Generic.List<string>();

			if (version.NumForcePlates > 0 && version.ForcePlate != null)
			{
				// Only versions with more than one plate that expose their individual plates are
				// broken down. Otherwise the single compact name of ForcePlate is used, with no
				// count prefix.
				if (version.NumForcePlates > 1 && version is IMultiForceSensorPlateVersion multiFp)
				{
					var plateNames = multiFp.ForcePlates.Select(fp => fp.Name).ToList();
					// The suffix lists every plate name in array order, independent of the
					// grouping below.
					var namesSuffix = plateNames.Count > 0 ? $" ({string.Join(" + ", plateNames)})" : "";

					// Torbetro plates may have different FP sizes; show sub-groups only in that case.
					var plateGroups = multiFp.ForcePlates
						.GroupBy(fp => ((int)fp.Size.Size.X.Centimeters, (int)fp.Size.Size.Y.Centimeters))
						.ToList();

					// Group keys are sizes truncated to whole centimetres, so plates that differ
					// by less than a centimetre share a group. With a single group, the total
					// plate count prefixes one name.
					if (plateGroups.Count == 1)
					{
						var groupName = GetCompactNameForPlateSize(version.ForcePlate, plateGroups[0].Key.Item1, plateGroups[0].Key.Item2);
						parts.Add($"{version.NumForcePlates}x {groupName}{namesSuffix}");
					}
					else
					{
						var groupParts = plateGroups.Select(g =>
						{
							var name = GetCompactNameForPlateSize(version.ForcePlate, g.Key.Item1, g.Key.Item2);
							// Single-member groups get no "1x" prefix, e.g. "2x Torbetro FP4060 +
							// Torbetro FP6090".
							return g.Count() > 1 ? $"{g.Count()}x {name}" : name;
						});
						parts.Add(string.Join(" + ", groupParts) + namesSuffix);
					}
				}
				else
				{
					parts.Add(GetCompactName(version.ForcePlate));
				}
			}

			if (version.NumPressurePads > 0)
			{
				var ppName = GetCompactName(version.PressurePad);
				var ppPrefix = version.NumPressurePads > 1 ? $"{version.NumPressurePads}x " : "";
				parts.Add(ppPrefix + ppName);
			}

			return string.Join(", ", parts);
		}

		/// <summary>
		/// Returns the compact name for a force plate version scoped to a specific plate size.
		/// For Torbetro, uses the actual plate dimensions so mixed arrays show each size correctly.
		/// </summary>
		private static string GetCompactNameForPlateSize(IForcePlateVersion fpVersion, int xCm, int yCm)
		{
			// For other types the size arguments are ignored, so every group shows the version's
			// own compact name.
			if (fpVersion.MeasurementDeviceType == ForcePlateDeviceType.Torbetro)
			{
				var min = Math.Min(xCm, yCm);
				var max = Math.Max(xCm, yCm);
				return $"Torbetro FP{min:00}{max:00}";
			}
			return GetCompactName(fpVersion);
		}

		/// <summary>
		/// Matches the prefix case-insensitively, so suffixed model strings also count; null or
		/// empty never matches.
		/// </summary>
		private static bool IsTorbetroAmpModel(string model)
		{
			return !string.IsNullOrEmpty(model) &&
				   (model.StartsWith("AM6500", StringComparison.OrdinalIgnoreCase) ||
					model.StartsWith("AM6800", StringComparison.OrdinalIgnoreCase) ||
					model.StartsWith("AM6817", StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// True for null or empty input, and when the text after the first dash has no digit, e.g.
		/// "AM6500-ABC". "AM6500-12", text without a dash, or text ending in a dash give false. A
		/// true result hides the serial in FormatTorbetroFull.
		/// </summary>
		private static bool IsSyntheticSerial(string serial)
		{
			if (string.IsNullOrEmpty(serial))
				return true;

			var dashIndex = serial.IndexOf('-');
			if (dashIndex < 0)
				return false;

			var tail = serial.Substring(dashIndex + 1);
			if (tail.Length == 0)
				return false;

			var digitStart = 0;
			while (digitStart < tail.Length && !char.IsDigit(tail[digitStart]))
				digitStart++;

			return digitStart >= tail.Length;
		}

		/// <summary>
		/// Returns null unless the amplifier model has a listed prefix and both sizes are at least
		/// 1 mm, so callers can fall back with ??. Example: 600 by 400 mm truncate to 60 and 40 cm
		/// and give "FP4060".
		/// </summary>
		private static string TryDerivePlateModelFromAmpDims(string ampModel, Length2d dims)
		{
			if (!IsTorbetroAmpModel(ampModel))
				return null;

			var xMm = (int)dims.X.Millimeters;
			var yMm = (int)dims.Y.Millimeters;
			if (xMm <= 0 || yMm <= 0)
				return null;

			var xCm = (int)dims.X.Centimeters;
			var yCm = (int)dims.Y.Centimeters;

			// The smaller dimension comes first in the model name.
			var minCm = Math.Min(xCm, yCm);
			var maxCm = Math.Max(xCm, yCm);
			return $"FP{minCm:00}{maxCm:00}";
		}

		/// <summary>
		/// The plate model comes from the dimensions when they can be derived, otherwise from the
		/// amplifier model string. An empty model leaves the bare brand, and an unparseable
		/// identifier is shown in parentheses.
		/// </summary>
		private static string FormatTorbetroCompact(ForcePlateIdentifier identifier)
		{
			if (ForcePlateIdentifierTorbetro.TryParseFromIdentifier(
				identifier,
				out var serial,
				out var amplifierModel,
				out var forceLimits))
			{
				var plateModel = TryDerivePlateModelFromAmpDims(amplifierModel, forceLimits) ?? amplifierModel;
				if (!string.IsNullOrEmpty(plateModel))
					return $"Torbetro {plateModel}";
				return "Torbetro";
			}

			return $"Torbetro ({identifier.Identifier})";
		}

		/// <summary>
		/// Example: amplifier "AM6500", 400 by 600 mm and serial "12345" give "Torbetro FP4060
		/// (400×600 mm) — SN 12345". The size part needs both millimetre values above zero.
		/// </summary>
		private static string FormatTorbetroFull(ForcePlateIdentifier identifier)
		{
			if (ForcePlateIdentifierTorbetro.TryParseFromIdentifier(
				identifier,
				out var serial,
				out var amplifierModel,
				out var forceLimits))
			{
				var width = (int)forceLimits.X.Millimeters;
				var length = (int)forceLimits.Y.Millimeters;
				var plateModel = TryDerivePlateModelFromAmpDims(amplifierModel, forceLimits) ?? amplifierModel;
				var modelSuffix = string.IsNullOrEmpty(plateModel) ? "" : $" {plateModel}";
				var sizeSuffix = width > 0 && length > 0 ? $" ({width}×{length} mm)" : "";
				var serialSuffix = IsSyntheticSerial(serial) ? "" : $" — SN {serial}";

				return $"Torbetro{modelSuffix}{sizeSuffix}{serialSuffix}";
			}

			return $"Torbetro ({identifier.Identifier})";
		}

		private static string FormatAxioForceCompact(ForcePlateIdentifier identifier)
		{
			var model = ForcePlateIdentifierAxioForce.GetDeviceModel(identifier);
			return model != AxioForceDeviceModel.Unknown
				? $"AxioForce {model.GetDisplayName()}"
				: $"AxioForce ({identifier.Identifier})";
		}

		/// <summary>
		/// The ID part is omitted when GetAxioForceLast4Hex returns null; an Unknown model shows
		/// the raw identifier regardless.
		/// </summary>
		private static string FormatAxioForceFull(ForcePlateIdentifier identifier)
		{
			var model = ForcePlateIdentifierAxioForce.GetDeviceModel(identifier);
			var last4 = GetAxioForceLast4Hex(identifier.Identifier);

			if (model != AxioForceDeviceModel.Unknown)
				return last4 != null ? $"AxioForce {model.GetDisplayName()} — ID {last4}" : $"AxioForce {model.GetDisplayName()}";
			return $"AxioForce ({identifier.Identifier})";
		}

		/// <summary>
		/// Returns the last four characters (upper-cased) of the part of an AxioForce identifier
		/// that follows the first '.', or <c>null</c> when there is no such part.
		/// </summary>
		public static string GetAxioForceLast4Hex(string identifier)
		{
			// Example: "X.abcdef12" gives "EF12" and "X.ab" gives "AB".
			if (string.IsNullOrEmpty(identifier))
				return null;

			var firstDot = identifier.IndexOf('.');
			if (firstDot < 0 || firstDot >= identifier.Length - 1)
				return null;

			var tail = identifier.Substring(firstDot + 1);
			if (tail.Length < 4)
				return tail.ToUpperInvariant();

			return tail.Substring(tail.Length - 4).ToUpperInvariant();
		}

		/// <summary>
		/// Any exception from the parser is caught, whatever its type, and gives the raw identifier
		/// in parentheses.
		/// </summary>
		private static string FormatBrisaVoCompact(PressurePadIdentifier identifier)
		{
			try
			{
				var (_, _, productId) = BrisaVoFirmwareIdentifierParser.ParseSerialAndFirmwareFromId(identifier);
				return $"BrisaVo {GetBrisaVoProductName(productId)}";
			}
			catch
			{
				return $"BrisaVo ({identifier.Identifier})";
			}
		}

		private static string FormatBrisaVoFull(PressurePadIdentifier identifier)
		{
			try
			{
				var (serial, _, productId) = BrisaVoFirmwareIdentifierParser.ParseSerialAndFirmwareFromId(identifier);
				var productName = $"BrisaVo {GetBrisaVoProductName(productId)}";
				// A serial of zero or below is left out.
				return serial > 0 ? $"{productName} — SN {serial}" : productName;
			}
			catch
			{
				return $"BrisaVo ({identifier.Identifier})";
			}
		}

		/// <summary>
		/// Product IDs that are not listed fall through to the generic name, giving e.g. "BrisaVo
		/// Pressure Pad".
		/// </summary>
		public static string GetBrisaVoProductName(int productId)
		{
			return productId switch
			{
				6 or 12 => "Dual Balance Plate",
				11 or 16 or 19 => "Dynamix Duo",
				_ => "Pressure Pad",
			};
		}

		/// <summary>
		/// Uses only the serial and the two millimetre sizes from the parse. A failed parse gives
		/// the bare model name, and an empty serial drops the SN part.
		/// </summary>
		private static string FormatBodiTrakFull(PressurePadIdentifier identifier)
		{
			if (PressurePadIdentifierBodiTrak.FromIdentifier(
				identifier,
				out var serialNumber,
				out _,
				out _,
				out var sizeInMillimetersX,
				out var sizeInMillimetersY))
			{
				var sizeStr = $"BodiTrak T7 ({sizeInMillimetersX}×{sizeInMillimetersY} mm)";
				return string.IsNullOrEmpty(serialNumber) ? sizeStr : $"{sizeStr} — SN {serialNumber}";
			}
			return "BodiTrak T7";
		}

		private static string FormatZebrisCompact(PressurePadIdentifier identifier)
		{
			// Any case-insensitive occurrence of "pdm" selects PDM; everything else, including an
			// empty identifier, is reported as FDM.
			if (!string.IsNullOrEmpty(identifier.Identifier) && identifier.Identifier.Contains("pdm", StringComparison.OrdinalIgnoreCase))
				return "Zebris PDM";
			return "Zebris FDM";
		}
	}
}

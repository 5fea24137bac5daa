/*
 * Turns torque amounts into display view models. A nullable newton-metre number is wrapped as a
 * `Torque`. The `Torque` overload asks the torque format config for the unit to show and hands off
 * to the explicit-unit overload. That overload returns an empty view model titled only when there
 * is no value, or else a unit-aware view model. A separate method formats a plain force-factor
 * fraction.
 */
using System;
using System.Globalization;
using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.Model.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.ViewModel.Analysis.UnitValue
{
    public sealed class UnitValueTorqueVMFactory
    {
        private readonly FormatConfigTorque _formatConfigTorque;

        public UnitValueTorqueVMFactory(FormatConfigTorque formatConfigTorque)
        {
            // Every method reads its unit and format settings from this config, so it must not be
            // null.
            _formatConfigTorque = formatConfigTorque ?? throw new ArgumentNullException(nameof(formatConfigTorque));
        }

        public IUnitValueVM<Torque> GetTorqueUnitValue(Torque? force, string title,
            UnitSystemType? unitSystemType = null, CultureInfo? culture = null, int? decimals = null)
        {
            // The display unit comes from the config here. The `unitSystemType` argument is not
            // passed on.
            var unit = _formatConfigTorque.GetCorrectTorqueUnitValue();

            return GetTorqueUnitValue(force, unit, title, culture, decimals);
        }

        public IUnitValueVM<Torque> GetTorqueUnitValue(double? newtonMeters, string title,
            UnitSystemType? unitSystemType = null, CultureInfo? culture = null,
            int? decimals = null)
        {
            // A null input stays null and later becomes an empty view model. For example, 12.5
            // becomes a `Torque` of 12.5 N·m.
            Torque? value = newtonMeters is null
                ? null
                : Torque.FromNewtonMeters(newtonMeters.Value);

            return GetTorqueUnitValue(value, title, unitSystemType, culture, decimals);
        }

        public IUnitValueVM<double> GetTorqueForceFactorUnitValue(double? fraction, string title,
            CultureInfo? culture = null)
        {
            if (!fraction.HasValue) return new UnitValueEmptyVM<double>(title);

            // The default culture is filled in here, before the config lookup. The torque
            // overloads instead pass a null culture through unchanged.
            culture ??= FormatConfigFactory.DefaultCulture;
            var formatConfig = _formatConfigTorque.GetForceFactorFormatConfig(culture: culture);

            // The fraction becomes a plain number view model without unit conversion.
            return new UnitValueVM<double>(title, fraction.Value, formatConfig);
        }

        public IUnitValueVM<Torque> GetTorqueUnitValue(Torque? force,
            TorqueUnit toUnit, string title, CultureInfo? culture = null,
            int? decimals = null)
        {
            if (!force.HasValue) return new UnitValueEmptyVM<Torque>(title);
            // A null `culture` or `decimals` goes to the format config as it stands.
            var formatConfig = _formatConfigTorque.GetTorqueFormatConfig(toUnit, culture, decimals);

            return new UnitValueUnitSystemVM<Torque, TorqueUnit>(title,
                force.Value, formatConfig);
        }
    }
}

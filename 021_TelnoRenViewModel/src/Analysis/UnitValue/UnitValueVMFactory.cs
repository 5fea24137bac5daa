/*
 * Maps model unit values to view models. The constructor builds one sub-factory per kind of
 * quantity from the matching section of the format config factory, and exposes each as a property.
 * `Create` walks a collection and picks a sub-factory for each entry by its runtime type. An entry
 * of a type it does not handle makes the whole call throw. The Length unit-system case is the only
 * one that builds its view model directly, using a config derived from the entry itself.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using TelnoRen.Model.Analysis.Entries;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;
using UnitsNet.Units;
using static TelnoRen.Model.Analysis.Entries.UnitValueDuration;
using static TelnoRen.Model.Analysis.Entries.UnitValueForce;
using static TelnoRen.Model.Analysis.Entries.UnitValueForceFactor;
using static TelnoRen.Model.Analysis.Entries.UnitValuePercentage;
using static TelnoRen.Model.Analysis.Entries.UnitValueSpeed;
using static TelnoRen.Model.Analysis.Entries.UnitValueTorque;
using static UnitsNet.Length;

namespace TelnoRen.ViewModel.Analysis.UnitValue
{
    public sealed class UnitValueVMFactory
    {
        private readonly FormatConfigFactory _formatConfigFactory;

        public UnitValueVMFactory(FormatConfigFactory formatConfigFactory)
        {
            // Kept for the Length unit-system case in `Create`, which asks for a config per entry
            // rather than using a sub-factory.
            _formatConfigFactory = formatConfigFactory ?? throw new ArgumentNullException(nameof(formatConfigFactory));
            Angle = new UnitValueAngleVMFactory(formatConfigFactory.Angle);
            Length = new UnitValueLengthVMFactory(formatConfigFactory.Length);
            // Duration and Spin are built without any format configuration.
            Duration = new UnitValueDurationVMFactory();
            Force = new UnitValueForceVMFactory(formatConfigFactory.Force);
            Numbers = new UnitValueNumbersVMFactory(formatConfigFactory.Percentage, formatConfigFactory.Numbers);
            Speed = new UnitValueSpeedVMFactory(formatConfigFactory.Speed);
            Spin = new UnitValueSpinVMFactory();
            Torque = new UnitValueTorqueVMFactory(formatConfigFactory.Torque);
            AngularMomentum = new UnitValueAngularMomentumVMFactory(formatConfigFactory.AngularMomentum);
        }

        public UnitValueAngleVMFactory Angle { get; }
        public UnitValueForceVMFactory Force { get; }
        public UnitValueLengthVMFactory Length { get; }
        public UnitValueSpeedVMFactory Speed { get; }
        public UnitValueSpinVMFactory Spin { get; }
        public UnitValueTorqueVMFactory Torque { get; }
        public UnitValueAngularMomentumVMFactory AngularMomentum { get; }
        public UnitValueNumbersVMFactory Numbers { get; }
        public UnitValueDurationVMFactory Duration { get; }

        /// <summary>
        /// `ToList` runs the mapping at once, so an unsupported entry throws here rather than
        /// during a later enumeration. The result keeps the input order, one view model per entry.
        /// </summary>
        public IEnumerable<IUnitValueVM> Create(IReadOnlyCollection<IUnitValue> unitValues)
        {
            return unitValues.Select(Create).ToList();
        }

        /// <summary>
        /// Cases are tried from top to bottom and the first type match wins. A null entry matches
        /// no case and ends in the exception below.
        /// </summary>
        private IUnitValueVM Create(IUnitValue unitValue)
        {
            switch (unitValue)
            {
                // The fully qualified name is used because the enclosing namespace is also called
                // `UnitValue`.
                case TelnoRen.Model.Analysis.Entries.UnitValue value:
                    {
                        return Numbers.GetUnitValue(value.Value, value.Title, value.Decimals);
                    }
                case UnitValuePercentage percentage:
                    {
                        return Numbers.GetPercentage(percentage.Value, percentage.Title);
                    }
                case UnitValueForce force:
                    {
                        return Force.GetForceInNewtons(force.Value, force.Title);
                    }
                case UnitValueDuration duration:
                    {
                        return Duration.GetTimingUnitValue(duration.Value, duration.Title);
                    }
                case UnitValueSpeed speed:
                    {
                        // A null unit selects the overload that uses the speed factory's default
                        // unit. Otherwise the entry's own unit is passed through.
                        return speed.Unit is null
                            ? Speed.GetSpeedUnitValue(speed.Value, speed.Title, speed.IsReady)
                            : Speed.GetSpeedUnitValue(speed.Value, speed.Unit.Value, speed.Title, speed.IsReady);
                    }
                case UnitValueTorque torque:
                    {
                        // A null `Decimals` calls the overload without `decimals`. A value is
                        // passed by name because `unitSystemType` and `culture` come before it.
                        return torque.Decimals is null
                            ? Torque.GetTorqueUnitValue(torque.Value, torque.Title)
                            : Torque.GetTorqueUnitValue(torque.Value, torque.Title, decimals: torque.Decimals.Value);
                    }
                case UnitValueAngularMomentum angularMomentum:
                    {
                        return AngularMomentum.GetAngularMomentumUnitValue(angularMomentum.Value, angularMomentum.Title, angularMomentum.IsReady);
                    }
                case UnitValueForceFactor torqueForceFactor:
                    {
                        // Force factors are formatted by the torque sub-factory, as a plain
                        // fraction.
                        return Torque.GetTorqueForceFactorUnitValue(torqueForceFactor.Value, torqueForceFactor.Title);
                    }
                case UnitValueUnitSystem<Length, LengthUnit> lengthUnitSystem:
                    {
                        // The length config is derived from this entry, so each entry can carry
                        // its own unit.
                        var formatConfig = _formatConfigFactory.Length.GetFormatConfig(lengthUnitSystem);

                        // `isReady` is fixed to true here. Editability is taken from the entry,
                        // which makes this the only case that can produce an editable view model.
                        return new UnitValueUnitSystemVM<Length, LengthUnit>(lengthUnitSystem.Title,
                            lengthUnitSystem.Value, formatConfig, true, lengthUnitSystem.IsEditable);
                    }
            }

            throw new ArgumentOutOfRangeException(nameof(unitValue));
        }
    }
}

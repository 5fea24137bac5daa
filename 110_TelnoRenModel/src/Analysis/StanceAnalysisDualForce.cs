/*
 * Turns one synchronized set of force plate samples into a stance made of two centres of pressure,
 * one from the front plate and one from the back plate, in global layout coordinates. A plate's
 * centre of pressure is kept only when its vertical force reaches one kilogram-force; otherwise
 * that side of the stance is null.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System;
using System.Linq;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToForce;
using MelraLin.Collect.Core.SensorPlate.Versions;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using ForceSample = MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate.ForceSample;
using TelnoRen.Model.ProgramSettings.Program;
using MelraLin.Collect.ForcePlate;

namespace TelnoRen.Model.Analysis
{
    static class StanceAnalysisDualForce
    {
        /// <summary>
        /// Per-foot threshold for CheckSampleAboveLimitForce; because the test uses a strict
        /// less-than, exactly 1 kgf (about 9.81 N) is still accepted.
        /// </summary>
        public static Force NecessaryForcePerFootForValidCopSample = 1.KilogramsForce();
        public static Length2d? CheckSampleAboveLimitForce(Force fz, Length2d copWithOffset)
        {
            // For example, a 5 N load on a plate gives null, while 200 N returns the offset
            // position unchanged.
            if(fz<NecessaryForcePerFootForValidCopSample) return null;
            return copWithOffset;
        }

        public static IStanceInfo StanceFromDualSample(SynchronizedForceSamples dualForceSample, ForcePlateSettings frontPlate, ForcePlateSettings backPlate, Length2d globalLayoutOffset, bool isLeftHanded)
        {
            Length2d? calcCop(ForceSample forceSample, Length2d anchor)
            {
                var cOp = forceSample.CalculateCOP(Length.Zero);
                // The global position adds the layout offset, the centre of the plate's layout
                // anchor and the plate-local centre of pressure.
                return CheckSampleAboveLimitForce(forceSample.Fz, globalLayoutOffset + anchor + cOp);
            }
            // Single throws unless exactly one sample in the set carries the plate's
            // LayoutDeviceId, so both plates must appear once in every synchronized sample.
            var frontSample = dualForceSample.Single(v=>v.LayoutDeviceId == frontPlate.LayoutDeviceId);
            var backSample = dualForceSample.Single(v=>v.LayoutDeviceId == backPlate.LayoutDeviceId);
            var frontCop = calcCop(frontSample.Force, frontSample.LayoutAnchor.Center);
            var backCop = calcCop(backSample.Force, backSample.LayoutAnchor.Center);
            return new StanceInfoForce(dualForceSample.Time, frontCop, backCop, isLeftHanded);
        }
    }
}

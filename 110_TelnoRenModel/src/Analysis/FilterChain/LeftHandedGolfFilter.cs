/*
 * Mirrors force-plate data for left-handed golf subjects; any other subject or sport gets back the
 * same list instance. In each mirrored frame every force and moment except Fz is negated, and time
 * is kept. The center of pressure is recomputed from the negated values.
 */
using System.Linq;

using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.ObvaNex.Dto;

namespace TelnoRen.Model.Analysis.FilterChain
{
    public class LeftHandedGolfFilter : AnalysisFilter
    {
        protected override ForceSampleV2List ProcessForceData(ForceSampleV2List forceData, bool isSubjectLeftHanded, SportEnum sportID)
        {
            if (!isSubjectLeftHanded || sportID != SportEnum.Golf)
                return forceData;

            return RotateForceData(forceData);
        }

        public static ForceSampleV2List RotateForceData(ForceSampleV2List forceData)
        {
            // For example, Fx 10, Fy -4 and Mz 5 become -10, 4 and -5, while Fz is unchanged. The
            // center of pressure is computed from these new values rather than copied from the
            // input frame.
            var frames = (from f in forceData.Frames
                          let fz = f.Fz
                          let mz = -f.Mz
                          let fx = -f.Fx
                          let fy = -f.Fy
                          let mx = -f.Mx
                          let my = -f.My
                          select new ForceSampleV2(fx, fy, fz, mx, my, mz,
                                                   ForcePlateHelper.CalculateCopFromForceAndMoment(fx, fy, fz, mx, my),
                                                   f.Time)).ToList();

            // The input's Zero is carried over unchanged into the new list.
            return new ForceSampleV2List(frames, forceData.Zero);
        }
    }
}

/*
 * Maps each member of the core resize-algorithm enum onto the member of the same name in the
 * transform effect's own resize enum.
 */
using System;
using CoreResizeAlgorithm = MelraLin.Video.Core.ResizeAlgorithmEnum;

namespace MelraLin.Video.Filtering.DirectX.Effects;

public static class ResizeAlgorithmExtensions
{
   public static TransformEffect.ResizeAlgorithmEnum ToTransformResizeAlgorithm(this CoreResizeAlgorithm resizeAlgorithm)
   {
      // The seven named core members are each matched by name. Any other value, such as an integer
      // cast to the enum, throws ArgumentOutOfRangeException instead of falling back to a default.
      return resizeAlgorithm switch
      {
         CoreResizeAlgorithm.LinearPS => TransformEffect.ResizeAlgorithmEnum.LinearPS,
         CoreResizeAlgorithm.LinearCV2 => TransformEffect.ResizeAlgorithmEnum.LinearCV2,
         CoreResizeAlgorithm.Cubic => TransformEffect.ResizeAlgorithmEnum.Cubic,
         CoreResizeAlgorithm.InterArea => TransformEffect.ResizeAlgorithmEnum.InterArea,
         CoreResizeAlgorithm.Neighbor => TransformEffect.ResizeAlgorithmEnum.Neighbor,
         CoreResizeAlgorithm.Lanczos3 => TransformEffect.ResizeAlgorithmEnum.Lanczos3,
         CoreResizeAlgorithm.Lanczos4 => TransformEffect.ResizeAlgorithmEnum.Lanczos4,
         _ => throw new ArgumentOutOfRangeException(nameof(resizeAlgorithm), resizeAlgorithm, null)
      };
   }
}

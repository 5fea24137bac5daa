/*
 * Immutable records holding filter parameters with defaults; the grid record carries no data at
 * all.
 */
using System.Drawing;
using MelraLin.Utils.Types;
using Size = MelraLin.Utils.Types.Size;

namespace MelraLin.Video.Core;

public sealed record VideoResizeFilter
(Size Size,
    bool Center = true,
    bool KeepAspect = true,
    ResizeAlgorithmEnum ResizeAlgorithm = ResizeAlgorithmEnum.Linear,
    Color BackgroundColor = default
);

public sealed record VideoRotateFilter
(int Degrees = 0
);

public sealed record VideoShowEdgesFilter
(Color Luminance
);

public sealed record VideoShowGridFilter
{
}

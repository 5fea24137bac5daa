using System.Collections.Generic;

namespace MotionCatalyst.Settings.ExpressionUtil;

/// <summary>
/// Delegate that executes the hoisted expression body.
/// </summary>
internal delegate TOut Hoisted<TIn, TOut>(TIn input, List<object> capturedConstants);

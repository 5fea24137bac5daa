/*
 * Markup extension taking a Debug and a Release value, whose ProvideValue always returns Release.
 */
using System;
using System.Windows.Markup;

namespace MelraLin.WpfFramework.MarkupExtensions;

public sealed class If : MarkupExtension
{
    public object Debug { get; set; } = null!;
    public object Release { get; set; } = null!;

    public override object ProvideValue(IServiceProvider serviceProvider) => Release;
}

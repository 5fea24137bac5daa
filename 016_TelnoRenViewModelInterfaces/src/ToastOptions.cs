/*
 * Immutable toast settings with init-only properties and record value equality. Icon has no
 * backing field and is computed from Type on each read.
 */
using System;
using System.Windows.Media;
using MelraLin.Utils.Types.Extensions;

namespace TelnoRen.ViewModel.Interfaces
{
    public sealed record ToastOptions
    {
        public string? Text { get; init; }
        public bool HideOnClick { get; init; } = true;
        public bool IsCloseButtonVisible { get; init; } = true;
        /// <summary>
        /// The default comes from the s() extension applied to 3. HideOnClick and
        /// IsCloseButtonVisible default to true, and KeepUntilShown defaults to false.
        /// </summary>
        public TimeSpan Duration { get; init; } = 3.s();
        public ToastType Type { get; init; }
        public bool KeepUntilShown { get; init; }

        public Brush? AccentBrush { get; init; }
        public string Icon => GetIconForType(this.Type);

        /// <summary>
        /// Warning, Error and Success each get their own glyph. Every other value falls through to
        /// the information glyph.
        /// </summary>
        private static string GetIconForType(ToastType type) => type switch
        {
            ToastType.Warning => "⚠",
            ToastType.Error => "✖",
            ToastType.Success => "✓",
            _ => "ℹ",
        };

    }
}

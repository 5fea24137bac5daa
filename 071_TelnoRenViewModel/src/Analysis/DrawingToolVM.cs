/*
 * Immutable view model that pairs a domain drawing tool with its display name and tooltip, all set
 * once in the constructor.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis
{
    /// <summary>
    /// View model for a drawing tool.
    /// </summary>
    public sealed class DrawingToolVM : ReactiveObject, IDrawingToolVM
    {
        public DrawingToolVM(DrawingTool tool, string name, string tooltip)
        {
            Tool = tool;
            Name = name;
            Tooltip = tooltip;
        }

        /// <summary>
        /// These properties are get-only, so no change notifications are ever raised despite the
        /// ReactiveObject base.
        /// </summary>
        public DrawingTool Tool { get; }

        public string Name { get; }

        public string Tooltip { get; }
    }
}

/*
 * Supplies undo/redo entries for a drawing surface. The abstract base keeps a reference to the
 * owning CommandStack, and SelectionMovedOrResizedShapeCI records one element's bounds before and
 * after an edit. Undo and Redo scale Ellipse or Rectangle sizes by the ratio between the two
 * rectangles and set the InkCanvas Top and Left values. Merge folds later entries from the same
 * editing operation into the first entry, so a single undo reverts the whole operation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace TelnoRen.Present.GUI.Drawing
{
    internal abstract class CommandItem
    {
        protected CommandStack _commandStack;

        public abstract void Undo();
        public abstract void Redo();
        /// <summary>
        /// Returns true when newitem has been absorbed into this entry, which lets the caller drop
        /// newitem.
        /// </summary>
        public abstract bool Merge(CommandItem newitem);

        protected CommandItem(CommandStack commandStack)
        {
            _commandStack = commandStack;
        }
    }

    internal class SelectionMovedOrResizedShapeCI : CommandItem
    {

        /// <summary>
        /// editingOperationCount tags the edit that this entry belongs to; only entries with the
        /// same tag and the same element can merge.
        /// </summary>
        public SelectionMovedOrResizedShapeCI(CommandStack commandStack, UIElement selection, Rect newrect, Rect oldrect, int editingOperationCount)
            : base(commandStack)
        {
            _selectionShapes = selection;
            _newrect = newrect;
            _oldrect = oldrect;
            _editingOperationCount = editingOperationCount;
        }

        public override void Undo()
        {
            if (_selectionShapes != null)
            {
                // The current size is scaled instead of being set to _oldrect, so it is only
                // correct if the element now has _newrect's size. For example, old width 100 and
                // new width 200 give fW = 0.5, which turns a current width of 200 back into 100.
                var fW = _oldrect.Width/ _newrect.Width;
                var fH = _oldrect.Height / _newrect.Height;
                // An exact type check is used, so subclasses of Ellipse or Rectangle and all other
                // elements are only repositioned, not resized.
                if (typeof (Ellipse) == _selectionShapes.GetType())
                {
                    ((Ellipse)_selectionShapes).Width = ((Ellipse)_selectionShapes).Width * fW;
                    ((Ellipse)_selectionShapes).Height = ((Ellipse)_selectionShapes).Height * fH;
                }
                else if (typeof (Rectangle) == _selectionShapes.GetType())
                {
                    ((Rectangle)_selectionShapes).Width = ((Rectangle)_selectionShapes).Width*fW;
                    ((Rectangle) _selectionShapes).Height = ((Rectangle) _selectionShapes).Height*fH;
                }
                
                // Position is restored through the InkCanvas attached Top and Left properties,
                // using absolute values from the old rectangle.
                _selectionShapes.SetValue(InkCanvas.TopProperty, _oldrect.Top);
                _selectionShapes.SetValue(InkCanvas.LeftProperty, _oldrect.Left);
           }
        }

        public override void Redo()
        {
            if (_selectionShapes != null)
            {
                // The ratio is the inverse of Undo's, so with the same 100/200 widths fW = 2 and a
                // width of 100 grows back to 200.
                var fW = _newrect.Width/ _oldrect.Width;
                var fH = _newrect.Height/ _oldrect.Height;
                if (typeof (Ellipse) == _selectionShapes.GetType())
                {
                    ((Ellipse)_selectionShapes).Width = ((Ellipse)_selectionShapes).Width*fW;
                    ((Ellipse)_selectionShapes).Height = ((Ellipse)_selectionShapes).Height*fH;
                }
                else if (typeof (Rectangle) == _selectionShapes.GetType())
                {
                    ((Rectangle)_selectionShapes).Width = ((Rectangle)_selectionShapes).Width*fW;
                    ((Rectangle) _selectionShapes).Height = ((Rectangle) _selectionShapes).Height*fH;
                }
                _selectionShapes.SetValue(InkCanvas.TopProperty, _newrect.Top);
                _selectionShapes.SetValue(InkCanvas.LeftProperty, _newrect.Left);
            }
        }

        public override bool Merge(CommandItem newitem)
        {
            var that = newitem as SelectionMovedOrResizedShapeCI;
            // Elements are compared by reference, so the entry must be for the very same element
            // object.
            if (that == null || that._editingOperationCount != _editingOperationCount || that._selectionShapes != _selectionShapes)
                return false;

            // _oldrect keeps the value from the first entry and only the end state moves forward.
            // For example, a drag from A through B to C becomes one entry from A to C.
            _newrect = that._newrect;
            return true;
        }

        private static bool ShapeCollectionsAreEqual(System.Collections.ObjectModel.ReadOnlyCollection<UIElement> a, System.Collections.ObjectModel.ReadOnlyCollection<UIElement> b)
        {
            if (a == null && b == null)
                return true;
            if (a == null || b == null)
                return false;
            if (a.Count != b.Count)
                return false;

            for (int i = 0; i < a.Count; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }

        private UIElement _selectionShapes;
        private Rect _newrect;
        private Rect _oldrect;
        private int _editingOperationCount;
    }
}

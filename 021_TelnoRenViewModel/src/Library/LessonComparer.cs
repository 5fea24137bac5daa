/*
 * Orders lesson view models newest first by comparing y's creation date to x's, and treats a null
 * on either side as equal.
 */
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Collections.Generic;

namespace TelnoRen.ViewModel.Library
{
    public class LessonComparer : IComparer<ILessonVM>
    {
        public int Compare(ILessonVM x, ILessonVM y)
        {
            if (y == null || x == null) { return 0; }
            return y.CreationDate.CompareTo(x.CreationDate);
        }
    }
}

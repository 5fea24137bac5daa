/*
 * Groups export take items under one student name, with a settable expanded flag and a recording
 * count label; Items is a mutable List.
 */
using System.Collections.Generic;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IExportTakeVM
    {
        string StudentName { get; }

        List<IExportTakeItemVM> Items { get; }

        bool IsExpanded { get; set; }

        string RecordingCountLabel { get; }
    }
}

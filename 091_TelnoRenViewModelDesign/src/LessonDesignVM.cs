/*
 * Design-time lesson with sample identifiers and a creation time. It is created at the moment of
 * construction; other text fields stay null until set.
 */
using System;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public sealed class LessonDesignVM : ILessonVM
{
    public int LessonID { get; }
    public string Title { get; set; }
    public DateTime CreationDate { get; }
    public string Comment { get; set; }
    public bool Favorite { get; set; }
    public string VideoFilename { get; private set; }
    public System.Windows.Input.ICommand DeleteLessonCommand { get; private set; }
    public string ThumbnailFilename { get; set; }
    public int OnlineID { get; set; }

    public LessonDesignVM()
    {
        // Each instance gets the time it was created, so the date shown differs from run to run.
        CreationDate = DateTime.Now;
        OnlineID = 1;
        LessonID = 1;
    }
}

/*
 * Describes one lesson animation: storyboard, WPF control type, file prefix, output and temp
 * folders, resolution-based hash ID, view model and optional scheduler factory.
 */
using System;
using System.IO;
using MelraLin.Utils.Types;
using System.Threading.Tasks;

namespace MelraLin.Video.Core;

public interface ILessonAnimationDef
{
    string Storyboard { get; }
    Type WpfControlType { get; }
    string FilePrefix { get; }
    DirectoryInfo OutputDirectory { get; }
    DirectoryInfo TempDirectory { get; }
    string GenerateVideoHashID( Size videoResolution );
    object CreateVM();
    Func<TaskScheduler>? SchedulerFactory { get; }
}

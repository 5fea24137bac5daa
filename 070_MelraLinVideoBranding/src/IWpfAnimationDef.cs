/*
 * Interface for an animation definition that supplies a storyboard, a WPF control type, file
 * naming, directories, a view-model factory and a scheduler factory.
 */
using MelraLin.Utils.Types;
using System;
using System.IO;
using System.Threading.Tasks;

namespace MelraLin.Video.Branding
{
	public interface IWpfAnimationDef
	{
		string Storyboard { get; }
		Type WpfControlType { get; }
		string FilePrefix { get; }
		DirectoryInfo OutputDirectory { get; }
		DirectoryInfo TempDirectory { get; }
		/// <summary>
		/// The video resolution is an input, so implementations can return a different ID for each
		/// resolution.
		/// </summary>
		string GenerateVideoHashID(Size videoResolution);
		object CreateVM();
		Func<TaskScheduler> SchedulerFactory { get; }
	}
}

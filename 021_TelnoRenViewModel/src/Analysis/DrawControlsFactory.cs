/*
 * Creates WPF drawing controls that follow one owner's drawing tool, colour and thickness, and
 * reorders an existing set of them when the video sources change. Create builds and binds the
 * controls. ReSyncByCameraAngles matches controls to camera angles by position in two passes.
 * ReSyncWithGaps places each control whose angle is still shown and leaves null gaps.
 * FillingMissingGaps puts unused controls into those gaps and appends the rest.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using CameraAngleEnum = MelraLin.Collect.Core.Video.CameraAngleEnum;
using MelraLin.WpfFramework.Controls.Drawing;
using MotionCatalyst.Settings;
using TelnoRen.ViewModel.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace TelnoRen.ViewModel.Analysis
{
    public sealed class DrawControlsFactory
    {
        /// <summary>
        /// The binding source for Create; it needs DrawingTool, DrawingColor and DrawingThickness
        /// properties for the bindings to resolve.
        /// </summary>
        private readonly object _owner;

        private readonly ISettingsModel _settingsModel;

        private readonly IToastVM _toastVM;

        public DrawControlsFactory(object owner, ISettingsModel settingsModel, IToastVM toastVM)
        {
            _owner = owner;
            _settingsModel = settingsModel;
            _toastVM = toastVM;
        }

        public List<DrawControl> Create(string name, int instances = 4)
        {
            // Controls are created and bound on the application dispatcher thread, because WPF
            // controls belong to the thread that creates them. Example: name "Left" with 4
            // instances gives DrawControl[Left1] through DrawControl[Left4].
            return Application.Current.Dispatcher.Invoke(() =>
            {
                return Enumerable.Range(1, instances).Select(i =>
                {
                    DrawControl drawControl = new DrawControl($"DrawControl[{name}{i}]", _settingsModel.General.Units);
                    drawControl.SetBinding(DrawControl.DrawingToolProperty,
                        new Binding("DrawingTool") { Source = _owner });
                    drawControl.SetBinding(DrawControl.DrawingColorProperty,
                        new Binding("DrawingColor") { Source = _owner });
                    drawControl.SetBinding(DrawControl.DrawingThicknessProperty,
                        new Binding("DrawingThickness") { Source = _owner });
                    if (_toastVM != null)
                    {
                        drawControl.Controller.ShowNotification += _toastVM.ShowToast;
                    }

                    return drawControl;
                }).ToList();
            });
        }

        /// <summary>
        /// drawControls is indexed in parallel with activeVideoSources, so it needs at least as
        /// many items. The result is ordered by newVideoSources.
        /// </summary>
        public static List<DrawControl> ReSyncByCameraAngles(List<DrawControl> drawControls,
            List<VideoSource> activeVideoSources, List<VideoSource> newVideoSources)
        {
            // Don't allow empty active source list
            if (activeVideoSources.Count == 0)
            {
                return drawControls;
            }

            var reSyncedListWithGaps = ReSyncWithGaps(drawControls, activeVideoSources, newVideoSources);
            return FillingMissingGaps(drawControls, reSyncedListWithGaps);
        }

        private static List<DrawControl> ReSyncWithGaps(List<DrawControl> drawControls,
            List<VideoSource> activeVideoSources, List<VideoSource> newVideoSources)
        {
            List<CameraAngleEnum> activeCameraAngles = ExtractCameraAngles(activeVideoSources);
            // GroupBy keeps first-occurrence order and collapses repeated angles in
            // newVideoSources into one slot. Example: active [Front, Side] and new [Side, Top]
            // give [drawControls[1], null].
            return ExtractCameraAngles(newVideoSources)
                .Select((angle, index) => new
                {
                    Index = index,
                    Angle = angle
                })
                .GroupBy(group => group.Angle)
                .Select(item =>
                {
                    // Extract source index (based on the active video sources list)
                    int index = activeCameraAngles.IndexOf(item.Key);
                    if (index == -1)
                    {
                        // No source for this camera angle, leave a gap
                        return null;
                    }

                    // Get right DrawControl for this video source
                    return drawControls[index];
                }).ToList();
        }

        private static List<CameraAngleEnum> ExtractCameraAngles(IEnumerable<VideoSource> videoSources)
        {
            return videoSources.Select(source => source.CameraAngle).ToList();
        }

        /// <summary>
        /// Continuing the example with base [A, B, C, D] and [B, null]: Except yields A, C and D,
        /// and A fills the gap, giving [B, A]. Union then appends C and D, keeping order and
        /// dropping duplicates, which gives [B, A, C, D].
        /// </summary>
        private static List<DrawControl> FillingMissingGaps(IReadOnlyCollection<DrawControl> baseControls,
            List<DrawControl> reSyncedListWithGaps)
        {
            // Find all unused DrawControls
            foreach (var control in baseControls.Except(reSyncedListWithGaps).ToList())
            {
                // Find next gap in list
                var indexOf = reSyncedListWithGaps.IndexOf(null);
                if (indexOf == -1)
                {
                    break;
                }

                // Fill in gap
                reSyncedListWithGaps[indexOf] = control;
            }

            // Insert not active DrawControls at the end
            return reSyncedListWithGaps.Union(baseControls).ToList();
        }
    }
}

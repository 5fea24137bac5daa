#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.WpfFramework.Controls.Drawing;
using MotionCatalyst.Settings;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Platform;
using CameraAngleEnum = MelraLin.Collect.Core.Video.CameraAngleEnum;

namespace TelnoRen.ViewModel.Analysis
{
    /// <summary>
    /// Factory for creating <see cref="DrawControl"/> + VideoView combinations.
    /// Presents a nearly nice solution for switching DrawControls while
    /// still displaying the Video Source (if video source is reconected).
    /// Eg when switching multiple to single cams or to components.
    /// </summary>
    /// <param name="owner">Owner of the draw controls. Eg. the view model who will decide about the current DrawingTool, color.</param>
    public sealed class DrawControlsFactory(object owner,
        ISettingsModel settingsModel,
        IToastVM? toastVM,
        IDispatcherService dispatcherService)
    {
        private readonly IDispatcherService _dispatcherService = dispatcherService;

        /// <summary>
        /// Creates a given amount of DrawControls.
        /// </summary>
        /// <param name="name">Base on the names will the owner bind to the controls. Actual names will be <c>{name}_0</c>.</param>
        /// <param name="instances">Amount of instances created.</param>
        /// <returns>Drawcontrol collection.</returns>
        public List<DrawControl> Create(string name, int instances = 4)
        {
            // Runs on the dispatcher because DrawControl and its bindings are WPF objects tied to
            // the UI thread.
            return _dispatcherService.Invoke(() => Enumerable.Range(1, instances).Select<int, DrawControl>((i) =>
            {
                // Names count from 1 with no separator, e.g. name "Main" gives
                // "DrawControl[Main1]" to "DrawControl[Main4]".
                var dc = new DrawControl($"DrawControl[{name}{i}]", settingsModel.General.Units);
                // These bindings read their paths from the owner by name, so the owner must expose
                // DrawingTool, DrawingColor and DrawingThickness.
                dc.SetBinding(DrawControl.DrawingToolProperty, new Binding("DrawingTool") { Source = owner });
                dc.SetBinding(DrawControl.DrawingColorProperty, new Binding("DrawingColor") { Source = owner });
                dc.SetBinding(DrawControl.DrawingThicknessProperty, new Binding("DrawingThickness") { Source = owner });
                
                // subscribe to the DrawController notification of the drawcontrol and forwards it to the toastVM
                if (toastVM is not null)
                {
                    // The handler is added and never removed here, so each control keeps toastVM
                    // referenced while it lives.
                    dc.Controller.ShowNotification += toastVM.ShowToast;
                }

                return dc;
            }).ToList());
        }

        /// <summary>
        /// Reorders <see cref="DrawControl"/>'s by given camera angles, but keeps a search for missing cameras
        /// in the end of the returned list. E.g. if we currently display only video sources 3 and 2 DrawControls will
        /// correspond according to the camera angles of the given video sources. And also remain DrawControls from the missing
        /// video sources (1,2) in the end to be reinitialized when the new video sources arrive.
        /// In effect list in the end may look something like e.g. DrawControl for: '3,2,null,null|2,3,null,null'. 
        /// </summary>
        /// <param name="drawControls">Reference list to be reordered (NOT UPDATED)</param>
        /// <param name="activeVideoSources">Currently connected video sources in view model (must not be empty!) </param>
        /// <param name="newVideoSources">New video sources list to be reconnected to camera angles.</param>
        public static List<DrawControl> ReSyncByCameraAngles(List<DrawControl> drawControls, List<VideoSource> activeVideoSources, List<VideoSource> newVideoSources)
        {
            // With no active sources there are no angles to map to, so the input list is returned
            // unchanged.
            if (activeVideoSources.Count == 0) // no update will be done
            {
                return drawControls;
            }

            var reSyncedListWithGaps = ReSyncWithGaps(drawControls, activeVideoSources, newVideoSources);
            return FillingMissingGaps(drawControls, reSyncedListWithGaps);
        }

        private static List<DrawControl> ReSyncWithGaps(List<DrawControl> drawControls, List<VideoSource> activeVideoSources, List<VideoSource> newVideoSources)
        {
            var activeCameraAngles = ExtractCameraAngles(activeVideoSources);
            return ExtractCameraAngles(newVideoSources)
                .Select((angle, index) => new { Index = index, Angle = angle })
                .GroupBy(group => group.Angle)
                .Select(item =>
                {
                    int index = activeCameraAngles.IndexOf(item.Key);
                    if (index == -1)
                    {
                        return null;
                    }

                    // Assumes active sources line up with drawControls by index; an active index
                    // past the list end throws.
                    return drawControls[index];
                })
                .ToList();
        }

        private static List<CameraAngleEnum> ExtractCameraAngles(IEnumerable<VideoSource> videoSources) => videoSources.Select(source => source.CameraAngle).ToList();

        private static List<DrawControl> FillingMissingGaps(IReadOnlyCollection<DrawControl> baseControls, List<DrawControl> reSyncedListWithGaps)
        {
            // Controls not yet placed fill the null gaps in order; leftovers stay unplaced until
            // the union below.
            var missingControls = baseControls.Except(reSyncedListWithGaps).ToList();
            foreach (var missingControl in missingControls)
            {
                int firstGap = reSyncedListWithGaps.IndexOf(null!);
                if (firstGap == -1)
                {
                    break;
                }
                reSyncedListWithGaps[firstGap] = missingControl;
            }

            // Union appends every base control not yet in the list and also drops duplicate nulls,
            // leaving at most one null gap.
            return reSyncedListWithGaps.Union(baseControls).ToList();
        }
    }
}

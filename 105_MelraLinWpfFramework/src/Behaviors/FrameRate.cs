/*
 * Shows a rendering frame rate as its text. It counts CompositionTargetEx.Rendering callbacks and,
 * once per second, writes the count and resets it to zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using MelraLin.WpfFramework.Helpers;

namespace MelraLin.WpfFramework.Behaviors
{
    public class FrameRate : TextBlock
    {
        private int                 _frames  = 0;
        private readonly DispatcherTimer _fpsTimer = new();

        public FrameRate()
        {
            CompositionTargetEx.Rendering += CompositionTargetExOnRendering;

            _fpsTimer.Interval = TimeSpan.FromSeconds(1);
            _fpsTimer.Tick    += (a,b)=>
                              {
                                  // The count is an int, so the format always ends in .0: 60
                                  // callbacks in the last second shows 60.0.
                                  Text =$"{_frames:0.0}";
                                  _frames =0;
                              };
            _fpsTimer.Start();
        }

        private void CompositionTargetExOnRendering(object sender, RenderingEventArgs renderingEventArgs) {  _frames++; }
    }
}

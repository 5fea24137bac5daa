/*
 * Measures how often Tick is called. Once at least one update interval has passed since the last
 * result, it divides the ticks counted so far by the elapsed seconds, publishes the rate through
 * PerSecond, and starts a new count.
 */
using System;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    public class UpdatesPerSecond
    {
        public event Action Elapsed;
        private readonly TimeSpan _timePerUpdate;
        
        public double PerSecond
        {
            get
            {
                return _perSecond;
            }
            // Every assignment raises Elapsed, even when the new rate equals the old one.
            private set
            {
                _perSecond = value;
                if (Elapsed != null)
                    Elapsed();
            }
        }

        public UpdatesPerSecond(int updatesPerSecond)
        {
            // The argument sets the minimum measuring window; for example, 4 gives a window of 250
            // ms.
            _timePerUpdate = TimeSpan.FromSeconds(1.0/updatesPerSecond);
            _prevUpdate = DateTime.Now;
        }

        public void Tick()
        {
            _fpsCounter++;

            // copy local time to have the same time in the next calculations
            var currTime = DateTime.Now;

            var elapsed = currTime - _prevUpdate;
            if (elapsed < _timePerUpdate)
                return;

            // The count is divided by the actual elapsed time rather than the nominal window; for
            // example, 30 ticks over 0.5 s gives 60 per second.
            PerSecond = _fpsCounter/elapsed.TotalSeconds;
            _prevUpdate = currTime;
            _fpsCounter = 0;
        }

        private int _fpsCounter;
        private DateTime _prevUpdate;
        private double _perSecond;
    }
}

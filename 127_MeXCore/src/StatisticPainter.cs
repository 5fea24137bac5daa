/*
 * Measures drawing activity as a painter whose drawFrame only updates statistics. On each call,
 * drawFrame counts the draw, takes frames from the session player relative to a base, and derives
 * draws per second. The reset handler restarts counting from the session's current frame count,
 * and init zeros the counters.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;

namespace MeXCore
{
    public class StatisticPainter : Painter
    {

        #region Member Variables

        private SessionPlayer parentPlayer;
        private DateTime t0;
        private RefreshListDelegate refreshListDelegate;

        public StatInfo stat;
        private int frmCtBase;

        #endregion

        #region Constructor

        public StatisticPainter(Control parentForm, SessionPlayer s) : base(parentForm, null, 0, 0)
        {
            this.stat = new StatInfo();
            this.frmCtBase = 0;

            this.parentPlayer = s;
            this.refreshListDelegate = new RefreshListDelegate(this.updateList);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Replacing stat zeroes DrawsQt, so the next drawFrame also restarts the clock. Setting
        /// frmCtBase makes FramesCount count from this moment.
        /// </summary>
        private void resetButton_Click(object sender, EventArgs e)
        {
            this.stat = new StatInfo();
            this.frmCtBase = parentPlayer.getSession().FramesCount;
        }

        #endregion

        protected override void drawFrame(Frame frm)
        {
            // Statistics
            if (this.stat.DrawsQt == 0)
                this.t0 = DateTime.Now;
            this.stat.DrawsQt++;
            // Counts frames since the last reset; for example, a session at 500 frames with a base
            // of 420 gives 80.
            this.stat.FramesCount = this.parentPlayer.getSession().FramesCount - this.frmCtBase;
            TimeSpan delta = new TimeSpan(DateTime.Now.Ticks - this.t0.Ticks);
            // The whole elapsed time is used, fractions of a second included. For example,
            // 30 draws over 2.5 s gives 30 / 2.5 = 12. With no elapsed time the rate is 0.
            double elapsedSec = delta.TotalSeconds;
            this.stat.DrawsPerSec = elapsedSec > 0 ? (double)this.stat.DrawsQt / elapsedSec : 0;
        }


        #region Threading

        private delegate void RefreshListDelegate();

        public class StatInfo
        {
            private int framesCount;
            public int FramesCount
            {
                get { return this.framesCount; }
                set { this.framesCount = value; }
            }

            private int drawsQt;
            public int DrawsQt
            {
                get { return this.drawsQt; }
                set { this.drawsQt = value; }
            }

            private double drawsPerSec;
            public double DrawsPerSec
            {
                get { return this.drawsPerSec; }
                set { this.drawsPerSec = value; }
            }

            public void reset()
            {
                this.FramesCount = 0;
                this.DrawsQt = 0;
                this.DrawsPerSec = 0;
            }
        }
        #endregion

        /// <summary>
        /// Dimension 0 gives this painter a toolbar with only the settings button.
        /// </summary>
        public override int Dimension
        {
            get { return 0; }
        }
        
        /// <summary>
        /// Zeros the counters but keeps frmCtBase, so on the next draw FramesCount again counts
        /// from the base set by the last reset.
        /// </summary>
        public override void init()
        {
            stat.reset();
        }

        private void updateList()
        {
        }
    }
}

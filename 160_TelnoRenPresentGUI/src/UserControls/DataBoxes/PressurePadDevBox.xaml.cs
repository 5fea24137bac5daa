/*
 * Draws a 32 by 32 pressure pad as colored cells, for both live tactile updates and playback. The
 * constructor builds the 1024 rectangles once and keeps them in m_sensorArray. Live updates and
 * playback position changes then only repaint their fills from a matching int[32,32] raw-data
 * array. Each raw value is sorted into one of five color bands. PreparePlayback paints the take's
 * overall stance before the playback samples are looked up by time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using TelnoRen.Model.StanceData;
using Win = System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media;
using TelnoRen.Model.DataComputation.DataViews;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Present.Common.Converters;
using TelnoRen.Model.Interfaces;
using TelnoRen.Collect.Interfaces;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Video.Interfaces;
using TelnoRen.Present.Common;
using TelnoRen.Present.GUI.UserControls.DataBoxes.Connectors;
using System.Windows.Ink;
using TelnoRen.Model.Common.Force;
using System.Timers;
using TelnoRen.Model.Common;
using System.Windows.Threading;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    /// <summary>
    /// Interaction logic for PressurePadDevBox.xaml
    /// </summary>
    public partial class PressurePadDevBox : BaseLiveDataBox
    {
		/// <summary>
		/// A public stance value that starts as the default StanceInfo; nothing in this class reads
		/// it.
		/// </summary>
		public StanceInfo CurrentStance = (StanceInfo)StanceInfo.Default;

        public PressurePadDevBox()
        {
            this.InitializeComponent();

            // The array is indexed [x, y] with both axes running 0–31, the same shape the raw data
            // is expected to have.
            this.m_sensorArray = new Rectangle[32, 32];

            this.DataBoxType = DataBoxType.RawTactilus;

            // Adds the cells x-major, so child order in SensorGrid is (0,0), (0,1) … (0,31), (1,0)
            // and so on; the arrangement is left to the grid itself.
            for (int x = 0; x < 32; x++)
            {
                for (int y = 0; y < 32; y++)
                {
                    Rectangle rect = new Rectangle();

                    // Each cell is 8 wide and 4 high with no outline.
                    rect.Width = 8;
                    rect.Height = 4;
                    rect.StrokeThickness = 0;

                    this.m_sensorArray[x, y] = rect;
                    this.SensorGrid.Children.Add(rect);
                }
            }
        }

        private Rectangle[,] m_sensorArray;

        #region IPanelModule Members

        public override Win.Controls.Grid ContentPage
        {
            get { return this.ContentGrid; }
        }

        public override Grid InfoPage
        {
            // A new empty Grid is returned on every call, so this box has no info content.
            get { return new Grid(); }
        }

		public override Grid GraphPage
		{
			get { return new Grid(); }
		}

        #endregion

        public override void LiveTactilusDataUpdated(IStanceInfo stanceInfo)
        {
            // A null stance is ignored, and the previous colors stay on screen.
            if (stanceInfo != null)
            {
                int[,] rawData = stanceInfo.RawData.Data;

                this.UpdateSensorColors(rawData);
            }
        }

        /// <summary>
        /// Assumes rawData is at least 32 by 32; a smaller array throws IndexOutOfRangeException.
        /// The bands are &gt;1800 red, &gt;1300 orange, &gt;800 yellow, &gt;300 green, and anything
        /// else transparent. For example, 1500 shows orange, and exactly 300 is transparent.
        /// </summary>
        private void UpdateSensorColors(int[,] rawData)
        {
            for (int x = 0; x < 32; x++)
            {
                for (int y = 0; y < 32; y++)
                {
                    Color color;

                    if (rawData[x, y] > 1800)
                    {
                        color = Colors.Red;
                    }
                    else if (rawData[x, y] > 1300)
                    {
                        color = Colors.Orange;
                    }
                    else if (rawData[x, y] > 800)
                    {
                        color = Colors.Yellow;
                    }
                    else if (rawData[x, y] > 300)
                    {
                        color = Colors.Green;
                    }
                    else
                    {
                        color = Colors.Transparent;
                    }

                    // Every cell gets a new brush on every update.
                    this.m_sensorArray[x, y].Fill = new SolidColorBrush(color);
                }
            }
        }

        public override void LiveForcePlateDataUpdated()
        {
        }

        public override void PrepareLive()
        {
        }

        public override void Reset()
        {
        }

        protected override bool IsDataOK()
        {
            return this.CurrentTakeAnalysis != null &&
                    this.CurrentTakeAnalysis.DataView != null &&
                    this.CurrentTakeAnalysis.DataView.IsPressurePadOK;
        }

        public override void PlaybackPositionChanged(TimeSpan time)
        {
            // Gets the pad sample that matches the playback time, then repaints only if that
            // sample carries raw data.
            StanceInfo stanceInfo = this.FindPlaybackStance(time, CurrentTakeAnalysis.DataView.PressurePad);

            if (stanceInfo.RawData != null)
            {
                this.UpdateSensorColors(stanceInfo.RawData.Data);
            }
        }

        /// <summary>
        /// Casts the interface result to the concrete StanceInfo; an explicit cast throws
        /// InvalidCastException if the sample is some other IStanceInfo implementation.
        /// </summary>
        private StanceInfo FindPlaybackStance(TimeSpan time, PressurePadView pad)
        {
            IStanceInfo ist = PressurePadView.FindTimeSample(time, pad.Samples);

            StanceInfo si = (StanceInfo)ist;

            return si;
        }

        public override void PreparePlayback()
        {
            // Uses the take's summary stance rather than a timed sample, so the first frame shows
            // the overall stance.
            int[,] rawData = CurrentTakeAnalysis.DataView.PressurePad.Stance.RawData.Data;

            for (int x = 0; x < 32; x++)
            {
                for (int y = 0; y < 32; y++)
                {
                    Color color;

                    // Same five-band mapping as UpdateSensorColors.
                    if (rawData[x, y] > 1800)
                    {
                        color = Colors.Red;
                    }
                    else if (rawData[x, y] > 1300)
                    {
                        color = Colors.Orange;
                    }
                    else if (rawData[x, y] > 800)
                    {
                        color = Colors.Yellow;
                    }
                    else if (rawData[x, y] > 300)
                    {
                        color = Colors.Green;
                    }
                    else
                    {
                        color = Colors.Transparent;
                    }

                    this.m_sensorArray[x, y].Fill = new SolidColorBrush(color);
                }
            }
        }
    }
}

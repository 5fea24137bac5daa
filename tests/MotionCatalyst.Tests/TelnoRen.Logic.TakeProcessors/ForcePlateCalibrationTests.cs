using TelnoRen.Collect.Interfaces;
using TelnoRen.Logic.TakeProcessors;
using TelnoRen.Model.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Services.Logging;
using Xunit;
using DataInfo = TelnoRen.Common.DataInfo;
using DataVector = TelnoRen.Common.DataVector;

namespace MotionCatalyst.Tests.LogicTakeProcessors
{
    /// <summary>
    /// The force plate calibration run on an opened take: the person's weight is averaged over the first second, and
    /// when someone of at least 40 kg stood on the plate the horizontal channels are zeroed by their mean over it.
    /// </summary>
    public sealed class ForcePlateCalibrationTests
    {
        static ForcePlateCalibrationTests()
        {
            var dir = new DirectoryInfo(Path.GetTempPath());
            Log.Init(new LoggingService(LoggingService.LogServiceType.Debug, dir, dir));
        }

        private sealed class HardwareData : IHardwareData
        {
            public IForcePlateData ForcePlate { get; set; }
            public ILaunchMonitorData LaunchMonitor => null;
            public IPressureData PressurePad => null;
            public IList<IVideoClip> Video => null;
            public ITake Take => null;
            public bool IsLinks { get; set; }
            public string PressureDataFilePath { get; set; }
            public string ForcePlateDataFilePath { get; set; }
            public int MotionPlateVersion { get; set; }
            public void Clear() { }
        }

        private sealed class Take : ITake
        {
            public int id => 1;
            public IAnalysisData Analysis => null;
            public IHardwareData Data { get; set; }
            public ISession Session => null;
            public ISession GroupSession => null;
            public RatingEnum Rating { get; set; }
            public DateTime Date => DateTime.MinValue;
            public TakeTypeEnum TakeType { get; set; }
            public string Comment { get; set; }
            public IClub Club { get; set; }
        }

        /// <summary>2 s at 100 Hz: each vertical corner carries a quarter of the load, horizontals read their offset.</summary>
        private static ForcePlateData Plate(double loadKg, double horizontalOffsetN)
        {
            var data = new ForcePlateData();
            for (int channel = 2; channel <= 8; channel++)
            {
                bool vertical = channel <= 5;
                var vector = new DataVector();
                for (int i = 0; i < 200; i++)
                {
                    // The load doubles and the horizontals rise by 2 N after 1.5 s; only the first second counts.
                    double value = vertical ? (i < 150 ? loadKg : 2 * loadKg) / 4 : horizontalOffsetN + (i < 150 ? 0 : 2);
                    vector.Add(new DataInfo(vertical ? "kg" : "N", value, TimeSpan.FromMilliseconds(10 * i)));
                }
                data.AddData(channel, vector);
            }
            return data;
        }

        private static ForcePlateData Calibrate(ForcePlateData data)
        {
            new ForcePlateCalibration().Process(new Take { Data = new HardwareData { ForcePlate = data } });
            return data;
        }

        [Fact]
        public void A_person_on_the_plate_gets_the_first_second_weight_and_zeroed_horizontal_channels()
        {
            var data = Calibrate(Plate(80, 3));

            Assert.Equal(80, data.PersonWeight, 6);
            foreach (int channel in new[] { 6, 7, 8 })
            {
                // The mean over the first second is subtracted from every sample of the channel.
                Assert.Equal(0.0, data.GetData(channel)[0].Value, 6);
                Assert.Equal(0.0, data.GetData(channel)[149].Value, 6);
                Assert.Equal(2.0, data.GetData(channel)[199].Value, 6);
            }
        }

        [Fact]
        public void A_light_load_is_weighed_but_the_horizontal_channels_are_left_alone()
        {
            // Twice 15 kg stays below 40 kg over the whole take.
            var data = Calibrate(Plate(15, 3));

            Assert.Equal(15, data.PersonWeight, 6);
            Assert.Equal(3.0, data.GetData(6)[0].Value, 6);
        }

        [Fact]
        public void Vertical_loads_that_are_not_masses_or_forces_change_nothing()
        {
            var data = Plate(80, 3);
            var corner = data.GetData(4);
            var metres = new DataVector(corner.Select(d => new DataInfo("m", d.Value, d.Time)));
            corner.Clear();
            corner.AddRange(metres);
            data.PersonWeight = 12;

            Calibrate(data);

            Assert.Equal(12, data.PersonWeight);
            Assert.Equal(3.0, data.GetData(6)[0].Value, 6);
        }
    }
}

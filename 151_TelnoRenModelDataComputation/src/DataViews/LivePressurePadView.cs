/*
 * Relays live pressure pad data to listeners: each incoming frame, stance sample or base stance is
 * stored and raises its matching event. A stance sample also rebuilds the centre of pressure from
 * the hardware settings, the analysis settings and the current base stance. Because of this, the
 * result depends on which base stance arrived earlier.
 */
using System;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings.Hardware;

namespace TelnoRen.Model.DataComputation.DataViews
{
    public class LivePressurePadView : ILivePressurePadDataListener, ILivePressurePadView
    {
        private CentreOfGravityView _centerOfPressure;
        private IPressureSample _frame;
        private IStanceInfo _stanceSample;
        private readonly HardwareSettings _hwSettings;
        private readonly AnalysisSettings _analysisSettings;
        private IStanceInfo _baseStance;

        public event Action<IStanceInfo> BaseStanceChanged;
        public event Action<IStanceInfo> StanceSampleReceived;
        public event Action<IPressureSample> FrameChanged;
        public event EventHandler CopViewChanged;

        public LivePressurePadView(HardwareSettings hwSettings, AnalysisSettings analysisSettings)
        {
            _hwSettings = hwSettings;
            _analysisSettings = analysisSettings;
            // Setting the property here raises CopViewChanged during construction, when no handler
            // can be attached yet.
            CenterOfPressure = CentreOfGravityView.CreateEmpty();
        }

        public CentreOfGravityView CenterOfPressure
        {
            get { return _centerOfPressure; }
            private set
            {
                _centerOfPressure = value;

                // Each setter copies the delegate before the null check, so a handler removed in
                // between is not invoked as null. Events fire on every assignment, even when the
                // value is unchanged.
                var cpv = CopViewChanged;
                if (cpv != null){ cpv( this, null ); }
            }
        }

        public IStanceInfo StanceSample
        {
            get { return _stanceSample; }
            private set
            {
                _stanceSample = value;
                Action<IStanceInfo> handler = StanceSampleReceived;
                if (handler != null){ handler(_stanceSample); }
            }
        }

        public IStanceInfo BaseStance
        {
            get { return _baseStance; }
            private set
            {
                _baseStance = value;
                Action<IStanceInfo> handler = BaseStanceChanged;
                if(handler != null) { handler(_baseStance); }
            }
        }

        public IPressureSample Frame
        {
            get { return _frame; }
            private set
            {
                _frame = value;

                Action<IPressureSample> handler = FrameChanged;
                if (handler != null){ handler(_frame); }
            }
        }

        public void OnPressureDataFrameReceived(IPressureSample frame, bool isLeftHanded)
        {
            Frame = frame;
        }

        public void OnStanceSampleReceived(IStanceInfo stance, bool isLeftHanded)
        {
            MotionPlateVersion mpv = MotionPlateSpecifications.GetFromVersionNumber(_hwSettings.MotionPlateVersion);
            // The centre of pressure is rebuilt before StanceSample is set, so CopViewChanged
            // fires before StanceSampleReceived for the same stance.
            CenterOfPressure = CentreOfGravityView.CreateFromPressurePlateData(_analysisSettings, mpv, _baseStance, new[] {stance});
            StanceSample = stance;
        }

        public void OnBaseStanceChanged(IStanceInfo validStance, bool isLeftHanded)
        {
            BaseStance = validStance;
        }
    }
}

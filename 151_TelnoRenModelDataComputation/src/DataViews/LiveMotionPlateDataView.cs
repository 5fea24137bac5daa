/*
 * Keeps the latest channel, spin-kick, centre-of-gravity and angular-momentum views for live
 * motion-plate input. Each force-plate batch builds all four views outside the lock, then swaps
 * them in together under SyncRoot and raises DataUpdated while still holding it. The pressure and
 * stance callbacks only store their newest argument. ForcePlateDataArrived passes the stored
 * stance and base stance into the centre-of-gravity view. Each view property returns a clone taken
 * under the lock.
 */
using System;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Model.Interfaces;
using TelnoRen.Common;
using TelnoRen.Common.Units;
using TelnoRen.Model.ProgramSettings;

namespace TelnoRen.Model.DataComputation.DataViews
{
    public class LiveMotionPlateDataView : ILiveForcePlateDataListener, IDisposable, ILivePressurePadDataListener
    {
        #region Private fields

        private readonly MotionPlateVersion _liveMPSpecs;
        /// <summary>
        /// Guards the four view fields; because it is public, any outside code that locks it also
        /// holds off batch swaps and property reads.
        /// </summary>
        public readonly object SyncRoot = new object();

        private AngularMomentumView _angularMomentum;
        private CentreOfGravityView _centreOfGravity;
        private ChannelsView _channels;
        private SpinKickView _spinKick;
        private readonly ProgramSettings.Hardware.AnalysisSettings _settings;

        // We do not need a sync object for those instances, but we
        // do need to ensure an atomic read and write
        private IPressureSample _currentFrame;
        /// <summary>
        /// ForcePlateDataArrived reads these references without the lock, so a batch uses whichever
        /// stance and base stance were stored last.
        /// </summary>
        private IStanceInfo _currentStance;
        private IStanceInfo _currentBaseStance;

        #endregion

        /// <summary>
        /// Creates an instance of the LiveMotionPlateDataView class.
        /// </summary>
        /// <param name="settings">LiveMP settings for viewing</param>
        public LiveMotionPlateDataView(ProgramSettings.Hardware.AnalysisSettings settings)
        {
            // All four views start empty so the property getters have something to clone before
            // the first batch arrives.
            _settings = settings; 
            _channels = ChannelsView.CreateEmpty();
            _spinKick = SpinKickView.CreateEmpty();
            _centreOfGravity = CentreOfGravityView.CreateEmpty();
            _angularMomentum = AngularMomentumView.CreateEmpty();
            // The plate specifications are looked up once from the global hardware setting; later
            // changes to that setting do not reach this instance.
            _liveMPSpecs = MotionPlateSpecifications.GetFromVersionNumber(SettingsModel.Instance.Hardware.MotionPlateVersion);
        }

        #region Public properties

        /// <summary>
        /// The latest stance info analysis for this view
        /// </summary>
        public IStanceInfo CurrentStance
        {
            get
            {
                return _currentStance;
            }
        }

        /// <summary>
        /// The latest base stance info analysis for this view
        /// </summary>
        public IStanceInfo CurrentBaseStance
        {
            get
            {
                return _currentBaseStance;
            }
        }

        /// <summary>
        /// The latest frame received
        /// </summary>
        public IPressureSample CurrentFrame
        {
            get
            {
                return _currentFrame;
            }
        }

        /// <summary>
        /// Gets the raw channels.
        /// </summary>
        /// <value>The channels.</value>
        public ChannelsView Channels
        {
            get
            {
                lock (SyncRoot)
                {
                    // Cloning under the lock hands the caller its own copy, so a later batch swap
                    // does not change what the caller already holds.
                    return _channels.Clone();
                }
            }
            private set
            {
                lock (SyncRoot)
                    _channels = value;
            }
        }

        public SpinKickView SpinKick
        {
            get
            {
                lock (SyncRoot)
                {
                    return _spinKick.Clone();
                }
            }
            private set
            {
                lock (SyncRoot)
                    _spinKick = value;
            }
        }

        public CentreOfGravityView CentreOfGravity
        {
            get
            {
                lock (SyncRoot)
                {
                    return _centreOfGravity.Clone();
                }
            }
            private set
            {
                lock (SyncRoot)
                    _centreOfGravity = value;
            }
        }

        public AngularMomentumView AngularMomentum
        {
            get
            {
                lock (SyncRoot)
                {
                    return _angularMomentum.Clone();
                }
            }
            private set
            {
                lock (SyncRoot)
                    _angularMomentum = value;
            }
        }


        #endregion
        #region ILiveForcePlateDataListener Members

        public void ForcePlateDataArrived(IForcePlateData data, bool isLeftHanded)
        {
            // The four views are computed before the lock is taken, so readers wait only for the
            // reference swap and the event, not for the computation.
            ChannelsView channels = ChannelsView.Create(data);
            CentreOfGravityView cog = CentreOfGravityView.CreateFromMotionPlateData(_settings, _liveMPSpecs, data, _currentBaseStance, 
                                        new[] { _currentStance }, isLeftHanded);
            // isLeftHanded is passed as the isLinks argument, which flips the horizontal force
            // signs inside Create.
            AngularMomentumView angularmomt = AngularMomentumView.Create(_liveMPSpecs, data, isLeftHanded);
            SpinKickView spinkick = SpinKickView.Create(_liveMPSpecs, data, null, isLeftHanded);

            lock (SyncRoot)
            {
                _channels = channels;
                _spinKick = spinkick;
                _centreOfGravity = cog;
                _angularMomentum = angularmomt;

                // Handlers run while SyncRoot is held. A handler reading the properties on the
                // same thread re-enters the lock, but readers on other threads wait until every
                // handler returns.
                if (DataUpdated != null)
                    DataUpdated(this);
            }
        }

        #endregion

        #region IDispose Members

        /// <summary>
        /// After Dispose the view fields are null, so the cloning getters cannot be used until
        /// Clear puts empty views back.
        /// </summary>
        public void Dispose()
        {
            _angularMomentum = null;
            _centreOfGravity = null;
            _channels = null;
            _spinKick = null;
        }

        #endregion

        #region Public events
        public event Action<LiveMotionPlateDataView> DataUpdated;

        #endregion

        #region Public methods
        /// <summary>
        /// Resets only the four views; the stored frame and stances stay, and DataUpdated is not
        /// raised.
        /// </summary>
        public void Clear()
        {
            lock (SyncRoot)
            {
                _angularMomentum = AngularMomentumView.CreateEmpty();
                _centreOfGravity = CentreOfGravityView.CreateEmpty();
                _channels = ChannelsView.CreateEmpty();
                _spinKick = SpinKickView.CreateEmpty();
            }
        }
        #endregion

        /// <summary>
        /// Keeps just the newest frame; the handedness flag is not used here.
        /// </summary>
        public void OnPressureDataFrameReceived(IPressureSample frame, bool currentStudentIsLinks)
        {
            _currentFrame = frame;
        }

        public void OnStanceSampleReceived(IStanceInfo stance, bool isLeftHanded)
        {
            _currentStance = stance;
        }

        public void OnBaseStanceChanged(IStanceInfo baseStance, bool isLeftHanded)
        {
            _currentBaseStance = baseStance;
        }
    }
}

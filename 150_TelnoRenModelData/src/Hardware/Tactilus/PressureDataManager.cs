/*
 * Takes raw pressure-pad samples as an IPressurePadListener, mirrors them for Links students,
 * filters them, and stores both raw and processed samples in the hardware data model. Each
 * processed sample is published, turned into a stance, and that stance is held back unless a foot
 * moved or enough time passed. The filter is fixed at construction from the motion plate version
 * in the settings. Bind is called once with a model, and its DeviceTypeChanged event moves the
 * listener and state handler to each new device. A Started event clears the stored samples.
 */
using System;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Collect.PressurePad;
using TelnoRen.Common.Units;
using TelnoRen.Logic.StanceCalculations;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Model.State;
using TelnoRen.Services.Logging;
using TelnoRen.Collect.HardwareVersions;

namespace TelnoRen.Model.Data.Hardware.Tactilus
{
    public class PressureDataManager : IPressurePadListener
    {
        [Obsolete]
        public event PressurePadStateHandler DeviceStateChanged;

        public event Action<IPressureSample> PressureDataReceived;
        public event StanceHandler StanceReady;

        private IPressurePadDevice _pressurePadDevice;
        private readonly HardwareDataModel _hwModel;
        private IPressurePadModel _deviceModel;
        private readonly PressureDataProcessor _processor;

        /// <summary>
        /// An invalid stance replaces a valid one only when its sample is more than 500 ms newer.
        /// </summary>
        private readonly TimeSpan _stanceHistoryTimeout = TimeSpan.FromMilliseconds(500);

        public PressureDataManager(HardwareDataModel hwModel)
        {
            _hwModel = hwModel;
            CurrentStance = null;
            int mpVersion = SettingsModel.Instance.Hardware.MotionPlateVersion;
            MotionPlateVersion mpSpec = MotionPlateSpecifications.GetFromVersionNumber(mpVersion);
            PressurePadSettings pressurePadSettings = SettingsModel.Instance.Hardware.PressurePad;
            int filterType;
            double[] filterParams;
            // The filter type always comes from the motion plate defaults; custom settings replace
            // only the parameters, which are read for that same type.
            mpSpec.PressurePad.GetDefaultFilterSettings(out filterType, out filterParams);
            var filterEnum = (PressureDataFilterType)filterType;
            if (pressurePadSettings.UseCustomFilterSettings)
            {
                filterParams = pressurePadSettings.GetCustomFilterSettings(filterEnum);
            }
            // The processor also gets the plate's cell spacing along with the chosen filter.
            _processor = new PressureDataProcessor(filterEnum, filterParams, mpSpec.PressurePad.CellSpacing);

        }

        private double[] GetCustomFilterParams(PressureDataFilterType filterType, double[] filterParams)
        {
            PressurePadSettings pressurePadSettings = SettingsModel.Instance.Hardware.PressurePad;

            return filterParams;
        }

        /// <summary>
        /// Gets current stance or tracks a stance if IPressurePad available
        /// </summary>
        public IStanceInfo CurrentStance { get; private set; }

        /// <summary>
        /// Binds the model to an object, which sets up all listeners that control the data.
        /// </summary>
        public void Bind(IPressurePadModel deviceModel)
        {
            // A second Bind call throws once a model is already set.
            if (_deviceModel != null)
                throw new NotImplementedException("Can't change model binding, it should only be set once.");

            _deviceModel = deviceModel;

            if (_deviceModel != null)
                _deviceModel.DeviceTypeChanged += (sender) => BindDevice(sender.Device);

            BindDevice(deviceModel.Device);
        }

        private void BindDevice(IPressurePadDevice device)
        {
            // The previous device loses both the output listener and the state handler before the
            // new device gets them, so samples from two devices are never mixed.
            if (_pressurePadDevice != null)
            {
                _pressurePadDevice.RemoveOutputListener(this);
                //listeners
                _pressurePadDevice.StateChanged -= Device_OnStateChanged;
            }

            _pressurePadDevice = device;
            if (_pressurePadDevice != null)
            {
                _pressurePadDevice.AddOutputListener(this);
                _pressurePadDevice.StateChanged += Device_OnStateChanged;
            }
        }

        private void Device_OnStateChanged(PressurePadEvents tEvent)
        {
            var handlers = DeviceStateChanged;
            if (handlers != null)
                handlers(tEvent);

            // Clearing both stores on Started means each recording begins with no samples left
            // over from the one before.
            if (tEvent == PressurePadEvents.Started)
            {
                _hwModel.Data.PressurePad.Clear();
                _hwModel.Data.PressurePadProcessed.Clear();
            }
        }

        public void DataReady(IPressureSample rawData)
        {
            if (rawData == null)
                throw new ArgumentNullException("rawData");

            // The mirroring runs before processing and storage, so the raw store, the processor
            // and the stance all see the same orientation.
            RotateIfLinks(rawData);
            IPressureSample processedData = _processor.Process(rawData);

            _hwModel.Data.PressurePad.AddData(rawData);
            _hwModel.Data.PressurePadProcessed.AddData(processedData);

            var handlers = PressureDataReceived;
            if (handlers != null)
                handlers(processedData);

            // The stance is built from the filtered sample using the plate specification read from
            // the current settings.
            IStanceInfo newStance = FootPrintMaker.Create(processedData,
                                                         MotionPlateSpecifications.GetFromVersionNumber(
                                                             SettingsModel.Instance.Hardware.MotionPlateVersion));

            // With a valid current stance, a valid new one wins only if a foot center moved at
            // least 1.5 cm. For example, 1.0 cm left and 0.4 cm right keeps the old stance, while
            // 1.5 cm replaces it.
            bool wasStance = CurrentStance != null && CurrentStance.IsValid;
            if (newStance != null && newStance.IsValid)
            {
                if (!wasStance)
                    CurrentStance = newStance;
                else
                {
                    SIDistance2D leftMoved = newStance.LeftFoot.Center - CurrentStance.LeftFoot.Center;
                    SIDistance2D rightMoved = newStance.RightFoot.Center - CurrentStance.RightFoot.Center;
                    SIDistance MINDIST = SIDistance.FromCentimeters(1.5);
                    bool foundAlready = leftMoved.Distance >= MINDIST ||
                                        rightMoved.Distance >= MINDIST;
                    if (foundAlready)
                        CurrentStance = newStance;
                }
            }
            else
            {
                // With a valid current stance, a null result clears it. An invalid one replaces it
                // only after the timeout: a gap of 300 ms keeps the old stance, and 600 ms
                // replaces it.
                if (!wasStance)
                    CurrentStance = newStance;
                else if (newStance == null)
                    CurrentStance = null;
                else
                {
                    TimeSpan elapsed = newStance.RawData.TimeStamp - CurrentStance.RawData.TimeStamp;
                    if (elapsed > _stanceHistoryTimeout)
                        CurrentStance = newStance;
                }
            }

            // StanceReady fires for every sample, even when the stance is unchanged or null.
            if (StanceReady != null)
                StanceReady(CurrentStance);
        }

        /// <summary>
        /// For a Links student the grid is turned 180 degrees in place. A copy is taken first so
        /// that no cell is read after it has been overwritten. In a 2x3 grid, cell [0,0] moves to
        /// [1,2] and [1,2] moves to [0,0].
        /// </summary>
        private static void RotateIfLinks(IPressureSample sample)
        {
            IStudent student = StateModel.Instance.Workspace.ActiveStudent;
            bool isLinks = student != null && student.IsLinks;
            if (!isLinks)
                return;
            var data = (int[,])sample.Data.Clone();
            int rows = sample.Rows;
            int cols = sample.Columns;
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    int rowSrc = rows - 1 - i;
                    int colSrc = cols - 1 - j;
                    sample.Data[rowSrc, colSrc] = data[i, j];
                }
            }
        }
    }
}

using System;
using System.Drawing;

namespace ZalreTro {
    /// <summary>
    /// Implement IBrisaVoCalibration in a class that applies a calibration or rezero operation to a
    /// frame.  Note that while the methods do not have to be non-blocking, they should be.
    /// </summary>
    [SerializationVersion(1)]
    [ClassId("937926C7-D14E-44f6-8935-35FE4B684AF5")]
    public interface IBrisaVoCalibration {
        /// <summary>
        /// If report method is called, remove all prior frames used for calibration.
        /// </summary>
        void clearHistory();
        /// <summary>
        /// Add a recent frame to calibrate against.
        /// </summary>
        /// <param name="frm">Frame to use for calibration.</param>
        void addHistoricFrame(IDataFrame frm);
        /// <summary>
        /// Perform the frame calibration.
        /// </summary>
        /// <param name="frm">Frame to calibrate.</param>
        void calibrate(IDataFrame frm);
        /// <summary>
        /// Calibrate and set sensel (x,y) to 0. This is regardless of
        /// calibration engine. The expectation is that the sensel will
        /// have already been analyzed for lift and thus should become
        /// it the object responsible for calibration to exclude it
        /// from its calculations and return a zero value.
        /// </summary>
        void calibrate(IDataFrame frm, Point loc);

        /// <summary>
        /// Perform calibration.
        /// </summary>
        /// <returns>Code from CalibrationError.</returns>
        int initialize();

        /// <summary>
        /// Based upon calibration, gain used during acquisition.
        /// </summary>
        int CalibratedGain { get; }

        /// <summary>
        /// Based upon calibration, bytes/sensel used during acquisition.
        /// </summary>
        int CalibratedBytesPerSensel { get; }

        /// <summary>
        /// Based upon calibration, delay used during acquisition.
        /// </summary>
        int CalibratedDelay { get; }
        
        /// <summary>
        /// Based upon calibration, device size in sensels.
        /// </summary>
        Size Size { get; }

        /// <summary>
        /// Based upon calibration, units.
        /// </summary>
        BrisaVoPressureUnits CalibratedUnits { get; }
        
        /// <summary>
        /// Max pressure per calibration (e.g. if frame values are 16383,
        /// this is what that translates to).
        /// </summary>
        double CalibratedMaxPressure { get; }

        /// <summary>
        /// Based upon calibraion, min pressure to expect (e.g. if
        /// frame values are 0, this is the equivalent).
        /// </summary>
        double CalibratedMinPressure { get; }

        /// <summary>
        /// Date calibration was performed.
        /// </summary>
        System.DateTime CalibrationDate { get; }

        /// <summary>
        /// Any textual description by calibrator.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Type (e.g. Rezero).
        /// </summary>
        string CalibrationType{ get; }

        /// <summary>
        /// Version string.
        /// </summary>
        string CalibrationVersion{ get; }

        /// <summary>
        /// Name of device for which calibration is performed.
        /// </summary>
        string Name { get; }

       

        /// <summary>
        /// Create a copy that can be used independently, typically with its
        /// own history.
        /// </summary>
        /// <returns>Copy of calibration.</returns>
        IBrisaVoCalibration CloneCalibration();
    }
}

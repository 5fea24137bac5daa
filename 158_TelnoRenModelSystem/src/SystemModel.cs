namespace TelnoRen.Model.System
{
    using global::System;
    using global::System.ComponentModel;
    using global::System.Windows;
    using TelnoRen.Model.Analysis;
    using TelnoRen.Model.Data;
    using TelnoRen.Model.Data.Hardware;
    using TelnoRen.Model.Dialogs;
    using TelnoRen.Model.ProgramSettings;
    using TelnoRen.Model.State;
    using TelnoRen.Logic.TakeProcessors;
    using TelnoRen.Common;
    using TelnoRen.Services.Logging;

    /// <core summary="The System Model represents a System configuration for the program (allows multiuse)" />
    public class SystemModel: IDisposable
    {
        /// <summary>
        /// Represents the shared system model instance.
        /// </summary>
        private static SystemModel _instance;

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static SystemModel Instance
        {
            get
            {
                // The lazy check has no lock; two threads reaching it together could each build
                // and initialise a model.
                if (_instance == null)
                {
                    // In design mode the instance takes the shared model instances directly and
                    // Init is skipped, so no pre-processors are registered and no logging runs
                    // inside the designer.
                    _instance = InDesignMode ? new SystemModel(true) : new SystemModel(false);

                    if (!InDesignMode)
                    {
                        _instance.Init();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemModel" /> class.
        /// </summary>
        public SystemModel()
            : this(true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemModel"/> class.
        /// </summary>
        /// <param name="dummy">The dummy.</param>
        private SystemModel(bool dummy)
        {
            // When dummy is false every model stays null until Init assigns them.
            if (dummy)
            {
                Data = DataModel.Instance;
                Analysis = AnalysisModel.Instance;
                Dialogs = DialogModel.Instance;
                Settings = SettingsModel.Instance;
                State = StateModel.Instance;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [in design mode].
        /// </summary>
        /// <value>
        ///     <c>true</c> if [in design mode]; otherwise, <c>false</c>.
        /// </value>
        private static bool InDesignMode
        {
            get
            {
                var prop = DesignerProperties.IsInDesignModeProperty;
                // The default value of IsInDesignMode on DependencyObject reads true under a XAML
                // designer and false at run time, so no control instance is needed to test it.
                bool isInDesignMode = (bool)DependencyPropertyDescriptor
                                                .FromProperty(prop, typeof(DependencyObject))
                                                .Metadata.DefaultValue;
                return isInDesignMode;
            }
        }

        /// <summary>
        /// Gets or sets the analysis model.
        /// </summary>
        /// <value>
        /// The analysis model.
        /// </value>
        public AnalysisModel Analysis { get; private set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public DataModel Data { get; private set; }

        /// <summary>
        /// Gets or sets the dialogs.
        /// </summary>
        /// <value>
        /// The dialogs.
        /// </value>
        public DialogModel Dialogs { get; private set; }

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        public SettingsModel Settings { get; private set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public StateModel State { get; private set; }

        /// <summary>
        /// Releases the analysis, data and state models.
        /// </summary>
        /// <core summary="Release the model's current state" />
        public void Dispose()
        { 
            // Dialogs and Settings are left assigned here; only Analysis, Data and State are
            // released and cleared.
            if (Analysis != null)
            {
                DisposeUtils.Dispose(Analysis);
                // Clearing each reference after release lets a repeated Dispose pass over it
                // without releasing it twice.
                Analysis = null;
            }

            if (Data != null)
            {
                DisposeUtils.Dispose(Data);
                Data = null;
            }

            if (State != null)
            {
                DisposeUtils.Dispose(State);
                State = null;
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <core summary="Initializes the configurations in order of dependency" />
        private void Init()
        {
            Log.Debug("SystemModel.Init() => Data model");
            Data = DataModel.Instance;

            Log.Debug("SystemModel.Init() => Settings model");
            Settings = SettingsModel.Instance;

            Log.Debug("SystemModel.Init() => Dialogs model");
            Dialogs = DialogModel.Instance;

            Log.Debug("SystemModel.Init() => Analysis model");
            // Analysis is built from Data.HardwareData, so Data must be assigned first; moving
            // this above line 166 would dereference a null Data.
            Analysis = AnalysisModel.CreateInstance(Data.HardwareData);

            Log.Debug("SystemModel.Init() => State model");
            State = StateModel.Instance;

            // Pre-processors are added in this order, so force-plate synchronisation is registered
            // ahead of calibration for recorded takes.
            State.Workspace.AddTakePreProcessor(new ForcePlateSync());
            State.Workspace.AddTakePreProcessor(new ForcePlateCalibration());
        }
    }
}

/*
 * Drives a four-step report wizard whose current position is held in _viewDescription. The
 * constructor builds the step view models, registers each in the Step dictionary under its
 * ViewDescription and subscribes to the first three steps' change events, which pass the report
 * type, content and path on to the summary step. Next and Back clear the current step's Included
 * and enabled flags, pick the new position and set both flags on it. Next skips Save location
 * unless the report type is disk/USB or PDF, and Back takes the same shortcut in reverse. The
 * commands are created on first read and decide whether they can run from the current position.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.State;
using TelnoRen.Common.Commands;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Wizards.Report
{
    public class ReportVM : ViewModelBase
    {
        #region fields
        #region buttons and Step header members
        private string _backButtonContent;
        private DelegateCommand _backCommand;
        private string _cancelButtonContent;
        private DelegateCommand _cancelCommand;
        private string _finishButtonContent;
        private DelegateCommand _finishCommand;
        private bool _finished;
        private bool _includeComments;
        private string _nextButtonContent;
        private DelegateCommand _nextCommand;
        private ReportContent _reportContent;
        private string _reportHeader;
        private string _reportPath;
        private ReportType _reportType;
        private StateModel _stateModel;
        #endregion
        private readonly AnalysisModel _analysisModel;
        /// <summary>
        /// Maps each wizard position to its step view model; Next and Back index it with
        /// _viewDescription, so every position they can reach needs an entry here.
        /// </summary>
        private readonly Dictionary<ViewDescription, IWizardStep> Step = new Dictionary<ViewDescription, IWizardStep>();
        private ReportWizardStep1VM _step1;
        private bool _step1Enabled;
        private ReportWizardStep2VM _step2;
        private bool _step2Enabled;
        private ReportWizardStep3VM _step3;
        private bool _step3Enabled;
        private ReportWizardStep4VM _step4;
        private bool _step4Enabled;
        private string _stepFourDescription;
        private string _stepOneDescription;
        private string _stepThreeDescription;
        private string _stepTwoDescription;
        /// <summary>
        /// Current wizard position; it starts at MediaType and is what CanGoNext, CanGoBack and
        /// CanFinish read to enable their commands.
        /// </summary>
        private ViewDescription _viewDescription;
        #endregion
        #region constructor
        public ReportVM(StateModel stateModel, AnalysisModel analysisModel)
        {
            if (stateModel == null)
                throw new ArgumentNullException("stateModel");
            if (analysisModel == null)
                throw new ArgumentNullException("analysisModel");

            _stateModel = stateModel;
            _analysisModel = analysisModel;

            _step1 = new ReportWizardStep1VM();
            _step2 = new ReportWizardStep2VM();
            _step3 = new ReportWizardStep3VM();
            // Only the summary step receives the state and analysis models; the first three steps
            // are built without arguments.
            _step4 = new ReportWizardStep4VM(stateModel, analysisModel);

            // Handlers are attached before the Init calls so that any change event raised during
            // Init is already forwarded to the summary step.
            _step1.ReportTypeChanged += Step1ReportTypeChanged;
            _step2.ReportContentChanged += Step2ReportContentChanged;
            _step2.IncludeCommentsChanged += Step2IncludeCommentsChanged;
            _step3.SelectedPathChanged += Step3SelectedPathChanged;

            _step1.Init();
            _step2.Init();
            _step3.Init();
            _viewDescription = ViewDescription.MediaType;
            Step.Add(ViewDescription.MediaType, _step1);
            Step.Add(ViewDescription.MediaContent, _step2);
            Step.Add(ViewDescription.SaveLocation, _step3);
            Step.Add(ViewDescription.Summary, _step4);
            // Only the first step starts as Included and enabled; the other three stay off until
            // Next reaches them.
            Step[_viewDescription].Included = true;
            Step1Enabled = true;
            ReportHeader = "Report and Media Wizard";
            BackButtonContent = "Back";
            CancelButtonContent = "Cancel";
            NextButtonContent = "Next";
            FinishButtonContent = "Finish";

            StepOneDescription = "Media type";
            StepTwoDescription = "Media content";
            StepThreeDescription = "Save location";
            StepFourDescription = "Summary";
        }
        #endregion
        #region properties

        /// <summary>
        /// Written by CanFinish rather than by FinishReport, so it follows the current position,
        /// not whether Finish has actually run.
        /// </summary>
        public bool Finished
        {
            get { return _finished; }
            set
            {
                SetValue(ref _finished, value);
            }
        }

        public bool Step1Enabled
        {
            get { return _step1Enabled; }
            set
            {
                SetValue(ref _step1Enabled, value);
            }
        }

        public bool Step2Enabled
        {
            get { return _step2Enabled; }
            set
            {
                SetValue(ref _step2Enabled, value);
            }
        }

        public bool Step3Enabled
        {
            get { return _step3Enabled; }
            set
            {
                SetValue(ref _step3Enabled, value);
            }
        }

        public bool Step4Enabled
        {
            get { return _step4Enabled; }
            set
            {
                SetValue(ref _step4Enabled, value);
            }
        }

        public ReportWizardStep1VM Step1
        {
            get { return _step1; }
            // Replacing a step through one of these setters does not update the Step dictionary or
            // move the event subscriptions, which stay on the instance built in the constructor.
            set { _step1 = value; }
        }

        public ReportWizardStep2VM Step2
        {
            get { return _step2; }
            set { _step2 = value; }
        }

        public ReportWizardStep3VM Step3
        {
            get { return _step3; }
            set { _step3 = value; }
        }

        public ReportWizardStep4VM Step4
        {
            get { return _step4; }
            set { _step4 = value; }
        }

        #region buttons and Step labels
        public string BackButtonContent
        {
            get { return _backButtonContent; }
            set
            {
                SetValue(ref _backButtonContent, value);
            }
        }

        public string NextButtonContent
        {
            get { return _nextButtonContent; }
            set
            {
                SetValue(ref _nextButtonContent, value);
            }
        }

        public string CancelButtonContent
        {
            get { return _cancelButtonContent; }
            set
            {
                SetValue(ref _cancelButtonContent, value);
            }
        }

        public string FinishButtonContent
        {
            get { return _finishButtonContent; }
            set
            {
                SetValue(ref _finishButtonContent, value);
            }
        }

        public string ReportHeader
        {
            get { return _reportHeader; }
            set
            {
                SetValue(ref _reportHeader, value);
            }
        }

        public string StepOneDescription
        {
            get { return _stepOneDescription; }
            set
            {
                SetValue(ref _stepOneDescription, value);
            }
        }

        public string StepTwoDescription
        {
            get { return _stepTwoDescription; }
            set
            {
                SetValue(ref _stepTwoDescription, value);
            }
        }

        public string StepThreeDescription
        {
            get { return _stepThreeDescription; }
            set
            {
                SetValue(ref _stepThreeDescription, value);
            }
        }

        public string StepFourDescription
        {
            get { return _stepFourDescription; }
            set
            {
                SetValue(ref _stepFourDescription, value);
            }
        }

        private void Step2IncludeCommentsChanged(bool value)
        {
            _includeComments = value;
            Console.WriteLine(@"Include comments: " + value);
        }
        #endregion
        #endregion
        #region command properties

        /// <summary>
        ///     A delegate command
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                // Built on first read and cached, so every later read returns the same command;
                // CanGoBack decides whether it can execute.
                return _backCommand ?? (_backCommand = new DelegateCommand(Back, CanGoBack));
            }
        }

        /// <summary>
        ///     A delegate command
        /// </summary>
        public ICommand NextCommand
        {
            get
            {
                return _nextCommand ?? (_nextCommand = new DelegateCommand(Next, CanGoNext));
            }
        }

        /// <summary>
        ///     A delegate command
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel, CanCancel));
            }
        }

        /// <summary>
        ///     A delegate command
        /// </summary>
        public ICommand FinishCommand
        {
            get
            {
                return _finishCommand ?? (_finishCommand = new DelegateCommand(FinishReport, CanFinish));
            }
        }

        private void Step3SelectedPathChanged(string path)
        {
            _reportPath = path;
            // Keeps the chosen path and shows it on the summary step's label.
            _step4.ReportPathLabelContent = _reportPath;
        }
        private void Step2ReportContentChanged(ReportContent content)
        {
            // The content is passed straight to the summary step and not kept in this class.
            _step4.ReportContent = content;
        }

        private void Step1ReportTypeChanged(ReportType reportType)
        {
            _step4.ReportType = reportType;
            // The type is also stored here because Next and Back branch on it to decide whether
            // Save location is part of the route.
            _reportType = reportType;
        }

        #endregion
        #region command methods

        private void FinishReport()
        {
            // Finishing is handed to the summary step, which has already received the type,
            // content and path through the change handlers above.
            _step4.Finish();
        }

        private bool CanFinish()
        {
            // Besides answering the command's query, this sets Finished each time it is asked, so
            // Finished is true exactly while the summary step is current.
            if (_viewDescription == ViewDescription.Summary)
            {
                Finished = true;
                return true;
            }
            Finished = false;
            return false;
        }

        private void Cancel()
        {
        }

        /// <summary>
        /// Cancel can run at any position in the wizard.
        /// </summary>
        private bool CanCancel()
        {
            return true;
        }

        private void Next()
        {
            // The step being left loses both its Included flag and its enabled flag before the
            // next position is chosen.
            Step[_viewDescription].Included = false;
            SwitchVisibilityState(_viewDescription, false);

            if (_viewDescription == ViewDescription.MediaContent)
            {
                // From Media content only disk/USB and PDF reports visit Save location; for
                // example a PDF report moves from 2 to 3, while any other type jumps from 2 to 4.
                if (_reportType == ReportType.DISKUSB || _reportType == ReportType.PDF)
                {
                    _viewDescription = ViewDescription.SaveLocation;
                }
                else
                {
                    // Save location's enabled flag is cleared so that it stays hidden when it is
                    // skipped.
                    SwitchVisibilityState(ViewDescription.SaveLocation, false);
                    _viewDescription = ViewDescription.Summary;
                    SwitchVisibilityState(_viewDescription, true);
                }
            }
            else
            {
                // Relies on consecutive enum values: MediaType 1 becomes MediaContent 2, and
                // SaveLocation 3 becomes Summary 4.
                ++_viewDescription;
            }
            Step[_viewDescription].Included = true;
            SwitchVisibilityState(_viewDescription, true);
        }
        private bool CanGoNext()
        {
            // Next is enabled for positions 1 to 3 only, so the increment never goes past Summary
            // 4.
            if (_viewDescription <= ViewDescription.SaveLocation && _viewDescription >= ViewDescription.MediaType)
                return true;

            return false;
        }

        /// <summary>
        /// Maps a wizard position to its StepNEnabled flag; CDBurning and any other value change
        /// nothing.
        /// </summary>
        private void SwitchVisibilityState(ViewDescription content, bool visible)
        {
            switch (content)
            {
                case ViewDescription.MediaType:
                    Step1Enabled = visible;
                    break;
                case ViewDescription.MediaContent:
                    Step2Enabled = visible;
                    break;
                case ViewDescription.SaveLocation:
                    Step3Enabled = visible;
                    break;
                case ViewDescription.Summary:
                    Step4Enabled = visible;
                    break;
            }
        }

        private void Back()
        {
            // Clears the current step's flags first, then moves and sets them on the target; for
            // example from Summary a disk/USB or PDF report steps back from 4 to 3.
            Step[_viewDescription].Included = false;
            SwitchVisibilityState(_viewDescription, false);

            // For types other than disk/USB and PDF, Save location was skipped on the way forward,
            // so Back returns straight to Media content.
            if (_viewDescription == ViewDescription.Summary && _reportType != ReportType.DISKUSB && _reportType != ReportType.PDF)
                _viewDescription = ViewDescription.MediaContent;
            else
                --_viewDescription;

            Step[_viewDescription].Included = true;
            SwitchVisibilityState(_viewDescription, true);
        }

        private bool CanGoBack()
        {
            // Back is enabled from MediaContent 2 onward, so the decrement never goes below
            // MediaType 1.
            if (_viewDescription > ViewDescription.MediaType)
                return true;

            return false;
        }
        #endregion
        #region enums
        /// <summary>
        /// Values start at 1, so the default 0 has no step; CDBurning has no entry in Step and no
        /// enabled flag, and the Next range keeps the wizard from reaching it.
        /// </summary>
        private enum ViewDescription
        {
            MediaType = 1,
            MediaContent = 2,
            SaveLocation = 3,
            Summary = 4,
            CDBurning = 5
        } ;
        #endregion
    }
}

/*
 * Adds live-mode handling on top of the playback pane base. The state handler and Refresh first
 * run the base logic. While in Live state they then attach live force-plate and pressure-pad
 * updates, or call PrepareLive. Live data is handed to the subclass through the control's
 * Dispatcher, and only for viewport A.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using TelnoRen.Common;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.State;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes {
    /// <summary>
    ///   For panes that support a live mode.
    /// </summary>
    public partial class BaseLiveDataBox : BaseDataBox, ILiveDataBox {
        #region Private Data
            private bool _boundToLive;
        #endregion
        #region Base Methods
            protected override void BaseSystemStateChanged(SystemStateEnum currentState, SystemStateEnum previousState) {
                base.BaseSystemStateChanged(currentState, previousState);

                // The base class has already rebound or unbound playback; here the live
                // subscriptions follow the Live state in the same way.
                if (WorkState != null) {
                    if (WorkState.SystemState == SystemStateEnum.Live) {
                        BindToLive();
                    } else {
                        UnbindToLive();
                    }
                }
            }

            protected override void Refresh() {
                base.Refresh();
                if (WorkState != null && WorkState.SystemState == SystemStateEnum.Live) {
                    PrepareLive();
                }
            }
        #endregion
        #region Base Events
            private void BaseLiveTactilusDataUpdated(IStanceInfo stanceInfo) {
                // Panes on viewport B never receive live data. BeginInvoke queues the handler on
                // the control's dispatcher without waiting for it.
                if (ViewPort == ViewPort.A) Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Action)(() => LiveTactilusDataUpdated(stanceInfo)));
            }

            private void BaseLiveForcePlateDataUpdated(object sender, EventArgs e) {
                if (ViewPort == ViewPort.A) Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Action)(LiveForcePlateDataUpdated));
            }
        #endregion
        #region Constructor
            public BaseLiveDataBox() {
            }
        #endregion
        #region Extra Methods
            private void BindToLive() {
                if (!_boundToLive) {
                    if (AnalysisModel != null) {
                        // Both views must exist before either is subscribed, which keeps the pair
                        // matched for UnbindToLive.
                        if (AnalysisModel.LiveForcePlateDataView != null && AnalysisModel.LivePressurePadView != null) {
                            AnalysisModel.LiveForcePlateDataView.DataUpdated += BaseLiveForcePlateDataUpdated;
                            AnalysisModel.LivePressurePadView.DataUpdated += BaseLiveTactilusDataUpdated;
                        }
                    }
                    // Set even when nothing was subscribed, so later Live transitions do not retry
                    // until UnbindToLive clears the flag.
                    _boundToLive = true;
                }
            }

            private void UnbindToLive() {
                if (_boundToLive) {
                    if (AnalysisModel != null) {
                        if (AnalysisModel.LiveForcePlateDataView != null && AnalysisModel.LivePressurePadView != null) {
                            AnalysisModel.LiveForcePlateDataView.DataUpdated -= BaseLiveForcePlateDataUpdated;
                            AnalysisModel.LivePressurePadView.DataUpdated -= BaseLiveTactilusDataUpdated;
                        }
                    }
                    _boundToLive = false;
                }
            }
        #endregion
    }
}

/*
 * Consent dialog that closes itself as soon as the bound view model raises OnConsent or OnDecline.
 * Both events share one handler, so the dialog itself does not tell the two answers apart.
 */
using System;
using System.Runtime.CompilerServices;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.Licensing;
using TelnoRen.ViewModel.Interfaces.DataSharing;

namespace MotionCatalyst.Present.Dialogs 
{ 
    /// <summary>
    /// A dialog asking for consent to share data.
    /// </summary>
    public sealed partial class DataSharingConsentDialog : IBindWindow<IDataSharingConsentVM>
    {
        public DataSharingConsentDialog()
        {
            InitializeComponent();
        }

        public void Bind(IDataSharingConsentVM viewModel)
        {
            viewModel.OnConsent += OnAfterResponse;
            viewModel.OnDecline += OnAfterResponse;
        }

        /// <summary>
        /// Removes both subscriptions so that a view model which outlives the dialog no longer
        /// holds its Close handler.
        /// </summary>
        public void Unbind(IDataSharingConsentVM viewModel)
        {
            viewModel.OnConsent -= OnAfterResponse;
            viewModel.OnDecline -= OnAfterResponse;
        }
        private void OnAfterResponse(object sender, EventArgs e) => Close();
    }
} 

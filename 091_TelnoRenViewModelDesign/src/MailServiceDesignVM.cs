using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Content;
using JetBrains.Annotations;
using MotionCatalyst.Settings.Program;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// ViewModel for MailService.
    /// </summary>
    [UsedImplicitly]
    public class MailServiceDesignVM : IMailService
    {
        #region Constructors

        /// <summary>
        /// Constructs a new instance of the MailServiceDesignVM class.
        /// </summary>
        public MailServiceDesignVM()
        {
        }
        #endregion


    }
}

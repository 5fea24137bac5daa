/*
 * Design-time take tile. The constructor fills the text shown on a take with fixed values, today's
 * date and time, a thumbnail address picked at random and a random group flag, so repeated
 * designer loads can look different. The methods are empty and the commands are null.
 * Launch-monitor fields not set here stay null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class TakeDesignVM : ITakeVM, IDisposable
    {
        public TakeDesignVM()
        {
            var thumbnails = new List<string>
            { 
                @"http://www.customstrength.com/images/istock_golf_thumbnail.jpg",
                @"http://caseytrophycentre.com.au/images/GolfThumbnail.jpg",
                @"http://www.storefjell.no/desktopmodules/dnnarticle/ThumbnailImage.aspx?FileName=%2FPortals%2F1%2FBilder%2FSommerbilder%2FDSCN4042xx.jpg&width=600&q=h&portalid=1",
                @"http://www.totalposter.com/tp-images/products/large/108959390.jpg",
                @"http://cornellsun.com/files/images/Pg-22-golf---JSample.thumbnail.jpg",
                @"http://www.abruzzotravelling.com/www/public/travelling/imgdb/Abruzzi-s-Golf-XM6Y3RXOUTPI_41_thumbnail.jpg"
            };

            // The index comes from the shared Rnd, so two tiles created one after another can show
            // different images.
            ThumbnailURI = thumbnails[Rnd.Next(thumbnails.Count - 1)];
            // Date and time use the current culture's short patterns, so how they look follows the
            // machine's regional settings.
            TakeDate = DateTime.Now.ToShortDateString();
            IsNew = true;
            TakeTime = DateTime.Now.ToShortTimeString();
            StudentName = "Design Take";
            ClubTitle = "Driver";
            ClubSpeed = "200 mph";
            TotalCarry = "200 yds";
            // Roughly half of the instances are shown as groups; see RandomBool.
            IsGroup = RandomBool();
        }

        #region Private

        /// <summary>
        /// One Random is shared by all instances, so every tile draws from a single sequence
        /// instead of seeding its own generator.
        /// </summary>
        private static readonly Random Rnd = new Random();
        #endregion

        #region Methods

        /// <summary>
        /// Empty, so commenting state changes have no effect at design time.
        /// </summary>
        public void SetCommentingState(bool b)
        {
        }

        #endregion

        #region Properties

        public string ThumbnailURI { get; set; }

        public string Comment { get; set; }

        public ITake Take { get; set; }

        public bool IsNew { get; private set; }

        public bool HasNoThumbnail { get; set; }

        public bool HasComments { get; private set; }

        public bool PopupVisible { get; set; }

        public bool IsOpen { get; set; }

        public string CurrentViewport { get; set; }

        public List<DelegatedMenuItem> MenuItems { get; set; }

        public ICommand OpenLeftCommand { get; private set; }

        public ICommand OpenRightCommand { get; private set; }

        public string TakeDate { get; private set; }

        public string TakeTime { get; private set; }

        public string StudentName { get; private set; }

        public bool HasLaunchMonitorData { get; private set; }

        #endregion

        public double ForceFactor { get; set; }
        public int MaximumRotationalForce { get; set; }

        public bool HasForcePlateData { get; set; }

        /// <summary>
        /// NextDouble returns a value in [0, 1), so comparing it with 0.5 gives true about half the
        /// time.
        /// </summary>
        private static bool RandomBool()
        {
            return Rnd.NextDouble() > 0.5;
        }

        #region ITakeVM Members


        public ICommand DeleteTakeCommand { get; private set; }

        #endregion

        #region ITakeVM Members


        public ICommand RemoveTakeCommand { get; private set; }

        public string ClubSpeed { get; private set; }

        public string ClubTitle { get; set; }

        public string SpinRate { get; private set; }

        public string BallVerticalAngle { get; private set; }

        public string SmashFactor { get; private set; }

        public string TotalCarry { get; private set; }

        public string BallSpeed { get; private set; }

        public string MediaURI { get; set; }

        /// <summary>
        /// Empty, so comment text is not saved anywhere.
        /// </summary>
        public void SaveCommentsText()
        {
        }
        #endregion

        #region ITakeVM Members


        /// <summary>
        /// ExportFromStack is never raised in this class.
        /// </summary>
        public event Action ExportFromStack;

        #endregion

        public bool IsGroup { get; set; }

        #region ITakeVM Members


        /// <summary>
        /// The club is ignored, so ClubTitle stays "Driver".
        /// </summary>
        public void SetSelectedClub(IClub club)
        {

        }

        #endregion


        public void Dispose() { }
    }
}

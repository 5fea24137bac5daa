/*
 * Supplies fixed sample data for a take so views can render without real services. The constructor
 * does all the work: it picks a thumbnail, builds date and time strings from the current clock,
 * and assembles a launch-monitor and sensor-plate summary from UnitValueDesignVM values.
 * Everything else is plain storage, null commands or empty methods. The only link between members
 * is Activity, which drives the two activity descriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using UnitsNet;
using RatingEnum = MelraLin.DomainModel.Core.RatingEnum;

namespace TelnoRen.ViewModel.Design
{
    public class TakeDesignVM : ITakeVM
    {
        public TakeDesignVM()
        {
            var urls = new List<string>
            {
                @"http://www.customstrength.com/images/istock_golf_thumbnail.jpg",
                @"http://caseytrophycentre.com.au/images/GolfThumbnail.jpg",
                @"http://www.storefjell.no/desktopmodules/dnnarticle/ThumbnailImage.aspx?FileName=%2FPortals%2F1%2FBilder%2FSommerbilder%2FDSCN4042xx.jpg&width=600&q=h&portalid=1",
                @"http://www.totalposter.com/tp-images/products/large/108959390.jpg",
                @"http://images.example/files/images/Pg-22-golf.thumbnail.jpg",
                @"http://www.abruzzotravelling.com/www/public/travelling/imgdb/Abruzzi-s-Golf-XM6Y3RXOUTPI_41_thumbnail.jpg"
            };
            // Draws from the shared static Rnd, so instances created in quick succession take
            // successive values from one generator rather than each seeding its own.
            ThumbnailURI = urls[Rnd.Next(urls.Count - 1)];
            // Each of these strings comes from its own DateTime.Now read and is formatted once;
            // the get-only properties never refresh afterwards.
            DateString = Loc.Service.FormatDate(DateTime.Now);
            IsNew = true;
            TakeTime = Loc.Service.FormatTime(DateTime.Now, "T");
            TimeOfDayString = Loc.Service.FormatTime(DateTime.Now);
            StudentName = "Design Take";
            ClubTitle = "Driver";
            // Six launch-monitor figures plus one sensor-plate figure, each display string
            // matching its numeric value, e.g. "156" yds with 156. The unitless figures use the
            // double-typed UnitValueDesignVM.
            Summary = new TakeDataSummary(
                new TakeDataSummary.LaunchMonitorSummary(
                    new UnitValueDesignVM<Speed>("100", "mph", Speed.FromMilesPerHour(100), 100d),
                    new UnitValueDesignVM<RotationalSpeed>("5600", "RPM", RotationalSpeed.FromDegreesPerMinute(5600), 5600),
                    new UnitValueDesignVM("1.48", "", 1.48, 1.48),
                    new UnitValueDesignVM<Angle>("17", "°", Angle.FromDegrees(17), 17),
                    new UnitValueDesignVM<Length>("156", "yds", Length.FromYards(156), 156),
                    new UnitValueDesignVM<Speed>("148", "mph", Speed.FromMilesPerHour(148), 148), LaunchMonitorTypeEnum.Trackman),
                new TakeDataSummary.SensorPlateSummary(new UnitValueDesignVM("1.10", "", 1.1, 1.1)), false);
            // Wraps a new collection that nothing else references, so MenuItems stays empty for
            // the object's lifetime.
            MenuItems = new ReadOnlyObservableCollection<IDelegatedMenuItem>(new ObservableCollection<IDelegatedMenuItem>());
        }

        /// <summary>
        /// Never assigned, so it stays null, as does DeleteTakeCommand.
        /// </summary>
        public ICommand RemoveTakeCommand { get; private set; }
        /// <summary>
        /// Holds no resources; Dispose and the other void methods in this class do nothing.
        /// </summary>
        public void Dispose()
        {
        }

        private static readonly Random Rnd = new Random();
        public int TakeID { get; private set; }

        public RatingEnum Rating { get; set; }

        public int? StudentSessionId { get; private set; }

        public IVideoSource VideoSource { get; private set; }
        public int? GroupSessionId { get; private set; }
        public DateTime Date { get; private set; }
        public string ThumbnailURI { get; set; }
        public TakeDataSummary Summary { get; }
        public string Comment { get; set; }

        /// <summary>
        /// Get-only and set true in the constructor, so every design take shows as new.
        /// </summary>
        public bool IsNew { get; }

        public bool HasNoThumbnail { get; set; }

        public bool HasComments { get; private set; }

        public bool IsOpen { get; set; }
        public ReadOnlyObservableCollection<IDelegatedMenuItem> MenuItems { get; }
        public string ThumbnailOverlayText { get; set; }
        public string DateString { get; }
        public string TakeTime { get; }
        public string StudentName { get; set; }
        public string TimeOfDayString { get; }
        public int MaximumRotationalForce { get; set; }

        public ICommand DeleteTakeCommand { get; private set; }

        public void OnClubChanged(IGolfClubVM club)
        {

        }

        public SportEnum Sport { get; private set; }
        public ActivityEnum Activity { get; set; }

        /// <summary>
        /// Computed on each read from the current Activity, so setting Activity changes both
        /// descriptions; until it is set, the lookup uses the enum's default value.
        /// </summary>
        public string DescriptionOfActivity => ActivityDescription.Activities[Activity].Description;

        public string ShortDescriptionOfActivity => ActivityDescription.Activities[Activity].ShortDescription;

        public SessionModeEnum SessionMode { get; private set; }

        public int OnlineID { get; set; }

        public string SportName { get; set; }

        public bool ShowClub { get; set; }

        public LaunchMonitorTypeEnum LaunchMonitorType { get; set; }

        public PelviRaShaftEnum? PelviRaShaft { get; set; }

        public bool HasMotionCapture { get; set; }

        public Guid? StationId { get; private set; }

        public void ChangeClub(int id)
        {
        }

        public void SaveComment(string comment)
        {
        }

        public string ClubTitle { get; set; }

        /// <summary>
        /// Fixed at 1 whatever ChangeClub is given, since ChangeClub is empty.
        /// </summary>
        public int? SelectedClubID => 1;

        public void UpdateVideoSource()
        {
        }
    }
}

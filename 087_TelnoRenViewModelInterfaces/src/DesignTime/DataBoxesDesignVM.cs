/*
 * Supplies sample data for the data box panels in the analysis view. Group A offers five box types
 * and group B offers two. The constructor fills the visible slots from those lists by position,
 * switches on the enabled flags and sets the mode to Playback. UpdateDataBoxLayout does nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using TelnoRen.Model.Interfaces;
using TelnoRen.Services.Logging.Interfaces;
using TelnoRen.Utilities.Extensions;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class DataBoxesDesignVM : IDataBoxesVM
    {
        public DataBoxesDesignVM()
        {
            // A separate instance of each data box type is created for each group. Group A and
            // group B therefore never share an object, even for the same type.
            AvailableDataBoxesA = new ObservableCollection<IDataBoxVM>()
                                     {
                                         new DataBoxCOGDesignVM(), 
                                         new DataBoxSwingDynamicsDesignVM(),
                                         new DataBoxLaunchMonitorDesignVM(),
                                         new DataBoxForceplateRawdataDesignVM(),
                                         new DataBoxRotationalForceDesignVM()
                                     };
            AvailableDataBoxesB = new ObservableCollection<IDataBoxVM>()
                                     {
                                         new DataBoxCOGDesignVM(), 
                                         new DataBoxSwingDynamicsDesignVM()
                                     };

            // Each slot takes its element through SkipFirst with the given count followed by
            // FirstOrDefault. If the resulting sequence is empty, the slot gets null instead of an
            // exception.
            DataBoxA1 = AvailableDataBoxesA.SkipFirst(0).FirstOrDefault();
            DataBoxA2 = AvailableDataBoxesA.SkipFirst(1).FirstOrDefault();
            DataBoxA3 = AvailableDataBoxesA.SkipFirst(2).FirstOrDefault();
            DataBoxB1 = AvailableDataBoxesB.SkipFirst(0).FirstOrDefault();
            // DataBoxA4 is never assigned and stays null, which matches DataBoxA4Enabled being set
            // to false below.
            DataBoxB2 = AvailableDataBoxesB.SkipFirst(1).FirstOrDefault();

            DataBoxA1Enabled = true;
            DataBoxA2Enabled = true;
            DataBoxA3Enabled = true;
            DataBoxA4Enabled = false;
            DataBoxB1Enabled = true;
            DataBoxB2Enabled = true;
            Mode = AnalysisModeEnum.Playback;
            // Only group A is switched on. IsDataBoxesBEnabled keeps its default of false, even
            // though B1 and B2 are marked enabled.
            IsDataBoxesAEnabled = true;
        }

        public IDataBoxVM DataBoxA1 { get; set; }
        public IDataBoxVM DataBoxA2 { get; set; }
        public IDataBoxVM DataBoxA3 { get; set; }
        public IDataBoxVM DataBoxA4 { get; set; }
        public ObservableCollection<IDataBoxVM> AvailableDataBoxesA { get; private set; }
        public ObservableCollection<IDataBoxVM> AvailableDataBoxesB { get; private set; }
        public IDataBoxVM DataBoxB1 { get; set; }
        public IDataBoxVM DataBoxB2 { get; set; }
        public AnalysisModeEnum Mode { get; set; }
        public bool DataBoxA1Enabled { get; private set; }
        public bool DataBoxA2Enabled { get; private set; }
        public bool DataBoxA3Enabled { get; private set; }
        public bool DataBoxA4Enabled { get; private set; }
        public bool DataBoxB1Enabled { get; private set; }
        public bool DataBoxB2Enabled { get; private set; }
        public bool IsDataBoxesAEnabled { get; private set; }
        public bool IsDataBoxesBEnabled { get; private set; }
        public event Action Updated;

        /// <summary>
        /// This is an explicit interface implementation, so it can be reached only through an
        /// IDataBoxesVM reference, not through the class type.
        /// </summary>
        bool IDataBoxesVM.UseLargeDataBoxes { get; set; } 

        public void UpdateDataBoxLayout(ViewPort viewPort)
        {
        }
    }
}

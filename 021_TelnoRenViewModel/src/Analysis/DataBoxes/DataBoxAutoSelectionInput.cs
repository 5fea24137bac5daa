/*
 * Holds two lists as input for choosing which data boxes to show: the user's preferred layout
 * entries and the default box types. It stores the given references without checks or copies.
 */
namespace TelnoRen.ViewModel.Analysis.DataBoxes
{
    using System.Collections.Generic;
    using TelnoRen.Model.ProgramSettings.Gui;
    using TelnoRen.Model.ProgramSettings.Gui.GuiLayout;

    public class DataBoxAutoSelectionInput
    {
        #region Constructors and Destructors

        public DataBoxAutoSelectionInput(IReadOnlyList<DataBoxLayoutEntry> userPreferredDataBoxes, IReadOnlyList<DataBoxType> defaultDataBoxTypes)
        {
            this.UserPreferredDataBoxes = userPreferredDataBoxes;
            this.DefaultDataBoxTypes = defaultDataBoxTypes;
        }

        #endregion

        #region Public Properties

        public IReadOnlyList<DataBoxType> DefaultDataBoxTypes { get; }

        public IReadOnlyList<DataBoxLayoutEntry> UserPreferredDataBoxes { get; }

        #endregion
    }
}

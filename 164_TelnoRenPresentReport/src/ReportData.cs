using System;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Present.Report {
    /// <summary>
    /// Holds the set of box kinds a report can contain.
    /// </summary>
    public class ReportData {
        #region Enum
        /// <summary>
        /// All databoxes that can be chosen to generate a report.
        /// Values can be added or removed but you will have to update the ReportMaker to
        /// be able to parse the extra values.
        /// </summary>
        public enum DataBoxes {
            /// <summary>
            /// The generator currently builds forms only for Rhythm, Tempo, WeightShift, Notes,
            /// Header and Footer; the other values are ignored.
            /// </summary>
            Rhythm,
            Tempo,
            SpinKick,
            WeightShift,
            PictureBox,
            TrackMan,
            Notes,
            Header,
            Footer
        }
        #endregion
    }
}

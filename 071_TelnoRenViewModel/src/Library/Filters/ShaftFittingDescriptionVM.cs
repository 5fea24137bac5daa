/*
 * Wraps one PelviRaShaftDescription fixed at construction and passes its text and shaft type
 * through unchanged. Nothing here changes, so no notification is ever raised.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Library.Filters
{
    /// <summary>
    /// One shaft offered by the shaft fitting filter, over its fixed PelviRa description.
    /// </summary>
    public sealed class ShaftFittingDescriptionVM : ReactiveObject, IShaftFittingDescriptionVM
    {
        public ShaftFittingDescriptionVM(PelviRaShaftDescription pelviRaDescription)
        {
            PelviRaDescription = pelviRaDescription ?? throw new ArgumentNullException(nameof(pelviRaDescription));
        }

        public string Description => PelviRaDescription.Description;

        public PelviRaShaftEnum Shaft => PelviRaDescription.ShaftType;

        public PelviRaShaftDescription PelviRaDescription { get; }

        /// <summary>
        /// Lists and combo boxes that show items by ToString display the description text.
        /// </summary>
        public override string ToString() => Description;
    }
}

/*
 * Declares an option that nests further options; each child is itself an IDataBoxOptionVM, so
 * groups can contain groups.
 */
using System.Collections.Generic;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDataBoxOptionGroupVM : IDataBoxOptionVM
    {
        IEnumerable<IDataBoxOptionVM> Options { get; }
    }
}

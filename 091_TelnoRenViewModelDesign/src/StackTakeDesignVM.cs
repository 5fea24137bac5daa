/*
 * Adds the stack-specific members to TakeDesignVM for design views. The rendering flag is fixed,
 * the viewport list is settable and starts null, and the export event is never raised here.
 */
using System;
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public sealed class StackTakeDesignVM : TakeDesignVM, IStackTakeVM
{
    #region Events

    #region IStackTakeVM Members

    public event Action<IReadOnlyList<int>> RequestExportTakes;

    #endregion

    #endregion

    #region Public Properties/Indexers/Events

    #region IStackTakeVM Members

    /// <summary>
    /// Always false, whatever the take's state.
    /// </summary>
    public bool UseDxRendering => false;

    public List<ViewPort> OpenInViewPorts { get; set; }

    #endregion

    #endregion
}

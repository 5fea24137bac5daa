/*
 * Struct register contract built only on IRegisterElementTemplate and not on
 * INodeAttributeTemplate, so it has no NameSpace or MergePriority, and no Name of its own.
 */
using System.Collections.Generic;

namespace MelraLin.Video.GenICam.GenApi;


public interface IStructRegType : IRegisterElementTemplate
{
    AccessT AccessMode { get; set; }
    List<string> Address { get; }
    CachingModeT Cachable { get; set; }
    /// <summary>
    /// Comment and Endianess are the only new members; the rest restate members the type already
    /// inherits.
    /// </summary>
    string Comment { get; set; }
    string Description { get; set; }
    string DisplayName { get; set; }
    EndianessT Endianess { get; set; }
    List<string> PAddress { get; }
    string PAlias { get; set; }
    List<string> PInvalidator { get; }
    string PIsAvailable { get; set; }
    string PIsImplemented { get; set; }
    string PIsLocked { get; set; }
    string PLength { get; set; }
    string PPort { get; set; }
    YesNoT Streamable { get; set; }
    string ToolTip { get; set; }
}

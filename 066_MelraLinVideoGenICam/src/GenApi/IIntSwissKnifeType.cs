/*
 * Integer formula node contract that extends the single Formula string of ISwissKnifeType with
 * constants, expressions and named variables, whose types all come from the GenApi2 namespace.
 */
using System.Collections.Generic;

namespace MelraLin.Video.GenICam.GenApi;


public interface IIntSwissKnifeType : ISwissKnifeType, INodeInvalidators
{
    List<MelraLin.Video.GenICam.GenApi2.IntSwissKnifeTypeConstant> Constant { get; }
    string DocuUrl { get; set; }
    YesNoT ExposeStatic { get; set; }
    List<MelraLin.Video.GenICam.GenApi2.IntSwissKnifeTypeExpression> Expression { get; }
    ExtensionType Extension { get; set; }
    YesNoT IsDeprecated { get; set; }
    string PBlockPolling { get; set; }
    string PCastAlias { get; set; }
    /// <summary>
    /// PError and PInvalidator are getter-only lists; the PInvalidator declared here also satisfies
    /// INodeInvalidators.
    /// </summary>
    List<string> PError { get; }
    List<string> PInvalidator { get; }
    List<MelraLin.Video.GenICam.GenApi2.IntSwissKnifeTypePVariable> PVariable { get; }
    MelraLin.Video.GenICam.GenApi2.IntRepresentationT Representation { get; set; }
    string Unit { get; set; }
}

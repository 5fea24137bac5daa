using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace MelraLin.Video.GenICam.GenApi;

[GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
public interface INodeElementTemplate
{
    [DefaultValue(AccessT.Rw)]
    AccessT ImposedAccessMode { get; set; }

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    string PIsAvailable { get; set; }

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    string PIsImplemented { get; set; }

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    string PIsLocked { get; set; }

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    string PAlias { get; set; }

    [DefaultValue(VisibilityT.Beginner)]
    VisibilityT Visibility { get; set; }

    [MinLength(1)]
    string Description { get; set; }

    [MinLength(1)]
    string ToolTip { get; set; }

    string DisplayName { get; set; }

    [RegularExpression("([0-9A-Fa-f][0-9A-Fa-f])+")]
    string EventId { get; set; }

    ExtensionType Extension { get; set; }
}

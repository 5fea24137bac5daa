using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace MelraLin.Video.GenICam.GenApi;

[GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
public interface INodeAttributeTemplate
{
    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    string Name { get; set; }

    [DefaultValue(NameSpaceT.Custom)]
    NameSpaceT NameSpace { get; set; }

    MergePriorityT MergePriority { get; set; }
}

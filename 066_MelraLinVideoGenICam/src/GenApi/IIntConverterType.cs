/*
 * Integer converter contract; unlike IConverterType it has no Slope or Streamable, and it restates
 * Name, Description, DisplayName and availability strings that its base interfaces already
 * declare.
 */
namespace MelraLin.Video.GenICam.GenApi;

public interface IIntConverterType : INodeElementTemplate, INodeAttributeTemplate, ITypeEx
{
    string Description { get; set; }
    string DisplayName { get; set; }
    string FormulaFrom { get; set; }
    string FormulaTo { get; set; }
    string Name { get; set; }
    string PAlias { get; set; }
    string PIsAvailable { get; set; }
    string PIsImplemented { get; set; }
    string PIsLocked { get; set; }
    string PValue { get; set; }
    string ToolTip { get; set; }
    string Unit { get; set; }
}

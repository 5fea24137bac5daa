/*
 * Converter node contract with paired FormulaFrom and FormulaTo strings; Slope takes one of the
 * SlopeT values Increasing, Decreasing, Varying or Automatic.
 */
namespace MelraLin.Video.GenICam.GenApi;

public interface IConverterType : INodeElementTemplate, INodeAttributeTemplate, IValueType
{
    string FormulaFrom { get; set; }
    string FormulaTo { get; set; }
    string PValue { get; set; }
    SlopeT Slope { get; set; }
    YesNoT Streamable { get; set; }
    string Unit { get; set; }
}

using ReactiveUI;

using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;


namespace TelnoRen.ViewModel.Analysis.UnitValue;

///         Viewmodel which represents a non-existent field, that is, if there are not Unit associated with it
///         Typically the value is "-" though it can be modified in the constructor, if needed
public sealed class UnitValueEmptyVM<TValue> : ReactiveObject, IUnitValueVM<TValue>
  where TValue : struct
{
    private readonly UnitValueFormatConfigEmpty _formatConfig = new();
    ///         The UnitPrefix (i.e. a string to be prefixed onto the beginning of the value).
    public string UnitPrefix { get; } = string.Empty;

    ///         The UnitSuffix (i.e. a string to be suffixed onto the end of the value).
    public string UnitSuffix { get; } = string.Empty;
    /// <summary>
    /// OriginalValue is still null here, so Value is always "-". Value is fixed at construction and
    /// never changes afterwards.
    /// </summary>
    public UnitValueEmptyVM(string title)
    {
        Title = title;

        Value = _formatConfig.FormatValue(OriginalValue, true);
    }

    public IUnitValueFormatConfig FormatConfig => _formatConfig;

    /// Value is not editable
    public bool IsEditable { get; set; }

    /// is default, will have to be over written by higher ordered systems
    public bool IsReady { get; set; }

    public TValue? OriginalValue { get; set; }

    public string Title { get; }


    public string Value { get; }


    public double ValueInUnit { get; set; }

    /// <summary>
    /// The explicit interface member hands back the same empty config as the public property.
    /// </summary>
    IUnitValueFormatConfig<TValue> IUnitValueVM<TValue>.FormatConfig => _formatConfig;

    public string UnitAbbreviation { get; set; } = string.Empty;

    public override string ToString()
    {
        return Value;
    }

    public sealed class UnitValueFormatConfigEmpty : IUnitValueFormatConfig<TValue>
    {

        public string FormatValue(double originalValue, bool appendUnit = true)
        {
            return "-";
        }

        public string UnitAbbreviation { get; set; }

        public string UnitPrefix { get; set; }

        public string UnitSuffix { get; set; }

        public string ValuePrefix { get; set; }

        public string ValueSuffix { get; set; }

        public string FormatValue(TValue? originalValue, bool appendUnit = true)
        {
            return "-";
        }

        public double? ToDouble(TValue? originalValue)
        {
            return null;
        }
    }
}

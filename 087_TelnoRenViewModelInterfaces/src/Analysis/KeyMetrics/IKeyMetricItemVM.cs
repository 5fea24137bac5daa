/*
 * Read-only key metric with id, name, description, category and a text value, plus error flags and
 * an error description.
 */
namespace TelnoRen.ViewModel.Interfaces.Analysis.KeyMetrics;

public interface IKeyMetricItemVM
{
    string Id { get; }
    string Name { get; }
    string Description { get; }

    // for error message
    public string ErrorDescription {get;}
    public bool HasError { get; }
    public bool HasErrorDescription { get; }

    string Value { get; }
    string Category { get; }
}

/*
 * Turns an operator and JSON value into a clause plus a parameter value.
 */
using System.Text.Json;

namespace TelnoRen.Model.Interfaces.DataSharing;

public interface ICriteriaHandler
{
    string ParamName { get; }
    string BuildClause(string hqlOperator, JsonElement jsonValue, out object parameterValue);
}

/*
 * Builds an HQL comparison of an integer field or expression against a named parameter, reading
 * the JSON value as an Int32 for the caller to bind.
 */
using TelnoRen.Model.Interfaces.DataSharing;
using System.Text.Json;

namespace TelnoRen.Model.DataSharing.Criteria
{
    public sealed class IntNumericCriteriaHandler : ICriteriaHandler
    {
        private string bdh;
        private readonly string _paramName;

        public IntNumericCriteriaHandler(string field)
        {
            bdh = field;
            // The N format gives 32 hex digits without dashes, so each handler gets its own
            // parameter name.
            _paramName = $"param_{Guid.NewGuid():N}";
        }

        public string ParamName => _paramName;

        public string BuildClause(string hqlOperator, JsonElement jsonValue, out object? parameterValue)
        {
            // GetInt32 throws for a fractional value such as 2.5 or one beyond the Int32 range.
            var i = jsonValue.GetInt32();
            parameterValue = i;

            return $"{bdh} {hqlOperator} :{ParamName}";
        }
    }
}

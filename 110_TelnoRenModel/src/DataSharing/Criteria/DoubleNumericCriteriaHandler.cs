/*
 * Builds an HQL comparison of a numeric field against a named parameter, reading the JSON value as
 * a double for the caller to bind under ParamName.
 */
using TelnoRen.Model.Interfaces.DataSharing;
using System.Text.Json;

namespace TelnoRen.Model.DataSharing.Criteria
{
    public sealed class DoubleNumericCriteriaHandler : ICriteriaHandler
    {
        private string bdf;
        private readonly string _paramName;

        public DoubleNumericCriteriaHandler(string field)
        {
            bdf = field;
            _paramName = $"param_{Guid.NewGuid():N}";
        }

        public string ParamName => _paramName;

        public string BuildClause(string hqlOperator, JsonElement jsonValue, out object? parameterValue)
        {
            // GetDouble throws for a non-number; an integer such as 5 is accepted and bound as
            // 5.0.
            var i = jsonValue.GetDouble();
            parameterValue = i;

            return $"{bdf} {hqlOperator} :{ParamName}";
        }
    }
}

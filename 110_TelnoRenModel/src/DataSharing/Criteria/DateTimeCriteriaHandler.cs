/*
 * Builds an HQL comparison of a date field against a named parameter, reading the JSON value as a
 * DateTime that the caller binds under ParamName.
 */
using TelnoRen.Model.Interfaces.DataSharing;
using System.Text.Json;

namespace TelnoRen.Model.DataSharing.Criteria
{
    public sealed class DateTimeCriteriaHandler : ICriteriaHandler
    {
        private string bde;
        private readonly string _paramName;

        public DateTimeCriteriaHandler(string field)
        {
            bde = field;
            _paramName = $"param_{Guid.NewGuid():N}";
        }

        public string ParamName => _paramName;

        public string BuildClause(string hqlOperator, JsonElement jsonValue, out object? parameterValue)
        {
            // GetDateTime throws unless the value is a JSON string in a form it can parse as a
            // date.
            var dt = jsonValue.GetDateTime();
            parameterValue = dt;

            return $"{bde} {hqlOperator} :{ParamName}";
        }
    }
}

using TelnoRen.Model.Interfaces.DataSharing;
using System.Text.Json;

namespace TelnoRen.Model.DataSharing.Criteria
{
    /// <summary>
    /// Compares a string field with a JSON string, as an exact match or a substring match.
    /// </summary>
    public sealed class StringCriteriaHandler : ICriteriaHandler
    {
        private string bdi;
        private readonly string _paramName;

        public StringCriteriaHandler(string field)
        {
            bdi = field;
            _paramName = $"param_{Guid.NewGuid():N}";
        }

        public string ParamName => _paramName;

        public string BuildClause(string hqlOperator, JsonElement jsonValue, out object? parameterValue)
        {
            // A JSON null yields a null parameter, and ApplyRestriction then adds the clause
            // without binding it.
            parameterValue = jsonValue.GetString();

            // For LIKE / NOT LIKE, wrap with wildcards
            if (hqlOperator.Contains("LIKE"))
                parameterValue = $"%{parameterValue}%";

            // A field holding {0} takes the comparison at that place, e.g. inside an EXISTS over a
            // to-many relation; any other field is compared as a whole.
            return bdi.Contains("{0}")
                ? bdi.Replace("{0}", $"{hqlOperator} :{ParamName}")
                : $"{bdi} {hqlOperator} :{ParamName}";
        }
    }
}

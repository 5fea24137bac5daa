/*
 * Builds an HQL comparison of an enum field against a named parameter whose value is the TEnum
 * member named by a JSON string.
 */
using TelnoRen.Model.Interfaces.DataSharing;
using System.Text.Json;

namespace TelnoRen.Model.DataSharing.Criteria
{
    public sealed class EnumCriteriaHandler<TEnum> : ICriteriaHandler
        where TEnum : struct, Enum
    {
        private string bdg;
        private readonly string _paramName;

        public EnumCriteriaHandler(string field)
        {
            bdg = field;
            _paramName = $"param_{Guid.NewGuid():N}";
        }

        public string ParamName => _paramName;

        public string BuildClause(string hqlOperator, JsonElement jsonValue, out object? parameterValue)
        {
            // Matching ignores letter case, and a name that matches no member of TEnum throws
            // ArgumentException.
            parameterValue = Enum.Parse(typeof(TEnum), jsonValue.GetString()!, ignoreCase: true);

            return $"{bdg} {hqlOperator} :{ParamName}";
        }
    }
}

using TelnoRen.Model.Interfaces.DataSharing;
using System.Text.Json;

namespace TelnoRen.Model.DataSharing.Criteria
{
    /// <summary>
    /// Builds boolean clauses with the value written inline, so no parameter is ever bound.
    /// </summary>
    public sealed class BooleanCriteriaHandler : ICriteriaHandler
    {
        private string bdd;
        private readonly string _paramName;

        public BooleanCriteriaHandler( string field)
        {
            bdd = field;
            _paramName = $"param_{Guid.NewGuid():N}";
        }

        public string ParamName => _paramName;

        /// <summary>
        /// Expects a JSON true or false; other JSON kinds make GetBoolean throw. The hqlOperator is
        /// ignored, so NotEqual behaves like Equal.
        /// </summary>
        public string BuildClause(string hqlOperator, JsonElement jsonValue, out object? parameterValue)
        {
            //semantic boolean in json
            bool semanticBool = jsonValue.GetBoolean();

            // No parameter needed for EXISTS-based clauses
            parameterValue = null;

            // If semantic true → keep the clause; if false we must invert
            if (bdd.Contains("EXISTS") && !bdd.Contains("NOT EXISTS"))
            {
                // False turns "EXISTS" into "NOT EXISTS" throughout the field text.
                if (!semanticBool)
                    return bdd.Replace("EXISTS", "NOT EXISTS");
                return bdd;
            }

            // Fields written as NOT EXISTS are flipped back to EXISTS when the value is false.
            if (bdd.Contains("NOT EXISTS"))
            {
                if (!semanticBool)
                    return bdd.Replace("NOT EXISTS", "EXISTS");
                return bdd;
            }

            // If the given clause uses "IS NOT NULL" and the semantic value is false,
            // we need to produce "IS NULL"
            if (bdd.Contains("IS NOT NULL"))
            {
                // False with "e.Club IS NOT NULL" gives "e.Club IS NULL".
                if (!semanticBool)
                    return bdd.Replace("IS NOT NULL", "IS NULL");
                return bdd;
            }

            // "IS NOT EMPTY" -> produce "IS EMPTY"
            if (bdd.Contains("IS NOT EMPTY"))
            {
                // False with "IS NOT EMPTY" gives "IS EMPTY" for collection checks.
                if (!semanticBool)
                    return bdd.Replace("IS NOT EMPTY", "IS EMPTY");
                return bdd;
            }

            //"= true/false"
            if (!semanticBool)
                return bdd + " = false";
            else
                return bdd + " = true";
        }
    }
}

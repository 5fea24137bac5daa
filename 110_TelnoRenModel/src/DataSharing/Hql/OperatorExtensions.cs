/*
 * Maps the operator enum to the HQL comparison text that criteria handlers place between a field
 * and its parameter, and tells whether an operator is one of the two LIKE forms.
 */
using MelraLin.DomainModel.DataSharing.Definitions;
using System;

namespace TelnoRen.Model.DataSharing.Hql
{
    public static class OperatorExtensions
    {
        public static string ToHqlOperator(this OperatorTypeEnum operatorType)
        {
            // NotEqual becomes !=, and an operator without a mapping throws NotSupportedException
            // instead of producing a clause.
            return operatorType switch
            {
                OperatorTypeEnum.Equal => "=",
                OperatorTypeEnum.NotEqual => "!=",
                OperatorTypeEnum.GreaterThan => ">",
                OperatorTypeEnum.GreaterThanOrEqual => ">=",
                OperatorTypeEnum.LessThan => "<",
                OperatorTypeEnum.LessThanOrEqual => "<=",
                OperatorTypeEnum.Like => "LIKE",
                OperatorTypeEnum.NotLike => "NOT LIKE",
                _ => throw new NotSupportedException($"Operator '{operatorType}' is not supported.")
            };
        }

        public static bool IsLikeOperator(this OperatorTypeEnum operatorType)
        {
            return operatorType == OperatorTypeEnum.Like || operatorType == OperatorTypeEnum.NotLike;
        }
    }
}

/*
 * Checks that a comparison operator is allowed for the CLR type of a criterion's value and throws
 * NotSupportedException otherwise. GetSupportedOperators builds a fresh list of allowed operators
 * on each call, and ValidateOperator tests membership in it.
 */
using MelraLin.DomainModel.DataSharing.Definitions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Model.DataSharing.Hql
{
    public static class OperatorValidator
    {
        public static void ValidateOperator(OperatorTypeEnum operatorType, Type valueType)
        {
            var allowedOperators = GetSupportedOperators(valueType);

            // For GreaterThan with typeof(bool) the message reads Operator 'GreaterThan' is not
            // supported for type 'Boolean'.
            if (!allowedOperators.Contains(operatorType))
                throw new NotSupportedException($"Operator '{operatorType}' is not supported for type '{valueType.Name}'.");
        }

        private static List<OperatorTypeEnum> GetSupportedOperators(Type valueType)
        {
            // Types are compared exactly, so a nullable type such as int? matches none of these
            // checks and falls through to the last line.
            if (valueType == typeof(string))
                return new() { OperatorTypeEnum.Equal, OperatorTypeEnum.NotEqual, OperatorTypeEnum.Like, OperatorTypeEnum.NotLike };

            if (valueType == typeof(bool))
                return new() {
                    OperatorTypeEnum.Equal,
                    OperatorTypeEnum.NotEqual
                };
                    
            if (valueType.IsEnum)
                return new() {
                    OperatorTypeEnum.Equal,
                    OperatorTypeEnum.NotEqual
                };

            // Only these three types get the four ordering operators, and LIKE is allowed for
            // string alone.
            if (valueType == typeof(int) || valueType == typeof(double) || valueType == typeof(DateTime))
                return new() {
                    OperatorTypeEnum.Equal,
                    OperatorTypeEnum.NotEqual,
                    OperatorTypeEnum.GreaterThan,
                    OperatorTypeEnum.GreaterThanOrEqual,
                    OperatorTypeEnum.LessThan,
                    OperatorTypeEnum.LessThanOrEqual
                };

            // Any type not matched above, such as a nullable type, is limited to equality and
            // inequality.
            return new() { OperatorTypeEnum.Equal, OperatorTypeEnum.NotEqual };
        }
    }
}

/*
 * Value-type key that treats two member-access paths as equal when their model type, value type
 * and ordered member list all match. The list is stored by reference, not copied, so changing it
 * after the key is placed in a dictionary changes both its hash and its equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MotionCatalyst.Settings.ExpressionUtil
{
    /// <summary>
    /// Cache key for nested member access expressions that encodes the full path for uniqueness.
    /// </summary>
    internal readonly struct NestedMemberAccessKey : IEquatable<NestedMemberAccessKey>
    {
        public readonly System.Type ModelType;
        public readonly System.Type ValueType;
        public readonly IReadOnlyList<MemberInfo> MemberPath;

        public NestedMemberAccessKey(Type modelType, Type valueType, IReadOnlyList<MemberInfo> memberPath)
        {
            ModelType = modelType ?? throw new ArgumentNullException(nameof(modelType));
            ValueType = valueType ?? throw new ArgumentNullException(nameof(valueType));
            MemberPath = memberPath ?? throw new ArgumentNullException(nameof(memberPath));
        }

        public bool Equals(NestedMemberAccessKey other)
        {
            // Cheap checks come first, so differing types or path lengths end the comparison
            // before any members are walked.
            if (ModelType != other.ModelType || ValueType != other.ValueType || MemberPath.Count != other.MemberPath.Count)
                return false;

            // Order matters: path A then B is not equal to B then A, and members are compared with
            // MemberInfo's own Equals.
            return MemberPath.SequenceEqual(other.MemberPath);
        }

        public override bool Equals(object? obj)
        {
            return obj is NestedMemberAccessKey key && Equals(key);
        }

        public override int GetHashCode()
        {
            // Use a proper combining hash: combine model type, value type, and all members in the path.
            var hash = ModelType.GetHashCode();
            hash = (hash * 397) ^ ValueType.GetHashCode();
            // Folds the members in path order: for path [A, B], hash =
            // ((((m*397)^v)*397^A)*397)^B, where m, v, A and B are the hash codes.
            hash = MemberPath.Aggregate(hash, static (current, member) => (current * 397) ^ member.GetHashCode());
            return hash;
        }
    }
}

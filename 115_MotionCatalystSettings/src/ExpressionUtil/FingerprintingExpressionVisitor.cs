using System.Collections.Generic;
using System.Linq.Expressions;

namespace MotionCatalyst.Settings.ExpressionUtil
{
    /// <summary>
    /// Walks an expression tree in visiting order and records one ExpressionFingerprint per node,
    /// so two trees of the same shape give equal chains. A node kind outside the supported range
    /// gives no chain at all, and the caller compiles such a tree the slow way.
    /// </summary>
    internal sealed class FingerprintingExpressionVisitor : ExpressionVisitor
    {
        private readonly bool _treatConstantClosureAsEquivalent;
        private readonly ExpressionFingerprintChain _chain = new ExpressionFingerprintChain();
        private readonly List<ParameterExpression> _parameters = new List<ParameterExpression>();
        private bool _gaveUp;

        private FingerprintingExpressionVisitor(bool treatConstantClosureAsEquivalent)
        {
            _treatConstantClosureAsEquivalent = treatConstantClosureAsEquivalent;
        }

        /// <summary>
        /// Returns the chain of <paramref name="expr"/>, or null when the tree holds a node kind
        /// that cannot be fingerprinted. <paramref name="parameters"/> lists the parameters met in
        /// the tree, each once, in the order first seen.
        /// </summary>
        public static ExpressionFingerprintChain GetFingerprintChain(Expression expr, bool treatConstantClosureAsEquivalent,
            out List<ParameterExpression> parameters)
        {
            var visitor = new FingerprintingExpressionVisitor(treatConstantClosureAsEquivalent);
            visitor.Visit(expr);

            if (visitor._gaveUp)
            {
                parameters = null;
                return null;
            }

            parameters = visitor._parameters;
            return visitor._chain;
        }

        public override Expression Visit(Expression node)
        {
            if (_gaveUp)
            {
                return node;
            }

            if (node == null)
            {
                // A missing child (e.g. the instance of a static call) still takes a place, so the
                // chains of different shapes cannot line up by accident.
                _chain.Elements.Add(null);
                return null;
            }

            if (!ExpressionFingerprint.IsTypeSupported(node.NodeType))
            {
                _gaveUp = true;
                return node;
            }

            _chain.Elements.Add(CreateFingerprint(node));
            return base.Visit(node);
        }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            if (!_parameters.Contains(node))
            {
                _parameters.Add(node);
            }
            return base.VisitParameter(node);
        }

        protected override MemberBinding VisitMemberBinding(MemberBinding node)
        {
            // The bound member decides what a MemberInit writes, so it joins the chain.
            _chain.Elements.Add(new ExpressionFingerprint(ExpressionType.MemberInit, node.Member.DeclaringType, node.Member));
            return base.VisitMemberBinding(node);
        }

        /// <summary>
        /// Nodes whose identity lies in a method, constructor or type operand carry it as the
        /// member; every other node is fingerprinted by ExpressionFingerprint.Create.
        /// </summary>
        private ExpressionFingerprint CreateFingerprint(Expression node)
        {
            switch (node)
            {
                case MethodCallExpression call:
                    return new ExpressionFingerprint(node.NodeType, node.Type, call.Method);
                case NewExpression newExpression when newExpression.Constructor != null:
                    return new ExpressionFingerprint(node.NodeType, node.Type, newExpression.Constructor);
                case BinaryExpression { Method: not null } binary:
                    return new ExpressionFingerprint(node.NodeType, node.Type, binary.Method);
                case UnaryExpression { Method: not null } unary:
                    return new ExpressionFingerprint(node.NodeType, node.Type, unary.Method);
                case TypeBinaryExpression typeBinary:
                    return new ExpressionFingerprint(node.NodeType, node.Type, typeBinary.TypeOperand);
                default:
                    return ExpressionFingerprint.Create(node, _treatConstantClosureAsEquivalent);
            }
        }
    }
}

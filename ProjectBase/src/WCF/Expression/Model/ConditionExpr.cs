/*
 * Describes a conditional node with three subtrees, Test, IfTrue and IfFalse, each serialized as
 * ExpressionBase so its runtime kind survives through KnownType.
 */
using System.Runtime.Serialization;
using LinqExpression = System.Linq.Expressions.Expression;

namespace WCF.Expression.Model
{
    [DataContract]
    public class ConditionExpr : ExpressionBase, IConditionExpression
    {
        [DataMember]
        public ExpressionBase Test { get; set; }

        [DataMember]
        public ExpressionBase IfTrue { get; set; }

        [DataMember]
        public ExpressionBase IfFalse { get; set; }

        IExpression IConditionExpression.Test
        {
            get { return Test; }
        }

        IExpression IConditionExpression.IfTrue
        {
            get { return IfTrue; }
        }

        IExpression IConditionExpression.IfFalse
        {
            get { return IfFalse; }
        }

        /// <summary>
        /// Overload resolution picks Visit(IConditionExpression) at compile time because this is a
        /// ConditionExpr, so no runtime type check is made.
        /// </summary>
        public override LinqExpression Accept(IExpressionVisitor visitor)
        {
            return visitor.Visit(this);
        }
    }
}

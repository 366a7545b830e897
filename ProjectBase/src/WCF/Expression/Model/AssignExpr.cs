/*
 * Describes an assignment node, Right assigned to Left, as a serializable pair of subtrees; Accept
 * sends it to the visitor's IAssignExpression overload.
 */
using System.Runtime.Serialization;
using LinqExpression = System.Linq.Expressions.Expression;

namespace WCF.Expression.Model
{
    [DataContract]
    public class AssignExpr : ExpressionBase, IAssignExpression
    {
        [DataMember]
        public ExpressionBase Left { get; set; }

        [DataMember]
        public ExpressionBase Right { get; set; }

        /// <summary>
        /// The explicit implementations widen the serialized ExpressionBase properties to
        /// IExpression for the visitor.
        /// </summary>
        IExpression IAssignExpression.Left
        {
            get { return Left; }
        }

        IExpression IAssignExpression.Right
        {
            get { return Right; }
        }

        public override LinqExpression Accept(IExpressionVisitor visitor)
        {
            return visitor.Visit(this);
        }
    }
}

/*
 * Describes a binary comparison of Left and Right by one ECompareOperator, which has the string
 * tests StartsWith, EndsWith and Contains besides the relational ones.
 */
using System.Runtime.Serialization;
using LinqExpression = System.Linq.Expressions.Expression;

namespace WCF.Expression.Model
{
    [DataContract]
    public class CompareExpr : ExpressionBase, ICompareExpression
    {
        [DataMember]
        public ExpressionBase Left { get; set; }

        [DataMember]
        public ExpressionBase Right { get; set; }

        [DataMember]
        public ECompareOperator Operator { get; set; }

        /// <summary>
        /// Only Left and Right need explicit implementations; Operator already matches the
        /// interface type.
        /// </summary>
        IExpression ICompareExpression.Left
        {
            get { return Left; }
        }

        IExpression ICompareExpression.Right
        {
            get { return Right; }
        }

        public override LinqExpression Accept(IExpressionVisitor visitor)
        {
            return visitor.Visit(this);
        }
    }
}

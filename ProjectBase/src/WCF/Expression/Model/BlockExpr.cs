/*
 * Describes a block node: the ParameterExpressions it declares and the Expressions it runs, both
 * serialized as arrays of ExpressionBase.
 */
using System.Runtime.Serialization;
using LinqExpression = System.Linq.Expressions.Expression;

namespace WCF.Expression.Model
{
    [DataContract]
    public class BlockExpr : ExpressionBase, IBlockExpression
    {
        [DataMember]
        public ExpressionBase[] ParameterExpressions { get; set; }

        [DataMember]
        public ExpressionBase[] Expressions { get; set; }

        /// <summary>
        /// Array covariance returns the same ExpressionBase array typed as IExpression[]; storing a
        /// non-ExpressionBase element through it throws ArrayTypeMismatchException.
        /// </summary>
        IExpression[] IBlockExpression.ParameterExpressions
        {
            get { return ParameterExpressions; }
        }

        IExpression[] IBlockExpression.Expressions
        {
            get { return Expressions; }
        }

        public override LinqExpression Accept(IExpressionVisitor visitor)
        {
            return visitor.Visit(this);
        }
    }
}

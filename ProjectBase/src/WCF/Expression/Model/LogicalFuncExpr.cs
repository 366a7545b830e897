/*
 * Describes And or Or over two subtrees, Left and Right, each serialized as ExpressionBase;
 * Operator picks which of the two ELogicalOperator members applies.
 */
using System.Runtime.Serialization;
using LinqExpression = System.Linq.Expressions.Expression;

namespace WCF.Expression.Model
{
    [DataContract]
    public class LogicalFuncExpr : ExpressionBase, ILogicalFuncExpression
    {
        [DataMember]
        public ExpressionBase Left { get; set; }

        [DataMember]
        public ExpressionBase Right { get; set; }

        [DataMember]
        public ELogicalOperator Operator { get; set; }

        /// <summary>
        /// The explicit implementations widen the serialized properties to IExpression; Operator
        /// already matches the interface as declared.
        /// </summary>
        IExpression ILogicalFuncExpression.Left
        {
            get { return Left; }
        }

        IExpression ILogicalFuncExpression.Right
        {
            get { return Right; }
        }

        public override LinqExpression Accept(IExpressionVisitor visitor)
        {
            return visitor.Visit(this);
        }
    }
}

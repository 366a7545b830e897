/*
 * Describes a method call by name: the target Expression, the MethodName string and the Arguments
 * array, which only the visitor turns into a LINQ call.
 */
using System.Runtime.Serialization;
using LinqExpression = System.Linq.Expressions.Expression;

namespace WCF.Expression.Model
{
    [DataContract]
    public class CallExpr : ExpressionBase, ICallExpression
    {
        [DataMember]
        public ExpressionBase Expression { get; set; }

        [DataMember]
        public string MethodName { get; set; }

        [DataMember]
        public ExpressionBase[] Arguments { get; set; }

        IExpression ICallExpression.Expression
        {
            get { return Expression; }
        }

        /// <summary>
        /// Array covariance returns the Arguments array itself, not a copy.
        /// </summary>
        IExpression[] ICallExpression.Arguments
        {
            get { return Arguments; }
        }

        public override LinqExpression Accept(IExpressionVisitor visitor)
        {
            return visitor.Visit(this);
        }
    }
}

/*
 * Describes a lambda as a body Expression and the names of its parameters; the ParameterName array
 * holds names only, no types.
 */
using System.Runtime.Serialization;
using LinqExpression = System.Linq.Expressions.Expression;

namespace WCF.Expression.Model
{
    [DataContract]
    public class LambdaExpr : ExpressionBase, ILambdaExpression
    {
        [DataMember]
        public ExpressionBase Expression { get; set; }

        [DataMember]
        public string[] ParameterName { get; set; }

        IExpression ILambdaExpression.Expression
        {
            get { return Expression; }
        }

        /// <summary>
        /// Visit(ILambdaExpression) returns a LambdaExpression, which is handed back here as its
        /// base type LinqExpression.
        /// </summary>
        public override LinqExpression Accept(IExpressionVisitor visitor)
        {
            return visitor.Visit(this);
        }
    }
}

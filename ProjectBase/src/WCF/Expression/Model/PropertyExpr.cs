/*
 * Describes access to the member called Name on the Expression subtree; the name stays a plain
 * string until the visitor turns it into a LINQ node.
 */
using System.Runtime.Serialization;
using LinqExpression = System.Linq.Expressions.Expression;

namespace WCF.Expression.Model
{
    [DataContract]
    public class PropertyExpr : ExpressionBase, IPropertyExpression
    {
        [DataMember]
        public ExpressionBase Expression { get; set; }

        [DataMember]
        public string Name { get; set; }

        IExpression IPropertyExpression.Expression
        {
            get { return Expression; }
        }

        public override LinqExpression Accept(IExpressionVisitor visitor)
        {
            return visitor.Visit(this);
        }
    }
}

/*
 * Describes a conversion of the Expression subtree to the type named by the Type string; the name
 * is only text here until the visitor builds the LINQ node.
 */
using System.Runtime.Serialization;
using LinqExpression = System.Linq.Expressions.Expression;

namespace WCF.Expression.Model
{
    [DataContract]
    public class ConvertExpr : ExpressionBase, IConvertExpression
    {
        [DataMember]
        public ExpressionBase Expression { get; set; }

        [DataMember]
        public string Type { get; set; }

        IExpression IConvertExpression.Expression
        {
            get { return Expression; }
        }

        public override LinqExpression Accept(IExpressionVisitor visitor)
        {
            return visitor.Visit(this);
        }
    }
}

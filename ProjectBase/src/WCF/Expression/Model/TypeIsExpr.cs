/*
 * Describes a test of whether the Expression subtree is of the type named by the Type string; as
 * in ConvertExpr, the type travels only as a name.
 */
using System.Runtime.Serialization;
using LinqExpression = System.Linq.Expressions.Expression;

namespace WCF.Expression.Model
{
    [DataContract]
    public class TypeIsExpr : ExpressionBase, ITypeIsExpression
    {
        [DataMember]
        public ExpressionBase Expression { get; set; }

        [DataMember]
        public string Type { get; set; }

        IExpression ITypeIsExpression.Expression
        {
            get { return Expression; }
        }

        public override LinqExpression Accept(IExpressionVisitor visitor)
        {
            return visitor.Visit(this);
        }
    }
}

/*
 * Describes a constant; Value is typed object, so its runtime type must be one the
 * DataContractSerializer knows and can serialize.
 */
using System.Runtime.Serialization;
using LinqExpression = System.Linq.Expressions.Expression;

namespace WCF.Expression.Model
{
    [DataContract]
    public class ConstantExpr : ExpressionBase, IConstantExpression
    {
        [DataMember]
        public object Value { get; set; }

        public override LinqExpression Accept(IExpressionVisitor visitor)
        {
            return visitor.Visit(this);
        }
    }
}

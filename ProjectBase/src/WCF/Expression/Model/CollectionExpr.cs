using System.Runtime.Serialization;
using LinqExpression = System.Linq.Expressions.Expression;

namespace WCF.Expression.Model
{
    /// <summary>
    /// Describes a collection operation, one ECollectionOperation member applied to Expression,
    /// with a Condition subtree and a ParameterName string that only the visitor interprets.
    /// </summary>
    [DataContract]
    public class CollectionExpr : ExpressionBase, ICollectionExpression
    {
        [DataMember]
        public ExpressionBase Expression { get; set; }

        [DataMember]
        public ExpressionBase Condition { get; set; }

        /// <summary>
        /// Operation and ParameterName already have the interface's types, so these class
        /// properties implement ICollectionExpression directly.
        /// </summary>
        [DataMember]
        public ECollectionOperation Operation { get; set; }

        [DataMember]
        public string ParameterName { get; set; }

        IExpression ICollectionExpression.Expression
        {
            get { return Expression; }
        }

        IExpression ICollectionExpression.Condition
        {
            get { return Condition; }
        }

        public override LinqExpression Accept(IExpressionVisitor visitor)
        {
            return visitor.Visit(this);
        }
    }
}

/*
 * The model classes of the expression description, one per node kind.
 */
using System.Runtime.Serialization;
using LinqExpression = System.Linq.Expressions.Expression;

namespace WCF.Expression.Model
{
    [DataContract]
    [KnownType(typeof(ParameterExpr)), KnownType(typeof(VariableExpr)), KnownType(typeof(PropertyExpr))]
    [KnownType(typeof(ConstantExpr)), KnownType(typeof(CompareExpr)), KnownType(typeof(LogicalFuncExpr))]
    [KnownType(typeof(CollectionExpr)), KnownType(typeof(ConditionExpr)), KnownType(typeof(ConvertExpr))]
    [KnownType(typeof(TypeIsExpr)), KnownType(typeof(CallExpr)), KnownType(typeof(BlockExpr))]
    [KnownType(typeof(AssignExpr)), KnownType(typeof(LambdaExpr))]
    public abstract class ExpressionBase : IExpression
    {
        public abstract LinqExpression Accept(IExpressionVisitor visitor);
    }

    [DataContract]
    public class ParameterExpr : ExpressionBase, IParameterExpression
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Type { get; set; }
        public override LinqExpression Accept(IExpressionVisitor visitor) { return visitor.Visit(this); }
    }

    [DataContract]
    public class VariableExpr : ExpressionBase, IVariableExpression
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Type { get; set; }
        public override LinqExpression Accept(IExpressionVisitor visitor) { return visitor.Visit(this); }
    }

    [DataContract]
    public class PropertyExpr : ExpressionBase, IPropertyExpression
    {
        [DataMember] public ExpressionBase Expression { get; set; }
        [DataMember] public string Name { get; set; }
        IExpression IPropertyExpression.Expression { get { return Expression; } }
        public override LinqExpression Accept(IExpressionVisitor visitor) { return visitor.Visit(this); }
    }

    [DataContract]
    public class ConstantExpr : ExpressionBase, IConstantExpression
    {
        [DataMember] public object Value { get; set; }
        public override LinqExpression Accept(IExpressionVisitor visitor) { return visitor.Visit(this); }
    }

    [DataContract]
    public class CompareExpr : ExpressionBase, ICompareExpression
    {
        [DataMember] public ExpressionBase Left { get; set; }
        [DataMember] public ExpressionBase Right { get; set; }
        [DataMember] public ECompareOperator Operator { get; set; }
        IExpression ICompareExpression.Left { get { return Left; } }
        IExpression ICompareExpression.Right { get { return Right; } }
        public override LinqExpression Accept(IExpressionVisitor visitor) { return visitor.Visit(this); }
    }

    [DataContract]
    public class LogicalFuncExpr : ExpressionBase, ILogicalFuncExpression
    {
        [DataMember] public ExpressionBase Left { get; set; }
        [DataMember] public ExpressionBase Right { get; set; }
        [DataMember] public ELogicalOperator Operator { get; set; }
        IExpression ILogicalFuncExpression.Left { get { return Left; } }
        IExpression ILogicalFuncExpression.Right { get { return Right; } }
        public override LinqExpression Accept(IExpressionVisitor visitor) { return visitor.Visit(this); }
    }

    [DataContract]
    public class CollectionExpr : ExpressionBase, ICollectionExpression
    {
        [DataMember] public ExpressionBase Expression { get; set; }
        [DataMember] public ExpressionBase Condition { get; set; }
        [DataMember] public ECollectionOperation Operation { get; set; }
        [DataMember] public string ParameterName { get; set; }
        IExpression ICollectionExpression.Expression { get { return Expression; } }
        IExpression ICollectionExpression.Condition { get { return Condition; } }
        public override LinqExpression Accept(IExpressionVisitor visitor) { return visitor.Visit(this); }
    }

    [DataContract]
    public class ConditionExpr : ExpressionBase, IConditionExpression
    {
        [DataMember] public ExpressionBase Test { get; set; }
        [DataMember] public ExpressionBase IfTrue { get; set; }
        [DataMember] public ExpressionBase IfFalse { get; set; }
        IExpression IConditionExpression.Test { get { return Test; } }
        IExpression IConditionExpression.IfTrue { get { return IfTrue; } }
        IExpression IConditionExpression.IfFalse { get { return IfFalse; } }
        public override LinqExpression Accept(IExpressionVisitor visitor) { return visitor.Visit(this); }
    }

    [DataContract]
    public class ConvertExpr : ExpressionBase, IConvertExpression
    {
        [DataMember] public ExpressionBase Expression { get; set; }
        [DataMember] public string Type { get; set; }
        IExpression IConvertExpression.Expression { get { return Expression; } }
        public override LinqExpression Accept(IExpressionVisitor visitor) { return visitor.Visit(this); }
    }

    [DataContract]
    public class TypeIsExpr : ExpressionBase, ITypeIsExpression
    {
        [DataMember] public ExpressionBase Expression { get; set; }
        [DataMember] public string Type { get; set; }
        IExpression ITypeIsExpression.Expression { get { return Expression; } }
        public override LinqExpression Accept(IExpressionVisitor visitor) { return visitor.Visit(this); }
    }

    [DataContract]
    public class CallExpr : ExpressionBase, ICallExpression
    {
        [DataMember] public ExpressionBase Expression { get; set; }
        [DataMember] public string MethodName { get; set; }
        [DataMember] public ExpressionBase[] Arguments { get; set; }
        IExpression ICallExpression.Expression { get { return Expression; } }
        IExpression[] ICallExpression.Arguments { get { return Arguments; } }
        public override LinqExpression Accept(IExpressionVisitor visitor) { return visitor.Visit(this); }
    }

    [DataContract]
    public class BlockExpr : ExpressionBase, IBlockExpression
    {
        [DataMember] public ExpressionBase[] ParameterExpressions { get; set; }
        [DataMember] public ExpressionBase[] Expressions { get; set; }
        IExpression[] IBlockExpression.ParameterExpressions { get { return ParameterExpressions; } }
        IExpression[] IBlockExpression.Expressions { get { return Expressions; } }
        public override LinqExpression Accept(IExpressionVisitor visitor) { return visitor.Visit(this); }
    }

    [DataContract]
    public class AssignExpr : ExpressionBase, IAssignExpression
    {
        [DataMember] public ExpressionBase Left { get; set; }
        [DataMember] public ExpressionBase Right { get; set; }
        IExpression IAssignExpression.Left { get { return Left; } }
        IExpression IAssignExpression.Right { get { return Right; } }
        public override LinqExpression Accept(IExpressionVisitor visitor) { return visitor.Visit(this); }
    }

    [DataContract]
    public class LambdaExpr : ExpressionBase, ILambdaExpression
    {
        [DataMember] public ExpressionBase Expression { get; set; }
        [DataMember] public string[] ParameterName { get; set; }
        IExpression ILambdaExpression.Expression { get { return Expression; } }
        public override LinqExpression Accept(IExpressionVisitor visitor) { return visitor.Visit(this); }
    }
}

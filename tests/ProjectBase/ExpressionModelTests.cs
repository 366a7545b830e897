/*
 * Builds a filter as a serializable expression model, sends it through DataContractSerializer and
 * back, then turns it into a LINQ expression with the ExpressionVisitor and runs it over the
 * shared orders. Types in the model are named by string, and the visitor resolves them in the
 * assembly it is given. Further small models check method calls, blocks with variables, and
 * Contains over an empty array.
 */
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using WCF.Expression.Model;
using Xunit;

namespace Tests.ProjectBase
{
    public class ExpressionModelTests
    {
        [Fact]
        public void ExpressionVisitor_BuildsLinqFromTheTransferredModel()
        {
            var order = new ParameterExpr { Name = "o", Type = typeof(Order).FullName };
            // Reads as o => o.Name == "A" && o.Items.Any(l => l.Qty > 2). The expected result is
            // order 2, which is named "a", and that shows the string comparison ignores case.
            ExpressionBase model = new LambdaExpr
            {
                ParameterName = new[] { "o" },
                Expression = new LogicalFuncExpr
                {
                    Operator = ELogicalOperator.And,
                    Left = new CompareExpr { Operator = ECompareOperator.Equal, Left = new PropertyExpr { Expression = order, Name = "Name" }, Right = new ConstantExpr { Value = "A" } },
                    Right = new CollectionExpr { Operation = ECollectionOperation.Any, Expression = new PropertyExpr { Expression = order, Name = "Items" },
                        ParameterName = "l", Condition = new CompareExpr { Operator = ECompareOperator.GreaterThan, Left = new PropertyExpr { Expression = new ParameterExpr { Name = "l", Type = typeof(Line).FullName }, Name = "Qty" }, Right = new ConstantExpr { Value = 2 } } }
                }
            };
            var serializer = new DataContractSerializer(typeof(ExpressionBase));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, model);
            stream.Position = 0;
            // The visitor runs on the deserialized copy, so a correct result shows the whole tree,
            // subtypes included, survives the round trip.
            model = (ExpressionBase)serializer.ReadObject(stream);

            var visitor = new global::ProjectBase.WCF.Expression.Business.ExpressionVisitor(typeof(Order).Assembly);
            var filter = (Expression<System.Func<Order, bool>>)model.Accept(visitor);
            var endsWith = (Expression<System.Func<Order, bool>>)new LambdaExpr { ParameterName = new[] { "o" }, Expression = new CallExpr { Expression = new PropertyExpr { Expression = order, Name = "Name" },
                MethodName = "EndsWith", Arguments = new ExpressionBase[] { new ConstantExpr { Value = "b" } } } }.Accept(visitor);
            // The block declares x of type "int", assigns 3 to it and ends with x, so the compiled
            // block returns 3.
            var x = new VariableExpr { Name = "x", Type = "int" };
            var block = new BlockExpr { ParameterExpressions = new[] { x }, Expressions = new ExpressionBase[] { new AssignExpr { Left = x, Right = new ConstantExpr { Value = 3 } }, x } }
                .Accept(visitor);
            // Contains over an empty array matches no order.
            var inNoNames = (Expression<System.Func<Order, bool>>)new LambdaExpr { ParameterName = new[] { "o" }, Expression = new CollectionExpr { Operation = ECollectionOperation.Contains,
                Expression = new ConstantExpr { Value = new object[0] }, Condition = new PropertyExpr { Expression = order, Name = "Name" } } }.Accept(visitor);

            Assert.Equal(new[] { 2 }, LinqHelperTests.Orders.Where(filter.Compile()).Select(o => o.Id));
            Assert.Equal(new[] { 1 }, LinqHelperTests.Orders.Where(endsWith.Compile()).Select(o => o.Id));
            Assert.Equal(3, Expression.Lambda<System.Func<int>>(block).Compile()());
            Assert.Empty(LinqHelperTests.Orders.Where(inNoNames.Compile()));
        }
    }
}

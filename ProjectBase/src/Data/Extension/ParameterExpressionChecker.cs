/*
 * Walks an expression tree and reports whether every parameter it references has a name in a given
 * set. The visit stops at the first unknown name by throwing a private exception, which
 * CheckAllParametersDefined turns into false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace ProjectBase.Data.Extension
{
    public class ParameterExpressionChecker : ExpressionVisitor
    {
        private IEnumerable<ParameterExpression> parameters;

        public ParameterExpressionChecker(IEnumerable<ParameterExpression> parameters)
        {
            this.parameters = parameters;
        }

        public bool CheckAllParametersDefined(Expression exp)
        {
            try
            {
                Visit(exp);
                return true;
            }
            catch (ParameterNotDefinedException)
            {
                return false;
            }
        }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            // Matching is by name only, so parameters of nested lambdas also count as undefined:
            // with the set {x}, the body x.Items.Any(y => y.Id == x.Id) gives false because of y.
            if (!parameters.Any(p => p.Name == node.Name))
                throw new ParameterNotDefinedException();
            return base.VisitParameter(node);
        }

        class ParameterNotDefinedException : System.Exception { }
    }
}

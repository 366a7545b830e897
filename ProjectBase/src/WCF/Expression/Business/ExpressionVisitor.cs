/*
 * Turns a tree of expression models (the I...Expression interfaces) into System.Linq.Expressions
 * nodes. Each model's Accept is handed this visitor and returns the built node, and each Visit
 * overload builds its children first and then combines their results. Parameters and block
 * variables share one list keyed by name, so every use of a name maps to one ParameterExpression
 * object, which a LINQ lambda needs to bind its body. Type names are resolved through three
 * built-in aliases, then the given assembly, then Type.GetType. A lambda visits its body first,
 * which creates the parameters, and only then looks them up by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using ProjectBase.Data.Extension;
using WCF.Expression.Model;

namespace ProjectBase.WCF.Expression.Business
{
    using Expression = System.Linq.Expressions.Expression;

    public class ExpressionVisitor : IExpressionVisitor
    {
        /// <summary>
        /// Lives as long as the visitor and is never cleared, so parameters from earlier visits
        /// stay visible to later ones and a reused visitor keeps resolving old names.
        /// </summary>
        protected List<ParameterExpression> paramExpressions;
        /// <summary>
        /// Searched first for any type name that is not one of the built-in aliases.
        /// </summary>
        private Assembly assembly;
        
        public ExpressionVisitor(Assembly assembly)
        {
            this.paramExpressions = new List<ParameterExpression>();
            this.assembly = assembly;
        }

        public virtual Expression Visit(IParameterExpression expression)
        {
            // A name seen before returns the same object, because LINQ binds lambda parameters by
            // reference, not by name. The first parameter registered becomes the default root for
            // property access.
            var param = this.paramExpressions.FirstOrDefault(p => p.Name == expression.Name);
            if (param == null)
            {
                param = Expression.Parameter(this.GetType(expression.Type), expression.Name);
                this.paramExpressions.Add(param);
            }
            return param;
        }

        /// <summary>
        /// A name that matches neither the aliases, the assembly nor Type.GetType yields null, and
        /// the Expression factory that receives it then throws.
        /// </summary>
        private Type GetType(string typeName)
        {
            // Checks for predefined types
            if (typeName == "int") return typeof(int);
            if (typeName == "long") return typeof(long);
            if (typeName == "double") return typeof(double);

            // Checks if the type is coming from the expression assembly
            Type result = this.assembly.GetType(typeName);
            if (result == null)
                result = Type.GetType(typeName);
            return result;
        }

        protected static Expression PropertyOrField(Expression exp, string propertyName)
        {
            // An interface type's GetProperties omits properties inherited from its base
            // interfaces. For example, if IDerived extends IBase and IBase declares Name, Name on
            // an IDerived value is found only through GetInterfaces, and the value is cast to
            // IBase first.
            if (exp.Type.GetProperties().FirstOrDefault(p => p.Name == propertyName) == null)
            {
                var propertyInfo = exp.Type.GetInterfaces().SelectMany(s => s.GetProperties()).FirstOrDefault(p => p.Name == propertyName);
                if (propertyInfo != null)
                {
                    exp = Expression.Convert(exp, propertyInfo.DeclaringType);
                }
            }
            // Throws ArgumentException if the name still matches no property or field.
            return Expression.PropertyOrField(exp, propertyName);
        }

        public virtual Expression Visit(IPropertyExpression expression)
        {
            // A property with no owner expression is read from the first registered parameter, so
            // "Age" alone means root.Age.
            Expression exp = paramExpressions.FirstOrDefault();
            if (expression.Expression != null)
                exp = expression.Expression.Accept(this);
            return PropertyOrField(exp, expression.Name);
        }

        public virtual Expression Visit(IConstantExpression expression)
        {
            if (expression.Value is object[])
            {
                var arr = expression.Value as object[];
                // The array's element type comes from the first element. {1, 2} becomes an int[],
                // and an empty array becomes an object[]. NewArrayInit throws if a later element
                // cannot be assigned to that type.
                var type = arr.Length > 0 ? arr[0].GetType() : typeof(object);

                var elements = new List<Expression>();

                foreach (var item in arr)
                {
                    elements.Add(Expression.Constant(item));
                }

                return Expression.NewArrayInit(type, elements);


            }

            return Expression.Constant(expression.Value);
        }

        public virtual Expression Visit(ICompareExpression expression)
        {
            Expression left = expression.Left.Accept(this);
            Expression right = expression.Right.Accept(this);

            switch (expression.Operator)
            {
                case ECompareOperator.Equal:
                    // String equality goes through the extension helper instead of
                    // Expression.Equal. Other types go to Expression.Equal, which throws when the
                    // operand types differ (int against long, for example), so the model needs an
                    // explicit convert node.
                    if (left.Type == typeof(string))
                        return left.EqualsInsensitive(right);
                    return Expression.Equal(left, right);

                case ECompareOperator.NotEqual:
                    if (left.Type == typeof(string))
                        return Expression.Not(left.EqualsInsensitive(right));
                    return Expression.NotEqual(left, right);

                case ECompareOperator.GreaterThan:
                    return Expression.GreaterThan(left, right);

                case ECompareOperator.GreaterThanOrEqual:
                    return Expression.GreaterThanOrEqual(left, right);

                case ECompareOperator.LessThan:
                    return Expression.LessThan(left, right);

                case ECompareOperator.LessThanOrEqual:
                    return Expression.LessThanOrEqual(left, right);

                case ECompareOperator.StartsWith:
                    return left.StartsWithInsensitive(right);

                case ECompareOperator.EndsWith:
                    return left.EndsWithInsensitive(right);

                case ECompareOperator.Contains:
                    return left.ContainsInsensitive(right);

                default: throw new InvalidOperationException(expression.Operator + " not handled");
            }
        }

        public virtual Expression Visit(ILogicalFuncExpression expression)
        {
            Expression left = expression.Left.Accept(this);
            Expression right = expression.Right.Accept(this);

            switch (expression.Operator)
            {
                case ELogicalOperator.And:
                    // AndAlso and OrElse short-circuit and need bool operands on both sides.
                    return Expression.AndAlso(left, right);

                case ELogicalOperator.Or:
                    return Expression.OrElse(left, right);

                default: throw new InvalidOperationException(expression.Operator + " not handled");
            }
        }

        public virtual Expression Visit(ICollectionExpression expression)
        {
            Expression left = expression.Expression.Accept(this);

            Expression right = null;
            // Visiting the condition once here also registers any parameters it names before the
            // lookup below.
            if (expression.Condition != null)
            {
                right = expression.Condition.Accept(this);
            }

            if (expression.Operation != ECollectionOperation.Contains && expression.Condition != null)
            {
                // The lambda parameter is the last registered one with the given ParameterName, or
                // the last registered one of all when no name is given. Visiting the condition a
                // second time reuses the same parameter objects because parameters are looked up
                // by name.
                var v = this.paramExpressions.Last(p => expression.ParameterName != null ? p.Name == expression.ParameterName : true);
                // For every operation except Contains, the condition becomes a predicate lambda
                // over that parameter. For Contains it stays the plain value being searched for.
                // With no condition, right stays null and is passed on as null.
                right = Expression.Lambda(expression.Condition.Accept(this), v);
            }

            switch (expression.Operation)
            {
                case ECollectionOperation.FirstOrDefault:
                    return left.CallFirstOrDefault(right);

                case ECollectionOperation.All:
                    return left.CallAll(right);

                case ECollectionOperation.Any:
                    return left.CallAny(right);

                case ECollectionOperation.Count:
                    return left.CallCount(right);

                case ECollectionOperation.LastOrDefault:
                    return left.CallLastOrDefault(right);

                case ECollectionOperation.Contains:
                    return left.Contains(right);

                default: throw new InvalidOperationException(expression.Operation + " not handled");
            }
        }

        public virtual Expression Visit(IConditionExpression expression)
        {
            Expression test = expression.Test.Accept(this);
            Expression ifTrue = expression.IfTrue.Accept(this);
            Expression ifFalse = expression.IfFalse.Accept(this);
            // Expression.Condition needs a bool test and branches of the same type.
            return Expression.Condition(test, ifTrue, ifFalse);
        }

        public virtual Expression Visit(IConvertExpression expression)
        {
            Expression exp = expression.Expression.Accept(this);
            return Expression.Convert(exp, GetType(expression.Type));
        }

        public virtual Expression Visit(ITypeIsExpression expression)
        {
            Expression exp = expression.Expression.Accept(this);
            return Expression.TypeIs(exp, GetType(expression.Type));
        }

        public virtual Expression Visit(ICallExpression expression)
        {
            Expression instance = expression.Expression.Accept(this);

            if (expression.Arguments != null && expression.Arguments.Length > 0)
            {
                List<Expression> args = new List<Expression>();
                foreach (IExpression e in expression.Arguments)
                {
                    var ex = e.Accept(this);
                   
                    args.Add(ex);
                }

                // Looks up an instance method by name, with no generic type arguments, matching
                // the visited argument types. Expression.Call throws InvalidOperationException
                // when no method fits.
                return Expression.Call(instance, expression.MethodName, null, args.ToArray());
            }
            else
            {
                // A call without arguments still passes an empty array so the same by-name lookup
                // finds a parameterless overload.
                return Expression.Call(instance, expression.MethodName, null, new Expression[] { });
            }
        }

        public virtual ParameterExpression GetTopParameterExpression()
        {
            // Returns the first parameter encountered in visit order, which is the same root that
            // unqualified property access uses.
            return paramExpressions.FirstOrDefault();
        }

        public ParameterExpression GetParameterExpressionByName(string name)
        {
            return paramExpressions.FirstOrDefault(t => t.Name == name);
        }

        public ParameterExpression GetParameterExpressionByType(Type type)
        {
            return paramExpressions.FirstOrDefault(t => t.Type == type);
        }


        public Expression Visit(IVariableExpression expression)
        {
            var variable = this.GetParameterExpressionByName(expression.Name);
            if (variable == null)
            {
                // Variables go into the same list as parameters. A variable named like an existing
                // parameter therefore resolves to that parameter, and later lookups by name find
                // the variable.
                variable = Expression.Variable(this.GetType(expression.Type), expression.Name);
                this.paramExpressions.Add(variable);
            }
            return variable;
        }

        public Expression Visit(IBlockExpression expression)
        {
            List<ParameterExpression> ppars = null;
            List<Expression> expr = null;

            if (expression.ParameterExpressions != null && expression.ParameterExpressions.Length > 0)
            {
                ppars = new List<ParameterExpression>();
                // The block's variables are visited before its body so that the body's references
                // resolve to these same objects by name.
                foreach(var p in expression.ParameterExpressions)
                {
                    var pa = p.Accept(this) as ParameterExpression;
                    ppars.Add(pa);
                }
            }

            if (expression.Expressions != null && expression.Expressions.Length > 0)
            {
                expr = new List<Expression>();
                foreach (var e in expression.Expressions)
                {
                    var ex = e.Accept(this);
                    expr.Add(ex);
                }
            }

            if (expr != null)
            {
                if (ppars == null)
                {
                    return Expression.Block(expr);
                }
                else
                {
                    return Expression.Block(ppars, expr);
                }
            }

            // A block with no body expressions is rejected. Expression.Block itself needs at least
            // one expression.
            throw new ArgumentNullException();
        }

        public Expression Visit(IAssignExpression expression)
        {
            // Expression.Assign needs a writable left side, such as a variable, parameter,
            // property or field, whose type accepts the right side.
            var left = expression.Left.Accept(this);
            var right = expression.Right.Accept(this);
            return Expression.Assign(left, right);
        }

        public LambdaExpression Visit(ILambdaExpression expression)
        {
            // The body is visited first so that its parameter references are created. For example,
            // with ParameterName ["x"] and body x.Age > 3, visiting the body registers x, and the
            // loop below then finds it.
            var ex = expression.Expression.Accept(this);

            var pars = new List<ParameterExpression>();
            foreach (var p in expression.ParameterName)
            {
                // A name that never occurs in the body and was not registered earlier gives null
                // here, and Expression.Lambda then throws.
                pars.Add(this.GetParameterExpressionByName(p));
            }

            return Expression.Lambda(ex, pars.ToArray());
        }
    }
}

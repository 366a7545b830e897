/*
 * Rewrites LINQ expression trees written against interface types so that they target concrete
 * entity classes, and turns property paths into lists of properties for include paths.
 * ReplaceProperty walks a tree recursively, renaming mapped properties and giving lambdas
 * parameters of the mapped type. It rebuilds binary nodes through CreateBinary and property
 * accesses through PropertyOrField, which adds a cast to an interface when the property is
 * declared only there. CollectRelationalMembers walks a lambda's body and appends each property it
 * meets, starting from the root of the path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Reflection;

namespace ProjectBase.Data.Extension
{
    public static class EntityFrameworkHelper
    {
        /// <summary>
        /// Extends an expression with a new right expression and new left expression. 
        /// </summary>
        /// <param name="_left">New left expression</param>
        /// <param name="_right">New right expression</param>
        /// <param name="b">Origine expression</param>
        /// <returns></returns>
        public static Expression CreateBinary(Expression _left, Expression _right, BinaryExpression b)
        {
            var left = _left;
            var right = _right;
            var conversion = b.Conversion;
            // A new node is built only when an operand was replaced by a different instance;
            // otherwise the original node is returned as it is.
            if (left != b.Left || right != b.Right || (conversion != b.Conversion)) 
            { 
                
                // A coalesce that carries a conversion lambda is rebuilt with Expression.Coalesce
                // so that the lambda is kept. Every other operator goes through MakeBinary, which
                // keeps the lifted-to-null flag and the operator method.
                if ((b.NodeType == ExpressionType.Coalesce) && (b.Conversion != null))

                    return Expression.Coalesce(left, right, conversion as LambdaExpression);

                else

                    return Expression.MakeBinary(b.NodeType, left, right, b.IsLiftedToNull, b.Method);

            }
            return b;
        }

        private static Expression PropertyOrField(Expression exp, string propertyName)
        {
            // On an interface type, GetProperties does not return members of the interfaces it
            // inherits. When the name is missing, the declaring interface is searched among the
            // type's interfaces and the expression is cast to it. Example: if IA inherits Name
            // from IB, exp is converted to IB before Name is read.
            if (exp.Type.GetProperties().FirstOrDefault(p => p.Name == propertyName) == null)
            {
                var prop = exp.Type.GetInterfaces().SelectMany(s => s.GetProperties()).FirstOrDefault(p => p.Name == propertyName);
                if (prop != null)
                    exp = Expression.Convert(exp, prop.DeclaringType);
            }

            // Throws if the member still cannot be found on the resulting type.
            return Expression.PropertyOrField(exp, propertyName);
        }

        /// <summary>
        /// Deep rebuild method, replace property name (example with difference between T2.UserCategory and T1.UserCategories)
        /// </summary>
        /// <remarks>
        /// Use to convert IT to specific T 
        /// Need by T Repository, example : GetAll(selector), value of selector is build with IT model so replaceProperty give T model
        /// </remarks>
        /// <param name="exp">Expresion that need to replace property name</param>
        /// <param name="mapProperties">Map from interface property names to class property names</param>
        /// <param name="param">New parameter</param>
        /// <param name="mapTypes">Map from interface types to class types</param>
        /// <returns></returns>
        public static Expression ReplaceProperty(Expression exp, Dictionary<string, string> mapProperties, ParameterExpression param, Dictionary<Type, Type> mapTypes)
        {
            if (exp.NodeType == ExpressionType.MemberAccess)
            {
                MemberExpression me = (MemberExpression)exp;
                string newPropertyName;

                // Only property members whose name is a key in mapProperties are renamed. Example:
                // with the map {UserCategory: UserCategories}, x.UserCategory becomes
                // x.UserCategories on the rewritten owner.
                if ((me.Member is PropertyInfo) && mapProperties.TryGetValue((me.Member as PropertyInfo).Name, out newPropertyName))
                {
                    Expression temp = null;
                    // Parameters are compared by type name only. A parameter with a different type
                    // name is swapped for param, while one with the same name falls through and is
                    // kept as it is.
                    if ((me.Expression is ParameterExpression) && (me.Expression.Type.Name != param.Type.Name))
                    {
                        temp = param;                      
                    }
                    else if(me.Expression is MemberExpression)
                    {
                        // Owners that are member accesses or calls are rewritten first, so a
                        // renamed property is looked up on the owner's new type.
                        temp = ReplaceProperty(me.Expression, mapProperties, param, mapTypes);
                    }
                    else if (me.Expression is MethodCallExpression)
                    {
                        temp = ReplaceProperty(me.Expression, mapProperties, param, mapTypes);
                    }
                    else
                    {
                        temp = me.Expression;
                    }

                    return PropertyOrField(temp, newPropertyName);
                }
                else
                {
                    // An unmapped member keeps its name but is looked up again on the rewritten
                    // owner, because the owner's type may have changed from interface to class.
                    if(me.Expression != null)
                    {
                        Expression temp = ReplaceProperty(me.Expression, mapProperties, param, mapTypes);
                        return PropertyOrField(temp, me.Member.Name);
                    }
                    else
                    {
                        // A static member has no owner expression, so there is nothing to rewrite.
                        return exp;
                    }
                    
                }
            }
            else if (exp.NodeType == ExpressionType.Parameter)
            {
                // Every parameter reference is replaced by the current param, which is how a
                // lambda body comes to refer to the retyped parameter.
                return param;
            }
            else if (exp is LambdaExpression)
            {
                LambdaExpression le = exp as LambdaExpression;
                if (le.Parameters.Count == 1)
                {
                    ParameterExpression oldParam = le.Parameters[0];
                    ParameterExpression newParam;
                    Type newParamType;
                    // The new parameter keeps its old name and takes the class type mapped from
                    // the old interface type; if the type is not mapped, the old parameter is
                    // kept.
                    if (mapTypes.TryGetValue(oldParam.Type, out newParamType))
                    {
                        newParam = Expression.Parameter(newParamType, oldParam.Name);
                    }
                    else
                    {
                        newParam = oldParam;
                    }

                    Expression newBody = ReplaceProperty(((LambdaExpression)exp).Body, mapProperties, newParam, mapTypes);
                    LambdaExpression lambda = Expression.Lambda(newBody, newParam);

                    return lambda;
                }
                else
                {
                    // Any parameter count other than one ends here.
                    throw new Exception("Cannot parse a lambda expression with more than one parameter.");
                }
                
            }
            else if (exp is BinaryExpression)
            {
                BinaryExpression be = exp as BinaryExpression;
                Expression left = ReplaceProperty(be.Left, mapProperties, param, mapTypes);
                Expression right = ReplaceProperty(be.Right, mapProperties, param, mapTypes);
                
                return CreateBinary(left, right, be);
            }
            else if (exp.NodeType == ExpressionType.Call)
            {
                MethodCallExpression mce = exp as MethodCallExpression;
                Expression methodExpression = null;
                if (mce.Object != null)
                {
                    methodExpression = ReplaceProperty(mce.Object, mapProperties, param, mapTypes);
                }

                List<Expression> lexp = new List<Expression>();
                // Once a lambda argument is seen, tempParam becomes that lambda's own parameter
                // and stays so for all later arguments. The lambda branch itself builds its new
                // parameter from mapTypes and does not use tempParam.
                var tempParam = param;
                foreach (Expression ext in mce.Arguments)
                {
                    if (ext is LambdaExpression)
                    {
                        LambdaExpression lambda = (LambdaExpression)ext;
                        tempParam = lambda.Parameters[0];
                    }

                    Expression replaceExpr = ReplaceProperty(ext, mapProperties, tempParam, mapTypes);

                    lexp.Add(replaceExpr);
                }
                if (methodExpression != null)
                {
                    // Instance calls reuse the same MethodInfo, so that method must also exist on
                    // the rewritten object's type.
                    return Expression.Call(methodExpression, mce.Method, lexp.ToArray());
                }
                else
                {
                    // Static calls are rebuilt by name through ReflectionExtensions because the
                    // original generic method is bound to the old argument types. A single
                    // argument means the overload without a predicate, as in Any(source); two
                    // arguments take source and predicate.
                    if (lexp.Count == 1 && mce.Method.Name.Equals("Any"))
                    {
                        return ReflectionExtensions.Call(lexp[0], "Any");
                    }
                    else if (mce.Method.Name.Equals("Any"))
                    {                        
                        return ReflectionExtensions.CallAny(lexp[0], lexp[1]);
                    }
                    else if (mce.Method.Name.Equals("All"))
                    {
                        return ReflectionExtensions.CallAll(lexp[0], lexp[1]);
                    }
                    else if (lexp.Count == 1 && mce.Method.Name.Equals("FirstOrDefault"))
                    {
                        return ReflectionExtensions.CallFirstOrDefault(lexp[0]);
                    }
                    else if (mce.Method.Name.Equals("FirstOrDefault"))
                    {                        
                        return ReflectionExtensions.CallFirstOrDefault(lexp[0], lexp[1]);
                    }
                    else if (mce.Method.Name.Equals("EqualsInsensitive"))
                    {
                        return ReflectionExtensions.EqualsInsensitive(lexp[0], lexp[1]);
                    }
                    else if (mce.Method.Name.Equals("StartsWithInsensitive"))
                    {
                        return ReflectionExtensions.StartsWithInsensitive(lexp[0], lexp[1]);
                    }
                    else if (mce.Method.Name.Equals("EndsWithInsensitive"))
                    {
                        return ReflectionExtensions.EndsWithInsensitive(lexp[0], lexp[1]);
                    }
                    else if (mce.Method.Name.Equals("ContainsInsensitive"))
                    {
                        return ReflectionExtensions.ContainsInsensitive(lexp[0], lexp[1]);
                    }

                    // Any other static method cannot be rebuilt, so it throws.
                    throw new Exception(mce.Method.Name + " not handled");
                }
            }
            else if (exp.NodeType == ExpressionType.Constant)
            {
                return exp;
            }
            else if (exp is UnaryExpression)
            {
                UnaryExpression ue = exp as UnaryExpression;
                Expression tempexpr = ReplaceProperty(ue.Operand, mapProperties, param, mapTypes);
                // Rebuilt with the original result type and method, so a Convert keeps its target
                // type.
                return Expression.MakeUnary(exp.NodeType, tempexpr, ue.Type, ue.Method);
            }
            else if(exp is ConditionalExpression)
            {
                ConditionalExpression ce = exp as ConditionalExpression;
                Expression expr1 = ReplaceProperty(ce.Test, mapProperties, param, mapTypes);
                Expression expr2 = ReplaceProperty(ce.IfTrue, mapProperties, param, mapTypes);
                Expression expr3 = ReplaceProperty(ce.IfFalse, mapProperties, param, mapTypes);
                // The test and both branches are rewritten against the same param.
                return Expression.Condition(expr1, expr2, expr3);
            }
            else if (exp.NodeType == ExpressionType.NewArrayInit)
            {
                // Array initializers are returned without rewriting their elements.
                return exp;
            }
            // Any node kind not handled above throws.
            throw (new InvalidOperationException("Expression not valid"));
        }


        #region For include database optimisation

        public static void CollectRelationalMembers(Expression exp, IList<ExtendedPropertyInfo> members)
        {
            switch (exp.NodeType)
            {

                case ExpressionType.Lambda:
                {
                    var le = (LambdaExpression)exp;
                    // A lambda is unwrapped, and only its body describes the path.
                    CollectRelationalMembers(le.Body, members);
                }
                break;

                case ExpressionType.MemberAccess:
                {
                    var me = (MemberExpression)exp;
                    // The owner is recursed into before the member is added, so the list runs from
                    // root to leaf. Example: x => x.A.B yields [A, B].
                    CollectRelationalMembers(me.Expression, members);

                    // The member must be a property; a field access fails this cast.
                    var pi = (PropertyInfo)me.Member;
                    members.Add(new ExtendedPropertyInfo(pi));
                }
                break;

                case ExpressionType.Call:
                {
                    var mce = (MethodCallExpression)exp;
                    // Only static methods with exactly one argument are accepted, such as a marker
                    // extension method wrapped around a path.
                    if (!mce.Method.IsStatic || mce.Arguments.Count != 1) throw new InvalidOperationException("Invalid type of expression.");

                    foreach (var arg in mce.Arguments)
                    {
                        CollectRelationalMembers(arg, members);
                    }

                    if (mce.Method.Name == "WithoutUpdate")
                    {
                        // The marker applies to the property the wrapped argument ended on, which
                        // is the last one added.
                        members.Last().NoUpdate = true;
                    }
                }
                break;

                case ExpressionType.Parameter:
                // Reaching the lambda's parameter ends the chain.
                break;

                default :
                // Any other node, such as a Convert or a constant, is rejected.
                throw new InvalidOperationException("Invalid type of expression.");
            }
        }

        #endregion
    }
}

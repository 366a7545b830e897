/*
 * Builds expression-tree calls for query predicates and offers reflection shortcuts that act on
 * one object by member name. Call resolves an Enumerable method for a collection expression: it
 * finds the IEnumerable<T> the collection implements, works out the argument types, picks the
 * overload through GetGenericMethod and the default binder, and wraps it in Expression.Call. The
 * ElementAt, Count, Any and similar helpers only pass a method name to Call. The insensitive-text
 * helpers instead aim a static call at the method of the same name in LinqExtensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;
using System.Collections;

namespace ProjectBase.Data.Extension
{
    public static class ReflectionExtensions
    {
        /// <summary>
        /// Calls a public instance method of an object by name.
        /// </summary>
        /// <param name="instance">The object instance.</param>
        /// <param name="methodName">The name of the method to call.</param>
        /// <param name="args">Method parameter values.</param>
        /// <returns>The method return value.</returns>
        public static object PublicInvokeMethod(this object instance, string methodName, params object[] args)
        {
            // Only public instance methods are searched; an overloaded name makes GetMethod throw
            // AmbiguousMatchException, and an unknown name leaves null before Invoke.
            return instance.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public).Invoke(instance, args);
        }

        /// <summary>
        /// Gets the value of a public instance property of an object by name.
        /// </summary>
        /// <param name="instance">The object instance.</param>
        /// <param name="propertyName">The name of the property to get.</param>
        /// <returns>The property value.</returns>
        public static object PublicGetProperty(this object instance, string propertyName)
        {
            return instance.GetType().GetProperty(propertyName).GetValue(instance, null);
        }

        /// <summary>
        /// Sets the value of a public instance property of an object by name.
        /// </summary>
        /// <param name="instance">The object instance.</param>
        /// <param name="propertyName">The name of the property to set.</param>
        /// <param name="value">The property value to set.</param>
        public static void PublicSetProperty(this object instance, string propertyName, object value)
        {
            instance.GetType().GetProperty(propertyName).SetValue(instance, value, null);
        }
        /// <summary>
        /// Generic public/private/static method lookup. Use null for typeArgs
        /// to do a non-generic lookup.
        /// </summary>
        /// <param name="type">The Type to search</param>
        /// <param name="name">The name of the generic method</param>
        /// <param name="typeArgs">The type arguments for the method</param>
        /// <param name="argTypes">The types of the arguments</param>
        /// <param name="flags">Lookup flags (note that method should always be static)</param>
        /// <returns></returns>
        public static MethodBase GetGenericMethod(Type type, string name, Type[] typeArgs, Type[] argTypes, BindingFlags flags)
        {
            // Keeps methods with the given name and the same number of generic parameters, closes
            // each over typeArgs, then lets Type.DefaultBinder pick the one whose parameters fit
            // argTypes. For example, Any with typeArgs [Order] and argTypes [IEnumerable<Order>,
            // Func<Order,bool>] yields Any<Order>(source, predicate) rather than the one-argument
            // overload. GetMethods() is called without flags, so only public methods are
            // candidates, and flags reach only the binder.
            int typeArity = typeArgs.Length;
            var methods = type.GetMethods()
                .Where(m => m.Name == name)
                .Where(m => m.GetGenericArguments().Length == typeArity)
                .Select(m => m.MakeGenericMethod(typeArgs));

            return Type.DefaultBinder.SelectMethod(flags, methods.ToArray(), argTypes, null);
        }
        /// <summary>
        /// This filter is handed to FindInterfaces and accepts only closed forms of
        /// IEnumerable&lt;T&gt;.
        /// </summary>
        static TypeFilter TakeIEnumerable = delegate(Type m, object o) { return IsIEnumerable(m); };

        private static bool IsIEnumerable(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>);
        }

        private static Type GetIEnumerableImpl(Type type)
        {
            // Get IEnumerable implementation. Either type is IEnumerable<T> for some T,
            // or it implements IEnumerable<T> for some T. We need to find the interface.
            if (IsIEnumerable(type))
                return type;
            // A type that is not itself IEnumerable<T>, such as List<int>, yields the
            // IEnumerable<int> among its interfaces, and the first match is taken.
            Type[] t = type.FindInterfaces(TakeIEnumerable, null);
            return t[0];
        }

        public static Expression CallElementAt(Expression collection, Expression index)
        {
            return Call(collection, index, "ElementAt");
        }
        public static Expression CallLastOrDefault(Expression collection)
        {
            return Call(collection, null, "LastOrDefault");
        }
        public static Expression CallLastOrDefault(this Expression collection, Expression predicate)
        {
            return Call(collection, predicate, "LastOrDefault");
        }
        public static Expression CallCount(this Expression collection, Expression predicate)
        {
            return Call(collection, predicate, "Count");
        }
        public static Expression CallAny(this Expression collection, Expression predicate)
        {
            return Call(collection, predicate, "Any");
        }
        public static Expression CallAll(this Expression collection, Expression predicate)
        {
            return Call(collection, predicate, "All");
        }
        public static Expression CallFirstOrDefault(Expression collection)
        {
            return Call(collection, null, "FirstOrDefault");
        }
        public static Expression CallFirstOrDefault(this Expression collection, Expression predicate)
        {
            return Call(collection, predicate, "FirstOrDefault");
        }

        public static Expression Call(Expression collection, string methodName)
        {
            return Call(collection, null, methodName);
        }

        public static Expression Call(Expression collection, Expression predicate, string methodName)
        {
            // Get IEnumerable interface
            Type ienum = GetIEnumerableImpl(collection.Type);

            // Get the type of the elements: TSource
            Type tsource = ienum.GetGenericArguments()[0];

            // Create the argument list to MakeGenericMethod
            var typeArgs = new List<Type>();
            // The first argument type is the IEnumerable<T> interface, not the collection's own
            // type, so the binder matches Enumerable signatures even for a List or an array.
            typeArgs.Add(ienum);

            if (predicate != null)
            {
                // A lambda returning bool is typed as Func<T,bool>, which selects predicate
                // overloads such as Any(source, predicate); an Order collection gives
                // Func<Order,bool>.
                if (predicate is LambdaExpression && ((LambdaExpression)predicate).ReturnType == typeof(bool))
                {
                    var predicateT = typeof(Func<,>).MakeGenericType(new[] { tsource, typeof(bool) });
                    typeArgs.Add(predicateT);
                }
                else
                {
                    // Any other second argument keeps its own type, as the value of
                    // Contains(source, value) or the index of ElementAt(source, index).
                    typeArgs.Add(predicate.Type);
                }
            }

            if (predicate is LambdaExpression)
            {
                var lambda = (LambdaExpression)predicate;
                var parameterChecker = new ParameterExpressionChecker(lambda.Parameters);
                // When the body uses only the lambda's own parameters, the lambda is compiled once
                // and embedded as a delegate constant. When the body refers to outer parameters,
                // it stays an inline lambda node, because compiling it alone would fail on those
                // unbound parameters.
                if (parameterChecker.CheckAllParametersDefined(lambda.Body))
                {
                    predicate = Expression.Constant(((LambdaExpression)predicate).Compile());
                }
            }

            // The method comes from Enumerable, not Queryable, so the built call takes
            // IEnumerable<T> and delegate arguments.
            var callMethod = (MethodInfo)ReflectionExtensions.GetGenericMethod(
                   typeof(Enumerable), // Type on which the method is defined on (either Queryable or Enumerable class has all these methods)
                   methodName, // Name of the method.
                   new[] { tsource }, // Type arguments.
                   typeArgs.ToArray(), // Argument types.
                    BindingFlags.Static);

            if (predicate != null)
            {
                return Expression.Call(callMethod, collection, predicate);
            }
            return Expression.Call(callMethod, collection);
        }

        /// <summary>
        /// Builds a static call to LinqExtensions.EqualsInsensitive(left, right). A lookup by name
        /// is enough because that class has one method of each name, and both operands must be
        /// string-typed expressions.
        /// </summary>
        public static Expression EqualsInsensitive(this Expression left, Expression right)
        {
            var exMethod = typeof(LinqExtensions).GetMethod("EqualsInsensitive");

            return Expression.Call(exMethod, left, right);
        }

        public static Expression StartsWithInsensitive(this Expression left, Expression right)
        {
            var exMethod = typeof(LinqExtensions).GetMethod("StartsWithInsensitive");

            return Expression.Call(exMethod, left, right);
        }

        public static Expression EndsWithInsensitive(this Expression left, Expression right)
        {
            var exMethod = typeof(LinqExtensions).GetMethod("EndsWithInsensitive");

            return Expression.Call(exMethod, left, right);
        }
        public static Expression ContainsInsensitive(this Expression left, Expression right)
        {
            var exMethod = typeof(LinqExtensions).GetMethod("ContainsInsensitive");

            return Expression.Call(exMethod, left, right);
        }

        /// <summary>
        /// Routes through Call, so right keeps its own type and the result calls
        /// Enumerable.Contains on the left collection, for example ids.Contains(t.Id).
        /// </summary>
        public static Expression Contains(this Expression left, Expression right)
        {
            return ReflectionExtensions.Call(left, right, "Contains");
        }
    }
}

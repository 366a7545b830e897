// Stand-in for the .NET Framework's System.Activities (WF 4.5), written for this project: arguments, variables, locations.
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows.Markup;
using System.Activities.Expressions;

namespace System.Activities
{
  public enum ArgumentDirection { In, Out, InOut }

  [AttributeUsage(AttributeTargets.Property)]
  public sealed class RequiredArgumentAttribute : Attribute { }

  public abstract class LocationReference
  {
    public string Name { get { return NameCore; } }
    public Type Type { get { return TypeCore; } }
    protected abstract string NameCore { get; }
    protected abstract Type TypeCore { get; }
    public abstract Location GetLocation(ActivityContext context);
  }

  public abstract class Location
  {
    public object Value { get { return ValueCore; } set { ValueCore = value; } }
    protected abstract object ValueCore { get; set; }

    internal static Location Create(Type t, object value)
    {
      var l = (Location)Activator.CreateInstance(typeof(Location<>).MakeGenericType(t));
      if (value != null) l.Value = value;
      return l;
    }
  }

  public class Location<T> : Location
  {
    T value;
    public virtual new T Value { get { return value; } set { this.value = value; } }
    protected sealed override object ValueCore
    {
      get { return Value; }
      set { Value = value == null ? default(T) : (T)value; }
    }
  }

  // A location read and written through delegates (C# references, compiled data contexts).
  internal sealed class FuncLocation<T> : Location<T>
  {
    readonly Func<T> get; readonly Action<T> set;
    internal FuncLocation(Func<T> get, Action<T> set) { this.get = get; this.set = set; }
    public override T Value { get { return get(); } set { set(value); } }
  }

  public sealed class RuntimeArgument : LocationReference
  {
    readonly string name; readonly Type type;
    internal Argument Bound;
    internal Func<Argument> Getter;

    public RuntimeArgument(string name, Type argumentType, ArgumentDirection direction)
    {
      this.name = name; type = argumentType; Direction = direction;
    }

    public ArgumentDirection Direction { get; private set; }
    protected override string NameCore { get { return name; } }
    protected override Type TypeCore { get { return type; } }
    internal Argument Current { get { return Getter != null ? Getter() : Bound; } }

    public override Location GetLocation(ActivityContext context) { return context.Find(this, true); }
  }

  public abstract class Argument
  {
    internal Argument() { }
    public ArgumentDirection Direction { get; internal set; }
    public Type ArgumentType { get; internal set; }
    public ActivityWithResult Expression { get { return ExpressionCore; } set { ExpressionCore = value; } }
    internal abstract ActivityWithResult ExpressionCore { get; set; }

    public object Get(ActivityContext context) { return context.GetLocation(this).Value; }
    public T Get<T>(ActivityContext context) { return (T)Get(context); }
    public void Set(ActivityContext context, object value) { context.GetLocation(this).Value = value; }

    internal static ArgumentDirection DirectionOf(Type t)
    {
      if (typeof(InArgument).IsAssignableFrom(t)) return ArgumentDirection.In;
      if (typeof(OutArgument).IsAssignableFrom(t)) return ArgumentDirection.Out;
      return ArgumentDirection.InOut;
    }
  }

  public abstract class InArgument : Argument { internal InArgument() { Direction = ArgumentDirection.In; } }
  public abstract class OutArgument : Argument { internal OutArgument() { Direction = ArgumentDirection.Out; } }

  [ContentProperty("Expression")]
  public sealed class InArgument<T> : InArgument
  {
    public InArgument() { ArgumentType = typeof(T); }
    public InArgument(T constValue) : this() { Expression = new Literal<T>(constValue); }
    public InArgument(Variable variable) : this() { if (variable != null) Expression = new LocationValue<T>(variable); }
    public InArgument(DelegateArgument delegateArgument) : this() { if (delegateArgument != null) Expression = new LocationValue<T>(delegateArgument); }
    public InArgument(Expression<Func<ActivityContext, T>> expression) : this() { Expression = new LambdaValue<T>(expression); }

    public new Activity<T> Expression { get; set; }
    internal override ActivityWithResult ExpressionCore { get { return Expression; } set { Expression = (Activity<T>)TextLiteral.To<T>(value); } }

    public new T Get(ActivityContext context) { return (T)base.Get(context); }

    /// <summary>
    /// Only constants and delegate arguments convert implicitly here. The real InArgument&lt;T&gt;
    /// also converts implicitly from a Variable and from an Activity&lt;T&gt;, so code relying on
    /// those conversions compiles only against the real library.
    /// </summary>
    public static implicit operator InArgument<T>(T constValue) { return new InArgument<T>(constValue); }
    public static implicit operator InArgument<T>(DelegateArgument delegateArgument) { return new InArgument<T>(delegateArgument); }
  }

  [ContentProperty("Expression")]
  public sealed class OutArgument<T> : OutArgument
  {
    public OutArgument() { ArgumentType = typeof(T); }
    public OutArgument(Variable variable) : this() { if (variable != null) Expression = new LocationRef<T>(variable); }
    public OutArgument(DelegateArgument delegateArgument) : this() { if (delegateArgument != null) Expression = new LocationRef<T>(delegateArgument); }
    public OutArgument(Expression<Func<ActivityContext, T>> expression) : this() { Expression = new LambdaReference<T>(expression); }

    public new Activity<Location<T>> Expression { get; set; }
    internal override ActivityWithResult ExpressionCore { get { return Expression; } set { Expression = (Activity<Location<T>>)value; } }

    public new T Get(ActivityContext context) { return (T)base.Get(context); }
    public void Set(ActivityContext context, T value) { base.Set(context, value); }

    /// <summary>
    /// Only a delegate argument converts implicitly here. The real OutArgument&lt;T&gt; also
    /// converts implicitly from a Variable and from an Activity&lt;Location&lt;T&gt;&gt;.
    /// </summary>
    public static implicit operator OutArgument<T>(DelegateArgument delegateArgument) { return new OutArgument<T>(delegateArgument); }
  }

  public abstract class Variable : LocationReference
  {
    internal Variable() { }
    public new string Name { get; set; }
    protected override string NameCore { get { return Name; } }
    public ActivityWithResult Default { get { return DefaultCore; } set { DefaultCore = value; } }
    internal abstract ActivityWithResult DefaultCore { get; set; }

    public override Location GetLocation(ActivityContext context) { return context.Find(this, true); }
    public object Get(ActivityContext context) { return GetLocation(context).Value; }
  }

  public sealed class Variable<T> : Variable
  {
    public Variable() { }
    public Variable(Expression<Func<ActivityContext, T>> defaultExpression) { Default = new LambdaValue<T>(defaultExpression); }

    public new Activity<T> Default { get; set; }
    internal override ActivityWithResult DefaultCore { get { return Default; } set { Default = (Activity<T>)TextLiteral.To<T>(value); } }
    protected override Type TypeCore { get { return typeof(T); } }

    public new T Get(ActivityContext context) { return (T)base.Get(context); }
  }

  public abstract class DelegateArgument : LocationReference
  {
    internal DelegateArgument() { }
    public new string Name { get; set; }
    protected override string NameCore { get { return Name; } }
    public ArgumentDirection Direction { get; internal set; }

    public override Location GetLocation(ActivityContext context) { return context.Find(this, true); }
    public object Get(ActivityContext context) { return GetLocation(context).Value; }
  }

  public sealed class DelegateInArgument<T> : DelegateArgument
  {
    public DelegateInArgument() { Direction = ArgumentDirection.In; }
    public DelegateInArgument(string name) : this() { Name = name; }
    protected override Type TypeCore { get { return typeof(T); } }
    public new T Get(ActivityContext context) { return (T)base.Get(context); }
  }

  public sealed class DelegateOutArgument<T> : DelegateArgument
  {
    public DelegateOutArgument() { Direction = ArgumentDirection.Out; }
    public DelegateOutArgument(string name) : this() { Name = name; }
    protected override Type TypeCore { get { return typeof(T); } }
    public new T Get(ActivityContext context) { return (T)base.Get(context); }
  }

  // XAML text content ("0", "False", "00:00:05") of an argument or variable default; the argument knows its type and
  // turns it into a literal when it is set.
  internal sealed class ExpressionTextConverter : TypeConverter
  {
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) { return sourceType == typeof(string); }
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) { return new TextLiteral((string)value); }
  }

  internal sealed class TextLiteral : ActivityWithResult
  {
    readonly string text;
    internal TextLiteral(string text) { this.text = text; }
    internal override Type ResultTypeCore { get { return typeof(string); } }

    internal static ActivityWithResult To<T>(ActivityWithResult value)
    {
      var t = value as TextLiteral;
      if (t == null) return value;
      object v = typeof(T) == typeof(string) ? t.text : TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(t.text);
      return new Literal<T>((T)v);
    }
  }
}


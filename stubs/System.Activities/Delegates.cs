// Stand-in for the .NET Framework's System.Activities (WF 4.5), written for this project: activity delegates.
using System.Collections.Generic;
using System.Windows.Markup;

namespace System.Activities
{
  /// <summary>
  /// Unlike the ActivityDelegate of System.Activities, this one has no DisplayName property.
  /// </summary>
  [ContentProperty("Handler")]
  public abstract class ActivityDelegate
  {
    internal object RefRoot;
    internal string RefName;

    public Activity Handler { get; set; }
    internal abstract IList<DelegateArgument> Arguments();

    // A delegate that stands for a property of the root activity (PropertyReferenceExtension) is looked up when run.
    internal ActivityDelegate Resolve(ActivityInstance inst)
    {
      if (RefName == null) return this;
      var p = RefRoot.GetType().GetProperty(RefName);
      return p == null ? null : (ActivityDelegate)p.GetValue(RefRoot);
    }
  }

  /// <summary>
  /// Only these five delegate types exist here; System.Activities also has
  /// ActivityFunc&lt;TResult&gt;, and actions and funcs with up to sixteen arguments.
  /// </summary>
  public sealed class ActivityAction : ActivityDelegate
  {
    internal override IList<DelegateArgument> Arguments() { return new DelegateArgument[0]; }
  }

  public sealed class ActivityAction<T> : ActivityDelegate
  {
    public DelegateInArgument<T> Argument { get; set; }
    internal override IList<DelegateArgument> Arguments() { return new DelegateArgument[] { Argument ?? (Argument = new DelegateInArgument<T>()) }; }
  }

  public sealed class ActivityAction<T1, T2> : ActivityDelegate
  {
    public DelegateInArgument<T1> Argument1 { get; set; }
    public DelegateInArgument<T2> Argument2 { get; set; }
    internal override IList<DelegateArgument> Arguments()
    {
      return new DelegateArgument[] { Argument1 ?? (Argument1 = new DelegateInArgument<T1>()), Argument2 ?? (Argument2 = new DelegateInArgument<T2>()) };
    }
  }

  public sealed class ActivityFunc<T, TResult> : ActivityDelegate
  {
    public DelegateInArgument<T> Argument { get; set; }
    public DelegateOutArgument<TResult> Result { get; set; }
    internal override IList<DelegateArgument> Arguments()
    {
      return new DelegateArgument[] { Argument ?? (Argument = new DelegateInArgument<T>()), Result ?? (Result = new DelegateOutArgument<TResult>()) };
    }
  }

  public sealed class ActivityFunc<T1, T2, TResult> : ActivityDelegate
  {
    public DelegateInArgument<T1> Argument1 { get; set; }
    public DelegateInArgument<T2> Argument2 { get; set; }
    public DelegateOutArgument<TResult> Result { get; set; }
    internal override IList<DelegateArgument> Arguments()
    {
      return new DelegateArgument[] { Argument1 ?? (Argument1 = new DelegateInArgument<T1>()), Argument2 ?? (Argument2 = new DelegateInArgument<T2>()), Result ?? (Result = new DelegateOutArgument<TResult>()) };
    }
  }
}

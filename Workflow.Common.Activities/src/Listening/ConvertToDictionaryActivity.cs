/*
 * Turns the operation parameters' Any elements into a Dictionary output by XML-deserializing the
 * first element only; any further elements are ignored. A null Any yields an empty dictionary,
 * while an empty Any throws an Exception with no message. The XmlHelper is created once, lazily,
 * and shared by all instances of the activity.
 */
using ProjectBase.Configuration;
using ProjectBase.Utils;
using System;
using System.Activities;
using System.Linq;
using Workflow.Client;

namespace Workflow.Common.Activities.Listening
{
  public sealed class ConvertToDictionaryActivity : CodeActivity
  {
    public InArgument<OperationParameters> OperationParameters { get; set; }

    public OutArgument<Dictionary> Dictionary { get; set; }

    protected override void Execute(CodeActivityContext context)
    {
      var parameters = context.GetValue(this.OperationParameters);

      if (parameters.Any == null)
      {
        context.SetValue(this.Dictionary, new Dictionary());
        return;
      }

      var match = parameters.Any.FirstOrDefault();
      if (match == null)
      {
        throw new Exception();
      }
      
      var result = Helper.Value.Deserialize(match.OuterXml);
      context.SetValue(this.Dictionary, result);
    }

    private static readonly Lazy<XmlHelper<Dictionary>> Helper = new Lazy<XmlHelper<Dictionary>>(() =>
    {
      return new XmlHelper<Dictionary>();
    });
  }
}

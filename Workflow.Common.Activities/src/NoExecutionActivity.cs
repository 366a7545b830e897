/*
 * Placeholder activity that holds a Body and Variables but completes immediately, because Execute
 * schedules nothing and Body never runs. Variables is hidden from designers and editor browsing.
 */
using System.Activities;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Workflow.Common.Activities
{
    public class NoExecutionActivity : NativeActivity
    {
        [DefaultValue(null)]
        public Activity Body { get; set; }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Collection<Variable> Variables { get; private set; }           

        public NoExecutionActivity()
        {
            Variables = new Collection<Variable>();
        }

        protected override void Execute(NativeActivityContext context)
        {
           
        }
    }
}

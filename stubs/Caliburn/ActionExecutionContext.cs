// Stand-in for Caliburn.Micro's WPF part (only Caliburn.Micro.Core is served): the context of a
// view event handed to a view-model action.
using System;

namespace Caliburn.Micro
{
    public class ActionExecutionContext
    {
        public EventArgs EventArgs { get; set; }
    }
}

// Stand-in for the Cinch MVVM library (not served by any registry), written from this project's callers.
using System;
using System.ComponentModel;

namespace Cinch
{
    /// <summary>
    /// Runs a task on a background thread and hands its result to a completion action on the thread that started it
    /// (through its SynchronizationContext, as BackgroundWorker does). A task that fails hands the completion no
    /// result (the default of its type): the callers' completions read a failed task that way (no list, a zero rate).
    /// </summary>
    public class BackgroundTaskManager<TArg, TResult>
    {
        private readonly Func<TArg, TResult> _taskFunc;
        private readonly Action<TResult> _completionAction;

        public BackgroundTaskManager(Func<TArg, TResult> taskFunc, Action<TResult> completionAction)
        {
            _taskFunc = taskFunc;
            _completionAction = completionAction;
        }

        public TArg WorkerArgument { get; set; }

        public void RunBackgroundTask()
        {
            var worker = new BackgroundWorker();
            worker.DoWork += (s, e) => e.Result = _taskFunc((TArg)e.Argument);
            worker.RunWorkerCompleted += (s, e) => _completionAction(e.Error == null ? (TResult)e.Result : default(TResult));
            worker.RunWorkerAsync(WorkerArgument);
        }
    }

    /// <summary>What a view event hands the command it is bound to.</summary>
    public class EventToCommandArgs
    {
        public EventToCommandArgs(object sender, object commandParameter, EventArgs eventArgs)
        {
            Sender = sender;
            CommandParameter = commandParameter;
            EventArgs = eventArgs;
        }

        public object Sender { get; private set; }
        public object CommandParameter { get; private set; }
        public EventArgs EventArgs { get; private set; }
    }
}

// Stand-in for the Cinch MVVM library (not served by any registry), written from this project's callers.
using System;
using System.ComponentModel;

namespace Cinch
{
    /// <summary>
    /// Runs a task on a background thread and hands its result to a completion action on the thread that started it
    /// (through its SynchronizationContext, as BackgroundWorker does).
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
            worker.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error != null)
                    throw new InvalidOperationException("The background task failed.", e.Error);
                _completionAction((TResult)e.Result);
            };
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

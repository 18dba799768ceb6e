/*
 * Task helpers: one wraps a synchronous action as a function returning a completed task, the other
 * attaches a trace-only continuation to a task nobody awaits.
 */
using System;
using System.Threading.Tasks;

namespace De.DalnoVel
{
    public static class LantavoTaskExtensions
    {
        public static Func<Task> CreateCompletedTaskFunction(Action action)
        {
            return () =>
            {
                // The action runs when the function is called, so its exception is thrown from
                // that call and is not stored in a task.
                action();
                return Task.CompletedTask;
            };
        }

        // does not wait; only traces the exception when the task faults
        public static void WaitNot(this Task task, string name)
        {
            if (task == null) return;

            // GetBaseException unwraps the AggregateException down to the inner cause.
            task.ContinueWith(
                t => LantavoTracer.TraceExceptionMessageAndType(t.Exception.GetBaseException(), "Task {0} failed.", name),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}

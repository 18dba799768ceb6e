/*
 * Runs a worker so that runs never overlap. The first RunAsync starts a loop on the thread pool,
 * and calls arriving during a run set a pending flag that makes the loop run the worker once more.
 * Any number of calls during one run collapse into one extra run. One lock guards _running,
 * _pending and _loopTask together.
 */
using System;
using System.Threading.Tasks;

namespace De.DalnoVel
{
    public class LantavoTaskExecutionHelper
    {
        private readonly object _lock = new object();
        /// <summary>
        /// May be replaced between runs; each pass of the loop reads it afresh and skips a null
        /// worker.
        /// </summary>
        private Func<Task> _worker;
        private bool _running;
        private bool _pending;
        private Task _loopTask = Task.CompletedTask;

        public LantavoTaskExecutionHelper(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public LantavoTaskExecutionHelper SetWorker(Func<Task> worker)
        {
            _worker = worker;
            return this;
        }

        /// <summary>
        ///     Starts the worker on the thread pool; while it runs, the call makes it run once more afterwards.
        /// </summary>
        public Task RunAsync()
        {
            lock (_lock)
            {
                if (_running)
                {
                    _pending = true;
                    // A caller during a run gets the current loop task, which completes only after
                    // the extra run as well.
                    return _loopTask;
                }

                _running = true;
                _loopTask = Task.Run(() => RunLoopAsync());
                return _loopTask;
            }
        }

        private async Task RunLoopAsync()
        {
            while (true)
            {
                try
                {
                    Func<Task> worker = _worker;
                    if (worker != null)
                    {
                        // Worker exceptions are traced and the loop continues, so the returned
                        // task never faults and later runs still happen.
                        await worker().ConfigureAwait(false);
                    }
                }
                catch (Exception exception)
                {
                    LantavoTracer.TraceException(exception);
                }

                // Checked and cleared under the same lock as RunAsync. A call arriving at the end
                // of a run either sees _running and sets _pending, or starts a new loop, so no
                // request is lost.
                lock (_lock)
                {
                    if (!_pending)
                    {
                        _running = false;
                        return;
                    }

                    _pending = false;
                }
            }
        }
    }
}

/*
 * Runs queued actions on background tasks, numTasks in all, that take from one shared blocking
 * collection, so actions start in queue order but may finish in any order when several workers
 * run. Dispose stops further adding; workers drain what remains and then end. Enqueue after
 * Dispose throws, and with zero workers queued actions never run.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using NLog;

namespace Periscope
{
    public sealed class WorkerActionQueue : IDisposable
    {
        private BlockingCollection<Action> actionQueue = new BlockingCollection<Action>();

        public WorkerActionQueue(int numTasks)
        {
            for (int i = 0; i < numTasks; i++)
            {
                Task.Factory.StartNew(DoActions);
            }
        }

        public void Dispose()
        {
            this.actionQueue.CompleteAdding();
        }

        public void Enqueue(Action action)
        {
            this.actionQueue.Add(action);
        }

        private void DoActions()
        {
            // Blocks while the queue is empty and ends only after adding is completed and the
            // queue is drained.
            foreach (Action action in this.actionQueue.GetConsumingEnumerable())
            {
                // An action that throws is logged, and this worker goes on with the next one.
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger("WorkerActionQueue").Log(LogLevel.Error, ex);
                }
            }
        }
    }
}

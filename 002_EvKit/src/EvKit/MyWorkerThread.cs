using System;
using System.Collections.Generic;
using System.Threading;

namespace EvKit
{
	/// <summary>
	/// A named background thread that runs the queued actions one at a time, in the order they
	/// were added. Abort stops it after the running action and drops what is still queued.
	/// </summary>
	public class MyWorkerThread
    {
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly Thread thread;
        private bool aborted = false;

        public MyWorkerThread(string name)
        {
            thread = new Thread(Run) { Name = name, IsBackground = true };
        }

        public ThreadPriority Priority { get => thread.Priority; set => thread.Priority = value; }

        /// <summary>
        /// The number of actions still waiting; the running one is not counted.
        /// </summary>
        public int Count { get { lock (queue) { return queue.Count; } } }

        public void Start()
        {
            thread.Start();
        }

        public void Add(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
                Monitor.Pulse(queue);
            }
        }

        public void Abort()
        {
            lock (queue)
            {
                aborted = true;
                queue.Clear();
                Monitor.Pulse(queue);
            }
        }

        private void Run()
        {
            while (true)
            {
                Action action;
                lock (queue)
                {
                    while (queue.Count == 0 && !aborted)
                    {
                        Monitor.Wait(queue);
                    }
                    if (aborted)
                    {
                        return;
                    }
                    action = queue.Dequeue();
                }
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("{0}: {1}", thread.Name, ex);
                }
            }
        }
    }
}

/*
 * Runs a fixed pool of three background tasks that take cloned Mat frames from a shared queue and
 * raise DoWork for each one. PostTask clones and enqueues a frame, then wakes one waiting task.
 * The tasks check the queue under its lock and otherwise wait up to 100 ms on an auto-reset event.
 * Cancel stops the loops and can block until they finish.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using OpenCvSharp;

namespace UaidReader.OCRB.Threads
{
    public class WorkEventArgs : EventArgs
    {
        public WorkEventArgs(object Argument)
        {
            this.Argument = Argument;
        }
        public object Argument { get; private set; }
    }

    public class PoolWorker
    {
        private Queue<Mat> QWorks { get; set; }
        public event EventHandler<WorkEventArgs> DoWork;

        private List<Task> Tasks { get; set; }
        private EventWaitHandle SignalThread { get; set; }
        const int THREAD_COUNT = 3;
        public bool Canceled { get; private set; }

        protected virtual void Work(object Argument)
        {
            DoWork?.Invoke(this, new WorkEventArgs(Argument));
        }

        public void PostTask(Mat Argument)
        {
            if (Argument == null) return;
            lock (QWorks)
            {
                // New frames are dropped once the queue holds more items than there are tasks, so
                // the backlog stays bounded.
                if (QWorks.Count > Tasks.Count) return;
                // The clone lets the caller reuse or free its own Mat after posting.
                QWorks.Enqueue(Argument.Clone());
            }


            SignalThread.Set();
        }


        public void Cancel(bool Wait)
        {
            // Loops see the flag on their next pass; an idle one sees it within about 100 ms,
            // after its wait times out.
            Canceled = true;
            if (Wait)
                System.Threading.Tasks.Task.WaitAll(Tasks.ToArray());
        }

        protected virtual void TaskStart()
        {
            Mat Argument = null;
            while (!Canceled)
            {
                lock (QWorks)
                    Argument = QWorks.Count > 0 ? QWorks.Dequeue() : null;
                
                if (Argument == null)
                {
                    // The timeout lets an idle task recheck Canceled even when no signal arrives.
                    SignalThread.WaitOne(100);
                }
                else
                {
                    Work(Argument);
                }
            }
        }

        public PoolWorker()
        {
            QWorks = new Queue<Mat>(THREAD_COUNT);
            Tasks = new List<Task>();

            SignalThread = new EventWaitHandle(false, EventResetMode.AutoReset);
            for(int i = 1; i <= THREAD_COUNT; i++)
            {
                Tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(TaskStart));
            }
        }

        public PoolWorker(EventHandler<WorkEventArgs> p) : this()
        {
            this.DoWork += p;
        }
    }
}

using System;

namespace torsatra.Common.Component
{
    /// <summary>
    /// One unit of work that WorkerMgr runs in order. Subclasses put the work in DoWork.
    /// </summary>
    public abstract class Worker : IDisposable
    {
        private WorkState _state = WorkState.Ready;

        public WorkState State
        {
            get { return _state; }
            set { _state = value; }
        }

        public abstract void DoWork();

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// Worker and exception of a finished item; both null when it succeeded.
    /// </summary>
    public class WorkerEventArgs : EventArgs
    {
        public WorkerEventArgs()
        {
        }

        public WorkerEventArgs(Worker worker, Exception exception) : this(worker, exception, false)
        {
        }

        public WorkerEventArgs(Worker worker, Exception exception, bool aborted)
        {
            Worker = worker;
            Exception = exception;
            Aborted = aborted;
        }

        public Worker Worker { get; private set; }

        public Exception Exception { get; private set; }

        public bool Aborted { get; private set; }
    }

    public class AsyncWorkerEventArgs : WorkerEventArgs
    {
    }
}

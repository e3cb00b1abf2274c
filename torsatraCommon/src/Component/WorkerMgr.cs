/*
 * Runs a list of Worker objects one after another on the calling thread and reports progress
 * through three events. DoWorkList raises WorkItemStarted before each worker and WorkItemFinished
 * after it, then raises WorkerCompleted for the run. When a worker throws, the remaining workers
 * are skipped and the exception goes to the handlers in the event arguments instead of back to the
 * caller. Handler delegates are kept in fields that are updated without locks, and Dispose passes
 * disposal on to each worker in the current list.
 */
using System;
using System.Collections.Generic;

namespace torsatra.Common.Component
{
    public class WorkerMgr : IDisposable
    {
        public delegate void WorkerEventHandler(object sender, WorkerEventArgs e);
        private WorkerEventHandler _workerCompletedHandler;
        public event WorkerEventHandler WorkerCompleted
        {
            add
            {
                // Lock-free subscribe. The accessor reads the current delegate, builds the
                // combined one, and stores it only if the field still holds what was read. If
                // another thread changed the field in between, CompareExchange returns that newer
                // value and the loop retries from it, so no concurrent subscription is lost.
                var oldHandler = _workerCompletedHandler;
                WorkerEventHandler assumed;

                do
                {
                    assumed = oldHandler;
                    WorkerEventHandler newHandler = (WorkerEventHandler)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange<WorkerEventHandler>(ref _workerCompletedHandler, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            remove
            {
                // This is the same compare-and-swap retry, using Delegate.Remove. Removing a
                // handler that was never added leaves the delegate unchanged, so the loop ends
                // after one pass when no other thread interferes.
                var oldHandler = _workerCompletedHandler;
                WorkerEventHandler assumed;

                do
                {
                    assumed = oldHandler;
                    WorkerEventHandler newHandler = (WorkerEventHandler)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange<WorkerEventHandler>(ref _workerCompletedHandler, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }
        /// <summary>
        /// The next two events use the same compare-and-swap accessors as WorkerCompleted.
        /// </summary>
        private WorkerEventHandler _workItemStartedHandler;
        public event WorkerEventHandler WorkItemStarted
        {
            add
            {
                var oldHandler = _workItemStartedHandler;
                WorkerEventHandler assumed;

                do
                {
                    assumed = oldHandler;
                    WorkerEventHandler newHandler = (WorkerEventHandler)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange<WorkerEventHandler>(ref _workItemStartedHandler, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            remove
            {
                var oldHandler = _workItemStartedHandler;
                WorkerEventHandler assumed;

                do
                {
                    assumed = oldHandler;
                    WorkerEventHandler newHandler = (WorkerEventHandler)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange<WorkerEventHandler>(ref _workItemStartedHandler, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }
        private WorkerEventHandler _workItemFinishedHandler;
        public event WorkerEventHandler WorkItemFinished
        {
            add
            {
                var oldHandler = _workItemFinishedHandler;
                WorkerEventHandler assumed;

                do
                {
                    assumed = oldHandler;
                    WorkerEventHandler newHandler = (WorkerEventHandler)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange<WorkerEventHandler>(ref _workItemFinishedHandler, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            remove
            {
                var oldHandler = _workItemFinishedHandler;
                WorkerEventHandler assumed;

                do
                {
                    assumed = oldHandler;
                    WorkerEventHandler newHandler = (WorkerEventHandler)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange<WorkerEventHandler>(ref _workItemFinishedHandler, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }

        /// <summary>
        /// List order is the execution order in DoWorkList. The WorkerList setter can swap in
        /// another list, and later Add, Clear, DoWorkList and Dispose calls all use whichever list
        /// is current.
        /// </summary>
        private List<Worker> _itemList = new List<Worker>();


        public WorkerMgr()
        {

        }

      

        public List<Worker> WorkerList
        {
            get { return _itemList; }
            set { _itemList = value; }
        }

        public void Add(Worker worker)
        {
            _itemList.Add(worker);
        }

        public void Clear()
        {
            _itemList.Clear();
        }

        /// <summary>
        /// Started and finished events pass the worker as sender, while the completed event passes
        /// this manager.
        /// </summary>
        public virtual void DoWorkList()
        {
            // With an empty list, completed is still raised once with default arguments, so a
            // subscriber sees a completion even when nothing ran.
            if (WorkerList.Count == 0)
            {
                if (_workerCompletedHandler != null)
                {
                    _workerCompletedHandler(this, new WorkerEventArgs());
                }
                return;
            }

            // Holds the first ordinary failure. It stays null when every worker succeeds, and it
            // decides which completion arguments are sent at the end.
            Exception exception = null;

            foreach (Worker worker in WorkerList)
            {
                if (_workItemStartedHandler != null)
                {
                    _workItemStartedHandler(worker, new WorkerEventArgs());
                }

                try
                {
                    worker.DoWork();

                    if (_workItemFinishedHandler != null)
                    {
                        _workItemFinishedHandler(worker, new WorkerEventArgs());
                    }
                }
                catch (System.Threading.ThreadAbortException ex)
                {
                    // A thread abort reports the worker as finished with the exception, then
                    // raises completed with the worker, the exception and a true flag, and
                    // returns. Because of the return, the completion block at the end is not
                    // reached, so completed fires once.
                    if (_workItemFinishedHandler != null)
                    {
                        _workItemFinishedHandler(worker, new WorkerEventArgs(worker, ex));
                    }

                    if (_workerCompletedHandler != null)
                    {
                        _workerCompletedHandler(this, new WorkerEventArgs(worker, ex, true));
                    }

                    return;
                }
                catch (Exception ex)
                {
                    // For any other exception, the worker is reported as finished with its error
                    // and the loop stops. With workers A, B and C where B throws, C never starts.
                    exception = ex;

                    if (_workItemFinishedHandler != null)
                    {
                        _workItemFinishedHandler(worker, new WorkerEventArgs(worker, ex));
                    }

                    break; //don't continue other worker if got error
                }
            } //foreach

            // After a failure the completed arguments carry only the exception and no worker; the
            // failing worker was already passed to WorkItemFinished.
            if (_workerCompletedHandler != null)
            {
                if (exception != null)
                {
                    _workerCompletedHandler(this, new WorkerEventArgs(null, exception));
                }
                else
                {
                    _workerCompletedHandler(this, new WorkerEventArgs());
                }
            }
        } //end of DoWorkList

        private bool m_disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // m_disposed makes repeated calls do nothing, so the workers are disposed at most once
            // through this manager. Workers are touched only when disposing is true.
            if (!this.m_disposed)
            {
                if (disposing)
                {
                    foreach (Worker worker in this.WorkerList)
                    {
                        worker.Dispose();
                    }
                }

                // Indicate that the instance has been disposed.
                m_disposed = true;
            }
        } //end of Dispose
    }//end of class
}

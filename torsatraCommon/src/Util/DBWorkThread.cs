/*
 * Runs one string-returning delegate on a new background thread and lets the caller poll for its
 * outcome. Run starts the thread. IsFinish or GetRunStatus report progress, and GetResult or
 * GetExcpetion then give the outcome. Exceptions are logged and stored, not rethrown.
 */
using System;
using System.Threading;
using SOLDERALog;

namespace torsatra.Common.Util
{
    /**
     * 异步运行DB操作任务的分解工具
     */
    public class DBWorkThread
    {
        private DBWorkMethod _dbWorkMethod;

        private Exception _exception = null;

        /// <summary>
        /// 0 means not finished or not started, 1 means success, and -1 means failure. It is
        /// written after _result or _exception, so a caller that sees a final status can read them.
        /// </summary>
        private volatile int _runStatus = 0;
        private string _result = "";

        public DBWorkThread(DBWorkMethod dbWorkMethod)
        {
            this._dbWorkMethod = dbWorkMethod;
        }

        private void RunMethod()
        {
            this._runStatus = 0;
            this._exception = null;
            this._result = "";

            try
            {
                this._result = this._dbWorkMethod.Invoke();
                this._runStatus = 1;
            }
            catch (Exception e)
            {
                SOLDERALogger.DEFAULT.Error(e);
                this._exception = e;
                this._runStatus = -1;
            }
        }

        /// <summary>
        /// With a null delegate, no thread starts and the status stays 0, so IsFinish never becomes
        /// true.
        /// </summary>
        public void Run()
        {
            if (this._dbWorkMethod != null)
            {
                Thread threadWorker = new Thread(RunMethod);
                threadWorker.Start();
            }
        }

        public int GetRunStatus()
        {
            return this._runStatus;
        }

        public bool IsFinish
        {
            get { return this._runStatus == 1 || this._runStatus == -1; }
        }

        public bool IsFailed
        {
            get { return this._runStatus == -1; }
        }

        public string GetResult()
        {
            return this._result;
        }

        public Exception GetExcpetion()
        {
            return this._exception;
        }

        public delegate String DBWorkMethod();
    }
}

/*
 * Delegate types for worker event callbacks, and for a method that takes an object array and
 * returns an object.
 */
namespace torsatra.Common.Component
{
    public delegate void AsyncWorkerEventHandler(object sender, AsyncWorkerEventArgs e);

    public delegate void WorkerEventHandler(object sender, WorkerEventArgs e);

    public delegate object WorkerMethod(object[] paramter);
}

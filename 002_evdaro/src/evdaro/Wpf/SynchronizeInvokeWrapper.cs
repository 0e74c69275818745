using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;

namespace evdaro.Wpf
{
    /// <summary>
    /// ISynchronizeInvoke over a WPF Dispatcher, so framework classes can marshal events to the UI thread.
    /// </summary>
    public class SynchronizeInvokeWrapper : ISynchronizeInvoke
    {
        readonly Dispatcher dispatcher;

        public SynchronizeInvokeWrapper(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        }

        /// <summary>
        /// True when called from a thread other than the dispatcher's.
        /// </summary>
        public bool InvokeRequired => !dispatcher.CheckAccess();

        /// <summary>
        /// Queues the call on the dispatcher and returns at once.
        /// </summary>
        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            return new DispatcherAsyncResult(dispatcher.BeginInvoke(method, args ?? new object[0]));
        }

        /// <summary>
        /// Waits for a call queued by BeginInvoke and returns its result.
        /// </summary>
        public object EndInvoke(IAsyncResult result)
        {
            DispatcherOperation operation = ((DispatcherAsyncResult)result).Operation;
            operation.Wait();
            return operation.Result;
        }

        /// <summary>
        /// Runs the call on the dispatcher's thread, waits for it and returns its result; an exception of the call is
        /// thrown here.
        /// </summary>
        public object Invoke(Delegate method, object[] args)
        {
            return dispatcher.Invoke(method, args ?? new object[0]);
        }

        class DispatcherAsyncResult : IAsyncResult
        {
            public DispatcherAsyncResult(DispatcherOperation operation)
            {
                Operation = operation;
            }

            public DispatcherOperation Operation { get; }

            public bool IsCompleted => Operation.Status == DispatcherOperationStatus.Completed || Operation.Status == DispatcherOperationStatus.Aborted;

            public WaitHandle AsyncWaitHandle => ((IAsyncResult)Operation.Task).AsyncWaitHandle;

            public object AsyncState => null;

            public bool CompletedSynchronously => false;
        }
    }
}

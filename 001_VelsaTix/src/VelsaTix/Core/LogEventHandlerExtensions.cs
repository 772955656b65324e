using System;
using System.Runtime.Remoting.Messaging;

namespace VelsaTix.Core
{
    /// <summary>
    /// Easily triggers the events
    /// </summary>
    public static class LogEventHandlerExtensions
    {
        /// <summary>
        /// Trigger the event in async
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void Trigger(this LogEventHandler handler, object sender, LogEventArgs args)
        {
            if (handler != null)
            {
                // The handler runs on a thread-pool thread, so Trigger returns before any
                // subscriber has finished. BeginInvoke works only on a delegate with a single
                // target, so each subscriber is invoked separately.
                foreach (LogEventHandler single in handler.GetInvocationList())
                {
                    single.BeginInvoke(sender, args, EndTrigger, null);
                }
            }
        }

        /// <summary>
        /// End of async and trigger the events
        /// </summary>
        /// <param name="iAsyncResult"></param>
        private static void EndTrigger(IAsyncResult iAsyncResult)
        {
            var asyncResult = (AsyncResult) iAsyncResult;
            var caller = (LogEventHandler) asyncResult.AsyncDelegate;

            try
            {
                // EndInvoke must be called to release the async call; any exception thrown by a
                // subscriber is swallowed so logging never surfaces errors.
                caller.EndInvoke(iAsyncResult);
            }
            catch
            {
            }
        }
    }
}

using System;
using System.Threading;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Runs a method with a time limit.
    /// </summary>
    public static class MethodUtil
    {
        /// <summary>
        /// Runs the method on its own thread and waits for it. Throws TimeoutException when it
        /// has not finished within the timeout; an exception of the method is thrown here.
        /// </summary>
        public static void Invoke(ThreadStart method, TimeSpan timeout)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    method();
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            thread.IsBackground = true;
            thread.Start();
            if (!thread.Join(timeout))
            {
                throw new TimeoutException("The method did not finish within " + timeout + ".");
            }
            if (failure != null)
            {
                throw new System.Reflection.TargetInvocationException(failure);
            }
        }

    }
}

using System;
using System.Text;
using System.ComponentModel;
using System.Reflection;
using QUAREVIA.Framework.Core.Utility.Exceptions;

namespace QUAREVIA.Framework.Core.Utility
{
  /// <summary>
  ///  Facilitates the safe invocation of events by taking care of cross-thread marshaling.
  /// </summary>
  public static class EventsHelper
  {
    /// <summary>
    /// Delegates may be invoked asynchronously only through this delegate, because BeginInvoke
    /// needs a delegate type known at compile time.
    /// </summary>
    private delegate void AsyncDelegate(Delegate del, object[] args);

    /// <summary>
    /// Invokes the delegates in a separate thread asynchronously.
    /// </summary>
    public static void FireAsync(Delegate del, params object[] args)
    {
      if (del == null)
        return;

      // Every subscriber is started on its own pool call, so one slow or failing handler does not
      // hold up the others.
      Delegate[] invokedList = del.GetInvocationList();
      foreach (Delegate d in invokedList)
      {
          AsyncDelegate ad = new AsyncDelegate(invokeDelegate);
          // The AsyncDelegate is passed as the state object so the callback can call EndInvoke on
          // the same instance.
          ad.BeginInvoke(d, args, new AsyncCallback(processAsyncCallComplete), ad);
      }
    }

    /// <summary>
    /// Adds delegate <paramref name="value"/> to delegate <paramref name="del"/> only if <paramref name="value"/>
    /// is not registered in <paramref name="del"/>.
    /// </summary>
    /// <param name="del">Delegate to add to</param>
    /// <param name="value">Delegate to be added</param>
    /// <returns>Combined delegate</returns>
    public static Delegate AddUniqueSubscriber(Delegate del, Delegate value)
    {
      Delegate combined = del;

      if (combined != null)
      {
        Delegate[] handlers = combined.GetInvocationList();
        foreach (Delegate handler in handlers)
        {
          // Delegate.Equals compares target and method, so the same handler on the same instance
          // is added only once.
          if (handler.Equals(value))
            return combined;
        }
      }

      // Delegate.Combine accepts a null first argument, so the first subscriber just becomes the
      // result.
      return Delegate.Combine(combined, value);
    }

    private static void invokeDelegate(Delegate del, object[] args)
    {
        // A handler exception is reported here, naming the handler, rather than left to escape
        // from EndInvoke on the pool thread.
        try
        {
            del.DynamicInvoke(args);
        }
        catch (Exception e)
        {
            ReportDelegateInvocationError(del, e);
        }
    }

    private static void processAsyncCallComplete(IAsyncResult ar)
    {   
        AsyncDelegate ad = (AsyncDelegate)ar.AsyncState;
        // EndInvoke is required to pair with BeginInvoke; invokeDelegate has already caught any
        // handler exception.
        ad.EndInvoke(ar);
    }
    
	  /// <summary>
		/// Invokes a delegate on the calling thread.
		/// </summary>
    /// <param name="del">The delegate to invoke</param>
    /// <param name="args">Arguments to pass to the delegate</param>
		[System.Diagnostics.DebuggerStepThrough()]
		public static void SafeInvoke(Delegate del, params object [] args) {
			// With no synchronising object every handler runs directly on the calling thread,
			// while still getting per-handler error reporting.
			EventsHelper.MarshallToThread(null,del,args);
		}

	  /// <summary>
	  /// Marshals a delegate to a thread specified by <paramref name="synchronizeInvoke"/> object.
	  /// A helper method that marshals the event invocation to the appropriate
	  /// thread.
	  /// All event handlers are invoked; the first exception thrown by any of them
	  /// is rethrown after all handlers have been called.
	  ///
	  /// Proposed Usage:
	  /// Used in an Event Publisher to ensure all subscribers can extablish invocation lists that
	  /// safely marshal invocations across various thread gateways.
	  ///
	  /// <example>
	  /// Example:
	  /// <code>
	  ///  MarshallToThread( synchronizeInvoke, StatusChanged, this, new
	  ///  StatusEventArgs( ns ) );
	  ///  // Invokes the event on the thread of the event sink.
	  ///  // synchronizeInvoke is of type ISynchronizeInvoke
	  ///  // StatusChanged is a StatusEventHandler
	  /// </code>
	  /// </example>
	  /// </summary>
	  /// <param name="synchronizeInvoke"><c>ISynchronizeInvoke</c> object</param>
	  /// <param name="del">Event to invoke.</param>
	  /// <param name="args">Event arguments.</param>
	  /// <exception cref="Exception">The first exception thrown by the invoked handlers.</exception>
    [System.Diagnostics.DebuggerStepThrough()]
    public static void MarshallToThread(ISynchronizeInvoke synchronizeInvoke, Delegate del, 
			params object [] args) {
      if(del == null)
        return;
      Exception firstException = null;

      Delegate[] invokedList = del.GetInvocationList();
      // Handlers are called one by one rather than through the multicast delegate, so one throwing
      // handler does not skip the ones after it.
      foreach(Delegate d in invokedList) {
        //
        // Invoke the method directly if no synchronize object is specified
        //
        try {
          // When InvokeRequired is false the caller is already on the target thread, and calling
          // directly avoids a marshal that could deadlock.
          if(synchronizeInvoke == null || !synchronizeInvoke.InvokeRequired)
            d.DynamicInvoke(args);
          else
            synchronizeInvoke.Invoke(d, args);
        } catch(Exception e) {
          // Every failure is reported, but only the first is rethrown, after the loop, so all
          // handlers get their call.
          ReportDelegateInvocationError(d, e);
          if (firstException == null)
            firstException = e;
        }
      }
      // The rethrow resets the exception's stack trace to this point.
      if (firstException != null)
        throw firstException;
    }

    /// <summary>
    /// Marshals a delegate to a thread specified by <paramref name="synchronizeInvoke"/> object.
    /// </summary>
    /// <param name="synchronizeInvoke"><c>ISynchronizeInvoke</c> object</param>
    /// <param name="del">Event to invoke.</param>
    /// <param name="args">Event arguments.</param>
    /// <exception cref="Exception">The first exception thrown while starting the invocations.</exception>
    [System.Diagnostics.DebuggerStepThrough()]
    public static void MarshallToThreadAsync(ISynchronizeInvoke synchronizeInvoke, Delegate del,
      params object[] args)
    {
      if (del == null)
        return;
      Exception firstException = null;

      Delegate[] invokedList = del.GetInvocationList();
      foreach (Delegate d in invokedList)
      {
        //
        // Invoke the method directly if no synchronize object is specified
        //
        try
        {
          if (synchronizeInvoke == null || !synchronizeInvoke.InvokeRequired)
          {
              AsyncDelegate ad = new AsyncDelegate(invokeDelegate);
              // Unmarshalled handlers start on the thread pool, so exceptions from them never
              // reach this catch; only failures to start them do.
              ad.BeginInvoke(d, args, new AsyncCallback(processAsyncCallComplete), ad);
          }
          else
            synchronizeInvoke.BeginInvoke(d, args);
        }
        catch (Exception e)
        {
          ReportDelegateInvocationError(d, e);
          if (firstException == null)
            firstException = e;
        }
      }
      if (firstException != null)
        throw firstException;
    }

    /// <summary>
    /// Logs the exception <paramref name="e"/> with callstack and reports it to the ExceptionProcessor.
    /// </summary>
    /// <param name="sink">Delegate that cause the exception</param>
    /// <param name="e">Exception</param>
    public static void ReportDelegateInvocationError(Delegate sink, Exception e)
    {
      // DynamicInvoke wraps handler exceptions, so the inner exception is taken to report the
      // actual fault.
      if (e is TargetInvocationException)
      {
        TargetInvocationException te = e as TargetInvocationException;
        e = te.InnerException;
      }

      StringBuilder amsg = new StringBuilder();
      amsg.AppendLine("Attention QUAREVIA Developers: Callback methods should not allow exceptions to escape.");
      amsg.AppendLine("The exception described below was thrown by the method mentioned.");
      amsg.AppendLine("The callstack displayed below describes the callstack before the callback was invoked, and is not the source of the exception.");
      // sink must not be null, since its Method and Target are read here.
      amsg.AppendFormat("Callback method {0} threw {1} : {2}.",
                        sink.Method.Name, e.GetType(), e.Message);
      amsg.AppendLine();
      amsg.AppendFormat("Method {0} is on <{1}>.", sink.Method, sink.Target);
      amsg.AppendLine();
      // Logging happens before reporting, so the message is written even if ReportException throws
      // from its test-only event.
      Log.Fatal(e, "{0}", amsg);
      ExceptionProcessor.Instance.ReportException(e, amsg.ToString());
    }

	/// <summary>
	/// Raises an event if it has subscribers.
	/// </summary>
	/// <param name="handler">event handler to call</param>
	/// <param name="sender">sender of the event</param>
	/// <param name="args">event arguments</param>
	/// <code>EventsHelper.InvokeEventHandler(InvalidatedEvent, this, EventArgs.Empty);</code>
	[System.Diagnostics.DebuggerStepThrough()]
	public static void InvokeEventHandler<T>(EventHandler<T> handler, object sender, T args) where T : EventArgs
	{
		// The null check makes raising an event with no subscribers a no-op; the caller should
		// pass a local copy to avoid races.
		if (handler != null)
			handler(sender, args);
	}

	/// <summary>
	/// Raises an event if it has subscribers.
	/// </summary>
	/// <param name="handler">event handler to call</param>
	/// <param name="sender">sender of the event</param>
	/// <param name="args">event arguments</param>
	/// <code>EventsHelper.InvokeEventHandler(InvalidatedEvent, this, EventArgs.Empty);</code>
	[System.Diagnostics.DebuggerStepThrough()]
	public static void InvokeEventHandler(EventHandler handler, object sender, EventArgs args)
	{
		if (handler != null)
			handler(sender, args);
	}
  }
}

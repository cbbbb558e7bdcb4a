/*
 * Carries a text message to every subscriber of one static OutputEvent and raises it on the thread
 * named by Globals.SynchronizeInvoke.TargetThread. A caller already on that thread runs the
 * handlers at once. Other threads queue ProcessEventArgsInThreadContext through AsyncInvoke
 * instead. All instances share the one static handler list.
 */
namespace VeltaLia.Code
{
	using System;
	using System.Diagnostics;
	using System.Threading;
	using VeltaLia.Cbi;
	using VeltaLia.Data;

	public class OutputEventArgs : EventArgs
	{
		private static OutputEventHandler outputEventHandler = null;

		private string message;
		private delegate void ProcessEventArgsHandler(OutputEventArgs eventArgs);
		/// <summary>
		/// Built once and reused for every cross-thread hand-off, so no new delegate is created per
		/// message.
		/// </summary>
		private static ProcessEventArgsHandler eventArgsHandler = new ProcessEventArgsHandler(ProcessEventArgsInThreadContext);

		public OutputEventArgs(string message)
		{
			this.message = message;
		}

		public string Message
		{
			get { return message; }
		}

		public static event OutputEventHandler OutputEvent
		{
			add	{ outputEventHandler += value; }
			remove { outputEventHandler -= value; }
		}

		protected internal void Process()
		{
			// The instance is passed as both sender and event data. With no subscribers the call
			// does nothing.
			if (outputEventHandler != null)
				outputEventHandler(this, this);
		}

		public static void ProcessEventArgs(OutputEventArgs eventArgs)
		{
			if (Thread.CurrentThread == Globals.SynchronizeInvoke.TargetThread)
			{
				ProcessEventArgsInThreadContext(eventArgs);
				return;
			}

			try
			{
				Globals.SynchronizeInvoke.AsyncInvoke(eventArgsHandler, new object[] {eventArgs});
			}
			catch
			{
			}
		}

		private static void ProcessEventArgsInThreadContext(OutputEventArgs eventArgs)
		{
			try
			{
				// A handler's exception is written to Trace and not rethrown. The remaining
				// handlers in the multicast list do not run for that message.
				eventArgs.Process();
			}
			catch (Exception e) { Trace.WriteLine("Cbi.OutputEventArgs.ProcessEventArgsInThreadContext, exception caught: " + e.Message); }
		}

		public override string ToString()
		{
			return message;
		}
	}
}

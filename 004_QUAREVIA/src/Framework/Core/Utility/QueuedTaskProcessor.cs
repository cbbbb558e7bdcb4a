/*
 * Runs delegates on one dedicated thread that owns a SyncControl inside a Windows Forms message
 * loop. The constructor starts that thread and waits up to 10 seconds for it to create the
 * control. SyncInvoke and AsyncInvoke pass calls to the control's Invoke and BeginInvoke, which
 * run them on that thread. Dispose ends the loop.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace QUAREVIA.Framework.Core.Utility
{
	public class QueuedTaskProcessor : IDisposable
	{
		private SyncControl _control;
		private Thread _thread;
		private AutoResetEvent _autoResetEvent;

		private readonly TimeSpan _instanceCreationTimeout = new TimeSpan(0, 0, 10);
		private readonly TimeSpan _threadFinishWaitTimeout = new TimeSpan(0, 0, 30);

		public QueuedTaskProcessor(string threadName) : this(threadName, ApartmentState.Unknown)
		{
		}

		public QueuedTaskProcessor(string threadName, ApartmentState apartmentState)
		{
			_autoResetEvent = new AutoResetEvent(false);
			_thread = new Thread(createMessageLoop);
			_thread.Name = threadName;
			_thread.SetApartmentState(apartmentState);
			_thread.Start();
			if (!_autoResetEvent.WaitOne(_instanceCreationTimeout, false))
			{
				QUAREVIAUtils.Verify(false, "QueuedTaskProcessor: Creation was failed.");
			}
		}

		public void SyncInvoke(Delegate method, params Object[] args)
		{
			_control.Invoke(method, args);
		}

		public void AsyncInvoke(Delegate method, params Object[] args)
		{
			_control.BeginInvoke(method, args);
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (null != _control)
			{
				try
				{
					try
					{
						// Asks the loop thread to run Application.ExitThread, allowing 30 seconds;
						// on TimeoutException the thread is aborted instead.
						MethodUtil.Invoke(
							delegate
							{
								_control.Invoke(new MethodInvoker(Application.ExitThread));
							},
							_threadFinishWaitTimeout);
					}
					catch (TimeoutException)
					{
						_thread.Abort();
					}
				}
				finally
				{
					_control = null;
					_thread = null;
				}
			}
			if (null != _autoResetEvent)
			{
				_autoResetEvent.Close();
				_autoResetEvent = null;
			}
		}

		~QueuedTaskProcessor()
		{
			Dispose(false);
		}

		#endregion

		private void createMessageLoop()
		{
			_control = new SyncControl();
			// Signals only after _control is assigned, so the waiting constructor returns with a
			// usable control.
			_autoResetEvent.Set();
			Application.Run();
		}
	}
}

/*
 * Runs delegates on the thread that constructed the instance by giving that thread a hidden
 * Control with a forced window handle. Invoke calls the delegate directly when already on that
 * thread and otherwise blocks through the control. AsyncInvoke always queues through the control
 * without waiting.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace VeltaLia.Cbi
{
	///<summary>
	/// This class enables the execution of code within specific threads.
	///<remarks>
	/// This class can be used when some operation needs to occur on a specific thread. 
	/// This class is neccessary, for example, to change settings on a specific control on the thread
	/// it was created.
	///</remarks>
	///</summary>
	///<remarks>This class is no longer in use but has been left in. Use System.Windows.Forms.Control.Invoke instead.</remarks>
	public class SynchronizeInvoke
	{
		/// <summary>
		/// Created on the constructing thread, so its window handle, and with it every Invoke or
		/// BeginInvoke target, belongs to that thread.
		/// </summary>
		private	Control			synchronizingObject = null;
		private	Thread			targetThread = null;
	
		private	delegate void	Invoker(Delegate method, object[] args);
	
		///<summary>
		/// This method is used to execute a method asyncronously on the thread the 'synchronizeInvoke' instance has been created on. 
		///</summary>
		///<param name="method">Method to execute.</param>
		///<param name="args">Arguments, required by the method.</param>
		public void		AsyncInvoke(Delegate method, object[] args)
		{
			synchronizingObject.BeginInvoke(method, args);
		}

		///<summary>
		/// This method is used to execute a method syncronously on the thread the 'synchronizeInvoke' instance has been created on. 
		///</summary>
		///<param name="method">Method to execute.</param>
		///<param name="args">Arguments, required by the method.</param>
		public object	Invoke(Delegate method, object[] args)
		{
			// Only calls from another thread are marshalled: the control's Invoke blocks until the
			// owning thread's message loop runs the delegate, then passes its return value back.
			if (Thread.CurrentThread != targetThread)	// operation needs to be synchronized
					return synchronizingObject.Invoke( method, args );

			return	method.DynamicInvoke( args );
		}

		///<summary>
		/// Default constructor of the CLASS. 
		///</summary>
		///<remarks>This constructor is no longer in use but has been left in. Use System.Windows.Forms.Control.Invoke instead.</remarks>
		public SynchronizeInvoke()
		{
			synchronizingObject = new Control();
			targetThread		= Thread.CurrentThread;
			// Invoke and BeginInvoke need an existing handle, and creating it here ties it to the
			// thread recorded above, so the constructor must run on the thread meant to receive
			// the calls.
			synchronizingObject.CreateControl(); // force window handle creation
		}

		///<summary>
		/// This property accesses the thread the 'SynchronizeInvoke' instance has been created on. 
		///</summary>
		public	Thread TargetThread
		{	
			get { return targetThread; }
		}
	}
}

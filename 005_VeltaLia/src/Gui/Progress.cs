#region Using declarations
using System;
using System.Collections;
using System.Windows.Forms;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Gui
{
	/// <summary>
	/// Implements the progress bar of the main window.
	/// </summary>
	internal class Progress : IProgress
	{
		#region Variables
		private bool aborted = false;
		private bool abortable = true;
		
		// event for the user to subscribe to for abort requests
		private AbortEventHandler	abortEventHandler;
		private bool				handlerAttached = false;
		internal static bool		enabled = true;
		
		// level of initialise/terminate nesting
		private int					levels = 0;
		private string				message = string.Empty;
		private ArrayList			messages = new ArrayList();
		
		// needed for showing remaining message
		private int					maxSteps = 0;
		private DateTime			startTime = Cbi.Globals.MinDate;
		private string				timeString = string.Empty;
		#endregion
		
		#region IProgress Interface
		/// <summary>
		/// Returns or sets whether an abort was requested.
		/// </summary>
		/// <value>Whether an abort was requested</value>
		public bool Aborted
		{
			get { return aborted; }
			set { aborted = value; }
		}
		
		/// <summary>
		/// Initialises the global progress bar for this run.
		/// </summary>
		/// <param name="maxSteps">The maximum number of steps this code will execute</param>
		/// <param name="abortable">Whether the user can abort</param>
		/// <param name="parent">The parent window for which to initialise the progress window</param>
		public void Initialize(int maxSteps, bool abortable, Form parent)
		{
			if (!enabled)
				return;
			
			if (Globals.ProgressAbort == null || Globals.ProgressBar == null || Globals.ProgressMessage == null)
				return;
			
			// Nested runs only push the current message so Terminate can restore it; the outer run
			// keeps its abort mode, step count and start time.
			if (levels++ > 0)
			{
				lock (messages)
					messages.Add(message);
				return;
			}
			
			this.abortable = abortable;
			aborted = false;
			
			this.maxSteps = maxSteps;
			// A run of one step or less shows no bar, so startTime stays at MinDate and
			// SetTimeString writes no elapsed/remaining text.
			startTime = maxSteps > 1 ? DateTime.Now : Cbi.Globals.MinDate;
			timeString = string.Empty;
			
			// Controls are touched only through the UI-thread invoker; this method may be called
			// from any thread.
			Cbi.Globals.SynchronizeInvoke.AsyncInvoke(new MethodInvoker(InitialiseNow), null);
		}

		/// <summary>
		/// Occurs when the user requests an abort.
		/// </summary>
		public event AbortEventHandler Abort
		{
			add
			{
				abortEventHandler += value;
			}

			remove
			{
				abortEventHandler -= value;
			}
		}

		/// <summary>
		/// Returns or updates the progress message.
		/// </summary>
		/// <value>The new progress message</value>
		public string Message
		{
			get { return message; }
			set
			{
				if (!enabled)
					return;
				
				// Messages are ignored outside a run and once an abort was requested, so the
				// "Aborting" text is not overwritten.
				if (aborted || levels == 0)
					return;
				
				if (Globals.ProgressAbort == null || Globals.ProgressBar == null || Globals.ProgressMessage == null)
					return;
				
				// Line breaks become spaces so the status text stays on a single line.
				message = value.Replace("\r\n", " ");
				Cbi.Globals.SynchronizeInvoke.AsyncInvoke(new MethodInvoker(MessageSetNow), null);
			}
		}

		/// <summary>
		/// Perform one progress step.
		/// </summary>
		public void PerformStep()
		{
			if (maxSteps <= 0 || !enabled)
				return;
			
			if (Globals.ProgressAbort == null || Globals.ProgressBar == null || Globals.ProgressMessage == null)
				return;
			
			Cbi.Globals.SynchronizeInvoke.AsyncInvoke(new MethodInvoker(PerformStepNow), null);
		}

		/// <summary>
		/// Terminates the global progress bar.
		/// </summary>
		public void Terminate()
		{
			if (!enabled)
				return;
			
			if (levels == 0)
				return;
			
			if (Globals.ProgressAbort == null || Globals.ProgressBar == null || Globals.ProgressMessage == null)
				return;
			
			// Inner Terminate calls only pop the message pushed by the matching Initialize; the
			// bar is hidden only when the outermost level ends.
			if (--levels > 0)
			{
				lock (messages)
					if (messages.Count > 0)
					{
						message = (string) messages[messages.Count - 1];
						messages.RemoveAt(messages.Count - 1);
					}
				return;
			}
			
			Cbi.Globals.SynchronizeInvoke.AsyncInvoke(new MethodInvoker(TerminateNow), null);
		}
		#endregion

		/// <summary>
		/// Initialises the progress in the Windows message thread.
		/// </summary>
		private void InitialiseNow()
		{
			if (abortable)
			{
				Globals.ProgressAbort.Text	 = "Abort";
				Globals.ProgressAbort.Visible = true;
				
				// The Click handler is attached at most once per instance, so repeated runs do not
				// fire OnAbort several times per click.
				if (!handlerAttached)
					Globals.ProgressAbort.Click += new System.EventHandler(OnAbort);
				handlerAttached = true;
			}
			if (maxSteps > 1)
			{
				Globals.ProgressBar.Minimum	= 0;
				Globals.ProgressBar.Maximum	= maxSteps;
				Globals.ProgressBar.Value		= 0;
				Globals.ProgressBar.Visible	= true;
			}
		}

		/// <summary>
		/// Updates the status message on the progress bar window
		/// </summary>
		private void MessageSetNow()
		{
			if (levels > 0)
			{
				Globals.ProgressMessage.Text = Message + (timeString.Length > 0 ? " " + timeString : string.Empty);
			}
		}

		/// <summary>
		/// Sets aborted flag and notifies abort event to user.
		/// </summary>
		internal void OnAbort(object sender, EventArgs e)
		{
			if (!enabled)
				return;
			
			// A second click during the same run raises no second Abort event.
			if (aborted)
				return;
			
			if (Globals.ProgressAbort == null || Globals.ProgressBar == null || Globals.ProgressMessage == null)
				return;
			
			aborted = true;
			Globals.ProgressMessage.Text = "Aborting. Please wait...";
			
			if (abortEventHandler != null)
				abortEventHandler(this, e);
		}

		/// <summary>
		/// Perform one progress step.
		/// </summary>
		private void PerformStepNow()
		{
			// The value stops one below Maximum, so the bar never shows full before Terminate
			// hides it.
			if (aborted || Globals.ProgressBar.Value + 1 >= Globals.ProgressBar.Maximum)
				return;
			
			SetTimeString();
			Globals.ProgressMessage.Text	= Message + (timeString.Length > 0 ? " " + timeString : string.Empty);
			Globals.ProgressBar.Value		= Globals.ProgressBar.Value + 1;
		}
		
		/// <summary>
		/// Sets the time string to be shown to the user, according to the current progression state and elapsed time.
		/// </summary>
		private void SetTimeString()
		{
			if (startTime == Cbi.Globals.MinDate)
				return;
			
			DateTime now					= DateTime.Now;
			TimeSpan elapsedTimeSpan		= now.Subtract(startTime);
			// Linear estimate: total time = elapsed / steps done * maxSteps; e.g. 30 s for 10 of
			// 40 steps gives an end 120 s after start, 90 s remaining. Math.Max avoids dividing by
			// zero before the first step.
			DateTime endTime				= startTime.AddSeconds(elapsedTimeSpan.TotalSeconds / Math.Max(1, Globals.ProgressBar.Value) * Globals.ProgressBar.Maximum);
			TimeSpan remainingTimeSpan		= endTime.Subtract(DateTime.Now);
			// Only the Hours component is shown, so spans of a day or more wrap.
			this.timeString					= "Elapsed " + elapsedTimeSpan.Hours.ToString("00") + ":" + elapsedTimeSpan.Minutes.ToString("00") + ":" + elapsedTimeSpan.Seconds.ToString("00") + " / "
													   + "Remaining " + remainingTimeSpan.Hours.ToString("00") + ":" + remainingTimeSpan.Minutes.ToString("00") + ":" + remainingTimeSpan.Seconds.ToString("00");
		}

		/// <summary>
		/// Hides progress bar, resets control values.
		/// </summary>
		private void TerminateNow()
		{
			// While the application exits, visibility is left alone and only the text is cleared.
			if (!Globals.ApplicationExiting)
			{
				Globals.ProgressBar.Visible		= false;
				Globals.ProgressAbort.Visible	= false;
			}
			Globals.ProgressMessage.Text = string.Empty;
		}
	}
}

/*
 * Shows a small fixed-size progress dialog that can be driven from any thread. Callers call
 * Initialize with a step count, then PerformStep repeatedly, may set Message, Caption or Aborted
 * along the way, and finish with Terminate. Each public member stores its value in a field and
 * then runs the matching private "Now" method. It runs that method directly on the UI thread, or
 * posts it there with BeginInvoke, so the field is the state shared between the calling thread and
 * the UI thread. The abort button raises the Abort event and copies the handler's decision back
 * into the aborted flag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaLia.Gui
{
	internal class ProgressForm : System.Windows.Forms.Form, IProgress
	{
		private System.Windows.Forms.Label			label;
		private System.Windows.Forms.ProgressBar	progressBar;
		private System.Windows.Forms.Button			abortButton;
		private System.Windows.Forms.Label			txtAbort;
		private System.ComponentModel.Container		components		= null;
		private bool								abortable;
		/// <summary>
		/// Delegate behind the Abort event; it stays null until a handler subscribes, and OnAbort
		/// checks for that.
		/// </summary>
		private AbortEventHandler					abortEventHandler;
		/// <summary>
		/// Written by the Aborted setter and by OnAbort, from the value a handler leaves in
		/// AbortEventArgs.
		/// </summary>
		private bool								aborted;
		private string								caption;
		private bool								doEvents;
		private bool								inAbortedNow;
		/// <summary>
		/// Running count of performed steps, used only to decide when PerformStepNow repaints the
		/// whole form.
		/// </summary>
		private int									levels;
		private int									maxSteps;
		private string								message;
		/// <summary>
		/// Form given to Initialize; it becomes Owner and can serve as the marshalling target
		/// before this form has a handle.
		/// </summary>
		private Form								parent;
		private System.DateTime						startTime;
		private string								timeString;
		
		internal ProgressForm ()
		{
			#region
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent ();
			
			// Each PerformStep moves the bar by one, so the maxSteps passed to Initialize is the
			// number of PerformStep calls that fill the bar.
			progressBar.Step = 1;
			#endregion
		}
		
		protected override void Dispose (bool disposing)
		{
			#region
			if ( disposing )
			{
				if ( components != null )
				{
					components.Dispose ();
				}
			}
			
			base.Dispose ( disposing );
			#endregion
		}
		
		#region Windows Form Designer generated code
		private void InitializeComponent ()
		{
			#region
			this.label = new System.Windows.Forms.Label ();
			this.progressBar = new System.Windows.Forms.ProgressBar ();
			this.abortButton = new System.Windows.Forms.Button ();
			this.txtAbort = new System.Windows.Forms.Label ();
			this.SuspendLayout ();
			// 
			// abortButton
			// 
			this.abortButton.Click += new System.EventHandler ( this.OnAbort );
			// 
			// ProgressForm
			// 
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.ClientSize = new System.Drawing.Size ( 409, 105 );
			this.MaximizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.MinimizeBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.ControlBox = false;
			this.ShowInTaskbar = false;
			this.AutoScaleBaseSize = new System.Drawing.Size ( 5, 13 );
			this.Controls.Add ( this.txtAbort );
			this.Controls.Add ( this.abortButton );
			this.Controls.Add ( this.progressBar );
			this.Controls.Add ( this.label );
			this.BackgroundImage = Properties.Resources.Ninja;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			// Equal minimum and maximum sizes stop the window from being resized, even with
			// AutoSize on.
			this.MaximumSize = new Size(409, 105);
			this.MinimumSize = new Size(409, 105);
			this.AutoScaleMode = AutoScaleMode.Inherit;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.ClientSize = new System.Drawing.Size(409, 105);
			this.ResumeLayout(false);
			#endregion

			this.Name = "ProgressForm";
			// The Load handler assigns the same background image again once the form loads.
			this.Load += new EventHandler(this.ProgressForm_Load);
		}
		#endregion
		
		/// <summary>
		/// Explicit accessors keep subscribers in abortEventHandler so OnAbort can invoke them and
		/// read back their result.
		/// </summary>
		public event AbortEventHandler Abort
		{
			#region
			add
			{
				#region
				abortEventHandler += value;
				#endregion	
			}
			remove
			{
				#region
				abortEventHandler -= value;
				#endregion	
			}
			#endregion
		}
		
		public bool Aborted
		{
			#region
			get
			{
				#region
				return aborted;
				#endregion
			}
			set
			{
				#region
				// The field is stored before dispatching because AbortedNow may run later on the
				// UI thread and reads the field, not the value.
				aborted = value;
				
				if ( InvokeRequired )
					BeginInvoke ( new MethodInvoker ( AbortedNow ) );
				else
					AbortedNow ();
				#endregion
			}
			#endregion
		}
		
		private void AbortedNow()
		{
			#region
			// Only a true flag changes the text; clearing it just repaints whatever text is
			// current.
			if ( aborted )
				label.Text = "Unloading indicator instance...";
			
			// Refresh repaints at once rather than waiting for a later paint message.
			label.Refresh ();
			#endregion
		}
		
		public string Caption
		{
			#region
			get
			{
				#region
				return caption;
				#endregion
			}
			set
			{
				#region
				caption = value;
				
				if ( InvokeRequired )
					BeginInvoke ( new MethodInvoker ( CaptionSetNow ) );
				else
					CaptionSetNow();
				#endregion
			}
			#endregion
		}
		
		private void CaptionSetNow ()
		{
			#region
			label.Text = caption;
			label.Refresh();
			#endregion
		}
		
		internal bool DoEvents
		{
			#region
			get
			{
				#region
				return doEvents;
				#endregion
			}
			set
			{
				#region
				doEvents = value;
				#endregion
			}
			#endregion
		}
		
		public void Initialize(int maxSteps, bool abortable, Form parent)
		{
			#region
			this.maxSteps = maxSteps;
			this.abortable = abortable;
			this.parent = parent;
			
			// Three paths: off-thread with a handle, post to this form; no handle yet but the
			// parent needs marshalling, post to the parent's thread (InvokeRequired reports false
			// while no handle exists); otherwise run inline.
			if ( InvokeRequired )
				BeginInvoke ( new MethodInvoker ( InitialiseNow ) );
			else if ( !IsHandleCreated && parent != null && parent.InvokeRequired )
				parent.BeginInvoke ( new MethodInvoker ( InitialiseNow ) );
			else
				InitialiseNow ();
			#endregion
		}
		
		private void InitialiseNow()
		{
			#region
			// The bar runs from 0 to maxSteps, so with maxSteps 50 the bar is full after 50
			// PerformStep calls.
			progressBar.Maximum = maxSteps;
			progressBar.Minimum = 0;
			progressBar.Value = 0;
			
			// The abort caption and button are shown only for abortable work.
			txtAbort.Visible = abortable;
			this.abortButton.Visible = abortable;

			// An owned form stays above its owner window.
			this.Owner = parent;
			
			Activate();
			Show();
			#endregion
		}
		
		public string Message
		{
			#region
			get
			{
				#region
				return message;
				#endregion
			}
			set
			{
				#region
				message = value;
				
				if ( InvokeRequired )
					BeginInvoke ( new MethodInvoker ( MessageSetNow ) );
				else
					MessageSetNow();
				#endregion
			}
			#endregion
		}
		
		private void MessageSetNow ()
		{
			#region
			label.Text = message;
			label.Refresh ();
			#endregion
		}
		
		/// <summary>
		/// Does nothing when no handler has subscribed.
		/// </summary>
		private void OnAbort(object sender, System.EventArgs e)
		{
			#region
			if ( abortEventHandler != null )
			{
				// Starts at false; a handler sets it to true to accept the abort.
				AbortEventArgs	abortEventArgs = new AbortEventArgs ( false );
				
				abortEventHandler ( this, abortEventArgs );
				
				// With several handlers, the value left by the last one is kept.
				aborted = abortEventArgs.Aborted;
			}
			#endregion
		}

		private void ProgressForm_Load(object sender, EventArgs e)
		{
			#region
			BackgroundImage = Properties.Resources.Ninja;
			#endregion
		}
		
		public void PerformStep()
		{
			#region
			// Safe to call from a worker thread; the step itself always runs on the UI thread.
			if ( InvokeRequired )
				BeginInvoke ( new MethodInvoker ( PerformStepNow ) );
			else
				PerformStepNow ();
			#endregion
		}
		
		private void PerformStepNow()
		{
			#region
			progressBar.PerformStep ();
			
			// The pre-increment means the first full repaint happens at step 13470, the next at
			// 26940, and so on; other steps only update the bar.
			if ( ++levels % 13470 == 0 )
			{
				Refresh ();
			}
			#endregion
		}
		
		private void SetTimeString()
		{
			#region
			TimeSpan		totalSpan = DateTime.Now - startTime;
			
			if (totalSpan.Minutes > 0 || totalSpan.Hours > 0)
				timeString = String.Format("{0:0}", totalSpan.Hours) + ":" + String.Format("{0:0}", totalSpan.Minutes) + ":" + String.Format("{0:00}", totalSpan.Seconds);
			else
				timeString = DateTime.Now.Subtract(startTime).Seconds + " seconds";
			#endregion
		}
		
		/// <summary>
		/// Marshals Dispose to the UI thread, which closes the window and releases its controls.
		/// </summary>
		public void Terminate()
		{
			#region
			if ( InvokeRequired )
				BeginInvoke ( new MethodInvoker ( TerminateNow ) );
			else
				TerminateNow();
			#endregion
		}
		
		private void TerminateNow ()
		{
			#region
			Dispose ();
			#endregion
		}
	}
}

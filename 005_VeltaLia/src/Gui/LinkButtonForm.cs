using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// The palette a window's link button drops down: picking a color links the window to the
	/// others of that color (SystemColors.Control unlinks it); the palette raises LinkChanged and
	/// closes. It also closes when it loses focus.
	/// </summary>
	public class LinkButtonForm : Form
	{
		private static readonly Color[]	colors	= new Color[] { SystemColors.Control, Color.Red, Color.Orange, Color.Yellow, Color.LimeGreen, Color.DodgerBlue, Color.Violet, Color.Black };
		private System.ComponentModel.Container	components	= null;
		private LinkButtonEventHandler			linkChanged;

		public LinkButtonForm()
		{
			InitializeComponent();
		}

		public event LinkButtonEventHandler LinkChanged
		{
			add		{ linkChanged += value; }
			remove	{ linkChanged -= value; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			for (int i = 0; i < colors.Length; i++)
			{
				Button button		= new Button();
				button.BackColor	= colors[i];
				button.FlatStyle	= FlatStyle.Flat;
				button.Location		= new Point(2 + i * 18, 2);
				button.Size			= new Size(16, 16);
				button.TabIndex		= i;
				button.Tag			= colors[i];
				button.Click		+= new EventHandler(OnColorClick);
				this.Controls.Add(button);
			}
			this.ClientSize			= new Size(4 + colors.Length * 18, 20);
			this.FormBorderStyle	= FormBorderStyle.None;
			this.Name				= "LinkButtonForm";
			this.ShowInTaskbar		= false;
			this.StartPosition		= FormStartPosition.Manual;
			this.ResumeLayout(false);
		}

		protected override void OnDeactivate(EventArgs e)
		{
			base.OnDeactivate(e);
			Hide();
		}

		private void OnColorClick(object sender, EventArgs e)
		{
			Hide();
			if (linkChanged != null)
				linkChanged(this, new LinkButtonEventArgs((Color) ((Button) sender).Tag));
		}
	}
}

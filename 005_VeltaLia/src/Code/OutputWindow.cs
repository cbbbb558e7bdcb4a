/*
 * Gathers messages from OutputEventArgs.OutputEvent into a StringBuilder and copies them into a
 * read-only multiline text box on a 500 ms timer tick, so handling an event only appends to a
 * string. The constructor builds the context menu for clear, font, print and save, and registers
 * the instance in Gui.Globals.OutputWindow. OnLoad restores the layout and the saved font,
 * subscribes to the output event and starts the timer. Closing hides the form unless the
 * application is exiting. Printing keeps its position in printLines and printLine across
 * successive OnPrintPage calls, and both the buffer and the text box drop older text with a notice
 * once they near MaxLength.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Gui;
using VeltaLia.Gui.Design;

namespace VeltaLia.Code
{
	/// <summary>
	/// The output window is a singleton window for displaying messages.
	/// </summary>
	public class OutputWindow : Form
	{
		private System.Windows.Forms.TextBox txtOutput;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Pending text that OnOutput appends and OnTimerTick drains; it is null only during
		/// out-of-memory recovery, and both methods skip work while it is null.
		/// </summary>
		StringBuilder		msg			= new StringBuilder();
		PrintDocument		printDocument = new PrintDocument();
		/// <summary>
		/// The job's lines and the index of the next line to draw; OnPrint resets them before each
		/// job and OnPrintPage advances them page by page.
		/// </summary>
		string[]			printLines;
		int					printLine	= -1;
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

		/// <summary>
		/// Initializes the OutputWindow instance.
		/// </summary>
		public OutputWindow()
		{
			InitializeComponent();
			Icon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.OutputWindow.ico"));

			// context menu
			txtOutput.ContextMenuStrip = new ContextMenuStrip();
			txtOutput.ContextMenuStrip.Items.Add(new ToolStripMenuItem("Clear", null, new EventHandler(OnClear)));
			txtOutput.ContextMenuStrip.Items.Add(new ToolStripMenuItem("Font...", null, new EventHandler(OnFont)));
			txtOutput.ContextMenuStrip.Items.Add(new ToolStripSeparator());
			txtOutput.ContextMenuStrip.Items.Add(new ToolStripMenuItem("Print...", null, new EventHandler(OnPrint)));
			txtOutput.ContextMenuStrip.Items.Add(new ToolStripMenuItem("Save As...", null, new EventHandler(OnSaveAs)));

			HelpRequested += new HelpEventHandler(OnHelpRequested);

			// printing
			// page settings are set when printing: without a printer (Mono) they throw
			printDocument.PrintPage += new PrintPageEventHandler(OnPrintPage);

			Gui.Globals.OutputWindow = this;
		}

		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The timer is disposed and nulled here; OnTimerTick checks for null, so a late tick
			// does nothing.
			if (timer != null)
				timer.Dispose();
			timer = null;
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.txtOutput = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// txtOutput
			// 
			this.txtOutput.BackColor = System.Drawing.Color.White;
			this.txtOutput.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtOutput.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtOutput.Location = new System.Drawing.Point(00, 00);
			this.txtOutput.MaxLength = 9999999;
			this.txtOutput.Multiline = true;
			this.txtOutput.Name = "txtOutput";
			this.txtOutput.ReadOnly = true;
			this.txtOutput.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtOutput.Size = new System.Drawing.Size(752, 435);
			this.txtOutput.TabIndex = 0;
			this.txtOutput.WordWrap = false;
			this.txtOutput.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			// 
			// OutputWindow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(752, 435);
			this.Controls.Add(this.txtOutput);
			this.MinimumSize = new System.Drawing.Size(328, 248);
			this.Name = "OutputWindow";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Output";
			this.Load += new System.EventHandler(this.OnLoad);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		/// <summary>
		/// Sets the contents of the window to empty.
		/// </summary>
		public void Clear()
		{
			// Only the text box is emptied; text still held in msg appears at the next timer tick.
			Cbi.Globals.SynchronizeInvoke.AsyncInvoke(new MethodInvoker(ClearNow), new object[0]);
		}

		/// <summary>
		/// Internal method.
		/// </summary>
		private void ClearNow()
		{
			txtOutput.Text = string.Empty;
		}

		/// <summary>
		/// The menu handler already runs on the form's thread, so it calls ClearNow directly.
		/// </summary>
		private void OnClear(object sender, EventArgs e)
		{
			ClearNow();
		}

		private void OnFont(object sender, EventArgs e)
		{
			FontDialog fd = new FontDialog();
			fd.Font = txtOutput.Font;
			fd.ShowApply = false;
			fd.ShowColor = false;
			if (fd.ShowDialog() == DialogResult.OK)
			{
				txtOutput.Font = fd.Font;
				// Creates the product element and its OutputWindowFont child if missing, so the
				// indexers below never return null, then saves the whole UI file.
				if (Gui.Globals.UIFile[Cbi.Globals.ProductName] == null)
					Gui.Globals.UIFile.AppendChild(Gui.Globals.UIFile.CreateElement(Cbi.Globals.ProductName));
				if (Gui.Globals.UIFile[Cbi.Globals.ProductName]["OutputWindowFont"] == null)
					Gui.Globals.UIFile[Cbi.Globals.ProductName].AppendChild(Gui.Globals.UIFile.CreateElement("OutputWindowFont"));
				Gui.Globals.UIFile[Cbi.Globals.ProductName]["OutputWindowFont"].InnerText = SerializableFont.ToString(fd.Font);
				Gui.Globals.UIFile.Save(Cbi.Core.UserDataDir + "UI.xml");
			}
		}

		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			// Cancelling the close keeps the single instance alive to be shown again; the layout
			// is saved whether or not the form really closes.
			if (!Gui.Globals.ApplicationExiting)
			{
				Visible = false;
				e.Cancel = true;
			}
			WorkspaceOptions.SaveSingletonForm(WorkspaceOptions.GetCurrentDocument(), this, true);
		}

		private void OnHelpRequested(object sender, System.Windows.Forms.HelpEventArgs e)
		{
			Help.ShowHelp(Gui.Globals.DummyHelpForm, Gui.Globals.HelpNameSpace, "Editor.htm");
			e.Handled = true;
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Control && e.KeyCode == Keys.A)
				txtOutput.SelectAll();
		}

		private void OnLoad(object sender, System.EventArgs e)
		{
			WorkspaceOptions.RestoreSingletonForm(WorkspaceOptions.GetCurrentDocument(), this, true);
			try
			{		
				// Any failure, such as a missing element or an unreadable font string, leaves the
				// designer's Arial 9 font.
				txtOutput.Font = SerializableFont.FromString(Gui.Globals.UIFile[Cbi.Globals.ProductName]["OutputWindowFont"].InnerText);
			}
			catch {}
			OutputEventArgs.OutputEvent += new OutputEventHandler(OnOutput);

			// Timer to prevent overwhelming the form with asynchronous calls
			// Timer and Timer Interval guarentees we hit the Windows message pump
			timer.Interval = 500;
			// Ticks copy the buffer in batches instead of updating the control once per message.
			timer.Tick += new EventHandler(OnTimerTick);
			timer.Start();
		}
		
		private void OnPrint(object sender, EventArgs e)
		{
			PrintDialog pd			= new PrintDialog();
			pd.AllowPrintToFile		= true;
			pd.Document				= printDocument;
			pd.UseEXDialog			= true;
			if (pd.ShowDialog() != DialogResult.OK) return;

			try
			{
				// Resets the position because OnPrintPage resumes from printLine; removing '\r'
				// lets a split on '\n' give one entry per line for both "\r\n" and "\n" endings.
				printLine = 0;
				printLines = txtOutput.Text.Replace("\r", string.Empty).Split('\n');
				printDocument.DefaultPageSettings.Landscape = false;
				printDocument.DefaultPageSettings.Margins.Bottom = 25;
				printDocument.DefaultPageSettings.Margins.Left = 40;
				printDocument.DefaultPageSettings.Margins.Right = 40;
				printDocument.DefaultPageSettings.Margins.Top = 40;
				printDocument.Print();
			}
			catch
			{}
		}

		private void OnPrintPage(object sender, PrintPageEventArgs e)
		{
			int y = 0;
			// Rows per page are the margin height over the font height, truncated: 1000 / 15 gives
			// 66.
			int linesPerPage = (int) (e.MarginBounds.Height / txtOutput.Font.GetHeight(e.Graphics));

			while (y < linesPerPage)
			{

				if (printLine >= printLines.Length)
					break;

				string line = printLines[printLine];
				SizeF size = e.Graphics.MeasureString(line, txtOutput.Font);
				if (y > 0 && size.Width > e.MarginBounds.Width &&  y + (int) Math.Ceiling(size.Width / e.MarginBounds.Width) >= linesPerPage)
					break;

				while (line.Length > 0)
				{
					size = e.Graphics.MeasureString(line, txtOutput.Font);
					string substr;
					if (size.Width > e.MarginBounds.Width)
					{
						// Cuts by the ratio of widths: a 300-character line measuring 1500 with a
						// 500 margin yields 100 characters, and the rest is trimmed before it is
						// measured again.
						int length = (int) (e.MarginBounds.Width / size.Width * line.Length);
						substr = line.Substring(0, length);
						line = line.Substring(length).Trim();
					}
					else
					{
						substr = line;
						line = "";
					}

					using (StringFormat format = new StringFormat())
					{
						e.Graphics.DrawString(
							substr,
							txtOutput.Font, Brushes.Black,
							e.MarginBounds.Left, e.MarginBounds.Top + y * txtOutput.Font.GetHeight(e.Graphics), format);
					}
										
					if (line.Length > 0)
						y++;
				}
				y++;

				printLine++;
			}

			// More pages follow while lines remain; after the last line the array is released.
			e.HasMorePages = printLine < printLines.Length;
						
			if (printLine >= printLines.Length)
				printLines = null;
		}

		private void OnOutput(object sender, OutputEventArgs e)
		{
			if (msg == null) return;

			try
			{
				// once the buffer exceeds MaxLength characters, it is reset
				if (msg.Length > txtOutput.MaxLength)
				{
					msg = new StringBuilder();
					msg.Append("You have reached the maximum threshold of the Output window. Some of your output messages have been surpressed.\r\n");
				}
				msg.Append(e.Message);
			}
			catch (OutOfMemoryException)
			{
				// On out-of-memory, both buffered and displayed text are discarded and a fresh
				// buffer takes their place.
				msg = null;
				GC.Collect();
				msg = new StringBuilder();
				txtOutput.Text = string.Empty;
			}
		}

		private void OnSaveAs(object sender, System.EventArgs e)
		{
			SaveFileDialog oDialog = new SaveFileDialog();
			oDialog.FileName = "output.txt";
			oDialog.Filter = "TXT File|*.txt";
			oDialog.Title = "Save output window content";

			try
			{
				// An existing file is deleted first, so AppendAllText writes only the current
				// contents.
				if (oDialog.ShowDialog() == DialogResult.OK && oDialog.FileName.Length > 0)
				{
					try
					{
						if (System.IO.File.Exists(oDialog.FileName))
							System.IO.File.Delete(oDialog.FileName);
					}
					catch (Exception ex)
					{
						// If the old file cannot be removed, nothing is written.
						MessageBox.Show("Unable to delete existing file: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}
					System.IO.File.AppendAllText(oDialog.FileName, txtOutput.Text);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error on saving output window content: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void OnTimerTick(Object sender, EventArgs e) 
		{   
			// Check to see if anything is in the buffer to print
			if ((msg != null) && (timer != null))
			{
				if (msg.Length > 0)
				{
					try
					{
						// Set local vars to show text as it appends
						bool outputAtBottom = txtOutput.SelectionStart == txtOutput.TextLength;
				        int selectionLength = txtOutput.SelectionLength;
						int selectionStart = txtOutput.SelectionStart;
						txtOutput.SuspendLayout();

						// Past 90% of MaxLength the first half of the text is discarded: at
						// 9,000,000 characters the last 4,500,000 remain, after the notice.
						if (txtOutput.TextLength > txtOutput.MaxLength * 0.9)
							txtOutput.Text = "You have reached the maximum threshold of the Output window. Some of your output messages have been surpressed.\r\n" + txtOutput.Text.Substring(txtOutput.TextLength / 2);
						
						// Append the new text and reset the selection to show the new text
						txtOutput.AppendText(msg.ToString());

						if (outputAtBottom)
						{
							txtOutput.SelectionStart = txtOutput.TextLength;
							txtOutput.SelectionLength = 0;
						}
						else
						{
							txtOutput.SelectionStart = selectionStart;
							txtOutput.SelectionLength = selectionLength;
							txtOutput.ScrollToCaret();
						}
						
						txtOutput.ResumeLayout();
					}
					catch (OutOfMemoryException)
					{
						// The text box is replaced by a notice, and the buffer is then renewed by
						// the statement after the catch.
						msg = null;
						GC.Collect();
						txtOutput.Text = "***** out of memory exception: too much data to print, all output is deleted *****";
					}
					// Clear the print buffer
					msg = new StringBuilder();
				}
				
			}
		}
	}
}

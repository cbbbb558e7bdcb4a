/*
 * Builds a dialog with an explanatory label, a read-only text box that the caller fills with the
 * unsent orders, and an OK button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaLia.Data
{
	/// <summary>
	/// Shown when Collective2 keeps refusing signals: lists the orders whose signals were not sent.
	/// </summary>
	internal class Collective2ErrorForm : Form
	{
		internal TextBox txtOrders;

		internal Collective2ErrorForm()
		{
			Label label			= new Label();
			label.Dock			= DockStyle.Top;
			label.Height		= 40;
			label.Text			= "Signals of these orders could not be sent to Collective2. Please restart " + Cbi.Globals.ProductName + " and submit them on the Collective2 web site:";

			txtOrders			= new TextBox();
			txtOrders.Dock		= DockStyle.Fill;
			txtOrders.Multiline	= true;
			txtOrders.ReadOnly	= true;
			txtOrders.ScrollBars = ScrollBars.Both;

			Button btnOk		= new Button();
			btnOk.Dock			= DockStyle.Bottom;
			btnOk.DialogResult	= DialogResult.OK;
			btnOk.Text			= "OK";
			btnOk.Click			+= delegate { Close(); };

			ClientSize			= new Size(500, 300);
			// Controls dock in reverse order of addition, so the label and the button take the top
			// and bottom edges before the text box fills what remains.
			Controls.Add(txtOrders);
			Controls.Add(label);
			Controls.Add(btnOk);
			AcceptButton		= btnOk;
			Text				= "Collective2 signal error";
		}
	}
}

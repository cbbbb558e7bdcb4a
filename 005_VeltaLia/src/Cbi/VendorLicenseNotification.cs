/*
 * Builds a fixed-size dialog that shows a read-only message and, on request, opens the user's mail
 * program with a message addressed to the vendor. The caller sets vendorLicense and mailText and
 * fills txtMessage before showing the dialog; OnMail reads them only when the button is clicked.
 */
#region Using declarations
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Tells the user that a vendor's licence could not be verified, and offers to write to the
	/// vendor (mail with the machine id) .
	/// </summary>
	internal class VendorLicenseNotification : Form
	{
		internal string			mailText		= string.Empty;
		internal TextBox		txtMessage;
		internal VendorLicense	vendorLicense;

		public VendorLicenseNotification()
		{
			Button btnMail	= new Button();
			Button btnClose	= new Button();
			txtMessage		= new TextBox();

			txtMessage.Multiline	= true;
			txtMessage.ReadOnly		= true;
			txtMessage.ScrollBars	= ScrollBars.Vertical;
			txtMessage.Location		= new Point(12, 12);
			txtMessage.Size			= new Size(400, 120);

			btnMail.Text			= "Contact vendor";
			btnMail.Location		= new Point(196, 142);
			btnMail.Size			= new Size(120, 25);
			btnMail.Click			+= new EventHandler(OnMail);

			btnClose.Text			= "Close";
			btnClose.Location		= new Point(322, 142);
			btnClose.Size			= new Size(90, 25);
			btnClose.DialogResult	= DialogResult.Cancel;
			btnClose.Click			+= delegate { Close(); };

			ClientSize		= new Size(424, 179);
			Controls.AddRange(new Control[] { txtMessage, btnMail, btnClose });
			FormBorderStyle	= FormBorderStyle.FixedDialog;
			Icon			= Gui.Globals.Icon;
			MaximizeBox		= false;
			MinimizeBox		= false;
			StartPosition	= FormStartPosition.CenterScreen;
			Text			= "Vendor license";
		}

		private void OnMail(object sender, EventArgs e)
		{
			try
			{
				// Subject and body are escaped with Uri.EscapeDataString so that spaces, '&' and
				// '?' in the text cannot break the mailto URI; the subject carries the vendor name
				// and the id from GetID.
				Process.Start("mailto:" + vendorLicense.VendorMail + "?subject=" + Uri.EscapeDataString(vendorLicense.VendorName + " license, machine ID " + vendorLicense.GetID())
					+ "&body=" + Uri.EscapeDataString(mailText));
			}
			catch (Exception ex)
			{
				// A missing or failing mail handler is reported as a warning instead of letting
				// the exception escape the click handler.
				MessageBox.Show("Unable to start your mail program: " + ex.Message, "Vendor license", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
	}
}

/*
 * A dialog that opens a MetaStock directory with the METALIBLib reader and lists each security as
 * its symbol and trimmed name in a checked list. The reader is closed again before the dialog is
 * shown. OK returns the checked symbols through SelectedInstruments, but only when at least one is
 * checked.
 */
#region Using declarations
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using METALIBLib;
#endregion

namespace VeltaLia.Data
{
	/// <summary>
	/// Lists the securities of a MetaStock directory and lets the user check the ones to import.
	/// </summary>
	public class MetaStockImportInstrumentSelect : Form
	{
		private CheckedListBox	lstSecurities		= new CheckedListBox();
		private CheckBox		cbxAll				= new CheckBox();
		private Button			btnOK				= new Button();
		private Button			btnCancel			= new Button();
		/// <summary>
		/// Filled only by OnOK; it holds the raw keys from the reader, not the display text.
		/// </summary>
		private ArrayList		selectedInstruments	= new ArrayList();
		/// <summary>
		/// Parallel to the list items: entry i is the symbol of list item i, which OnOK relies on.
		/// </summary>
		private ArrayList		symbols				= new ArrayList();

		public MetaStockImportInstrumentSelect(string metaStockPath)
		{
			Text			= "Select MetaStock Symbols";
			ClientSize		= new Size(360, 400);
			StartPosition	= FormStartPosition.CenterParent;
			MinimizeBox		= false;
			MaximizeBox		= false;

			lstSecurities.SetBounds(8, 8, 344, 330);
			lstSecurities.Anchor		= AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			lstSecurities.CheckOnClick	= true;
			cbxAll.Text					= "Select all";
			cbxAll.SetBounds(8, 346, 120, 20);
			cbxAll.Anchor				= AnchorStyles.Bottom | AnchorStyles.Left;
			// Checks or unchecks every item; unchecking a single item by hand leaves this box as
			// it is.
			cbxAll.CheckedChanged		+= delegate
			{
				for (int i = 0; i < lstSecurities.Items.Count; i++)
					lstSecurities.SetItemChecked(i, cbxAll.Checked);
			};
			btnOK.Text					= "OK";
			btnOK.SetBounds(196, 370, 75, 23);
			btnOK.Anchor				= AnchorStyles.Bottom | AnchorStyles.Right;
			btnOK.Click					+= new EventHandler(OnOK);
			btnCancel.Text				= "Cancel";
			btnCancel.SetBounds(277, 370, 75, 23);
			btnCancel.Anchor			= AnchorStyles.Bottom | AnchorStyles.Right;
			btnCancel.DialogResult		= DialogResult.Cancel;
			Controls.AddRange(new Control[] { lstSecurities, cbxAll, btnOK, btnCancel });
			AcceptButton				= btnOK;
			CancelButton				= btnCancel;

			MLReaderClass reader = new MLReaderClass();
			// Errors while opening or listing are logged and leave the list empty or partly
			// filled; the directory is closed in every case.
			try
			{
				reader.OpenDirectory(metaStockPath);
				foreach (DictionaryEntry security in reader.ListSecurities())
				{
					symbols.Add(security.Key);
					lstSecurities.Items.Add(security.Key + " - " + ((string) security.Value).Trim());
				}
			}
			catch (Exception exp)
			{
				Cbi.LogEventArgs.ProcessEventArgs(new Cbi.LogEventArgs("Unable to access MetaStock data directory: " + exp.Message, Cbi.LogLevel.Error));
			}
			finally
			{
				reader.CloseDirectory();
			}
		}

		/// <summary>
		/// The MetaStock symbols checked.
		/// </summary>
		public ArrayList SelectedInstruments
		{
			get { return selectedInstruments; }
		}

		private void OnOK(object sender, EventArgs e)
		{
			selectedInstruments.Clear();
			// Indices are mapped through symbols, so the result follows the list order, not the
			// order of checking.
			foreach (int index in lstSecurities.CheckedIndices)
				selectedInstruments.Add(symbols[index]);
			// With nothing checked the dialog stays open and sets no result.
			if (selectedInstruments.Count == 0)
			{
				MessageBox.Show("Please select at least one symbol.", "Import Historical Data", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}

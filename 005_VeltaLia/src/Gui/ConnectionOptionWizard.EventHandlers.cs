/*
 * Handles the events of a wizard form that edits how the program connects to a data feed or
 * broker. Picking an entry in the provider combo drives most of the flow: it lays out and labels
 * the historical-data radio buttons for that provider. Unless the change flag is set, it also
 * replaces the shared options object with a new provider-specific one and picks a radio button
 * from that object's flags. The options field is shared by the ConnectOptions property, the combo
 * handler and the page titles. The change flag, set through Change, both disables the combo and
 * stops the handler from replacing options.
 */
namespace VeltaLia.Gui
{
	/// <summary>
	/// This class is used to provide all available options for connecting to a data feed/broker platform.
	/// </summary>
	public partial class ConnectionOptionWizard : System.Windows.Forms.Form
	{
		#region Methods

		/// <summary>
		/// Copies the general Photon connection fields into the four exchange-specific sets (Cbot,
		/// Cme, Eurex, Liffe), so one entry can serve as the default for all of them.
		/// </summary>
		private void btnPhotonSetAsDefault_Click(object sender, System.EventArgs e)
		{
			// Chained assignment evaluates right to left, so each box receives
			// txtPhotonIpAddress.Text; the three blocks below follow the same pattern for
			// password, port and user id.
			txtCbotPhotonIpAddress.Text
				= txtCmePhotonIpAddress.Text
				= txtEurexPhotonIpAddress.Text
				= txtLiffePhotonIpAddress.Text
				= txtPhotonIpAddress.Text;

			txtCbotPhotonPassword.Text
				= txtCmePhotonPassword.Text
				= txtEurexPhotonPassword.Text
				= txtLiffePhotonPassword.Text
				= txtPhotonPassword.Text;

			// The port is copied as a NumericUpDown Value, not as text, so the number itself is
			// carried over.
			nudCbotPhotonPort.Value
				= nudCmePhotonPort.Value
				= nudEurexPhotonPort.Value
				= nudLiffePhotonPort.Value
				= nudPhotonPort.Value;

			txtCbotPhotonUserId.Text
				= txtCmePhotonUserId.Text
				= txtEurexPhotonUserId.Text
				= txtLiffePhotonUserId.Text
				= txtPhotonUserId.Text;
		}
		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets the ConnectOptions (selectable objects/options) for how to connect to a broker.
		/// </summary>
		public VeltaLia.Cbi.ConnectOptions ConnectOptions
		{
			get
			{
				// Returns whatever object is in options now; the combo handler may have replaced
				// it with a fresh provider-specific object since it was set.
				return options;
			}

			set
			{
				options = value;
				// Setting SelectedItem raises SelectedIndexChanged when the selected index
				// actually changes. If the combo handler is wired to that event and change is
				// false, it replaces options with a new object, so Change must be set to true
				// before this setter for the assigned options to survive.
				cboProvider.SelectedItem = Globals.Provider2Brand(options.Provider);
			}
		}

		/// <summary>
		/// Rebuilds the historical-data group for the chosen provider, then, unless change is set,
		/// swaps in a new options object and selects a radio button from it. Finally it retitles
		/// the account pages.
		/// </summary>
		private void cboProvider_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// These backup-datafeed controls are re-enabled on every selection; no case below
			// disables them again.
			cboBackupDatafeed.Enabled
				= txtBackupDatafeed.Enabled
				= cbxQUAREVIAIncludeIndexData.Enabled
				= true;

			// The group starts hidden, so a provider with no case in the switch (for example
			// Replay or Simulator) shows no historical-data choices.
			grpHistoricalData.Visible = false;

			// The three buttons normally sit at Y 24, 56 and 88, 32 pixels apart. With only two
			// buttons shown they move to 36 and 80. The X coordinate is always kept.
			switch (Globals.Brand2Provider((string) cboProvider.SelectedItem))
			{
				// Shows all three buttons at the three-button positions, labelled with the
				// provider's brand and with the product name. No button is checked here.
				case VeltaLia.Cbi.Provider.Gain:
				{
					grpHistoricalData.Visible = true;
					btnHistoricalDataNative.Visible = true;
					btnHistoricalDataVeltaLia.Visible = true;
					
					btnHistoricalDataNative.Location     = new System.Drawing.Point(btnHistoricalDataNative.Location.X, 24);
					btnHistoricalDataVeltaLia.Location = new System.Drawing.Point(btnHistoricalDataVeltaLia.Location.X, 56);
					btnHistoricalDataNone.Location    = new System.Drawing.Point(btnHistoricalDataNone.Location.X, 88);

					btnHistoricalDataNative.Text     = "Use " + Globals.Provider2Brand(VeltaLia.Cbi.Provider.Gain) + " servers";
					btnHistoricalDataVeltaLia.Text = "Use " + VeltaLia.Cbi.Core.ProductName + " servers";
					
					break;
				}
				case VeltaLia.Cbi.Provider.Tda:
				{
					grpHistoricalData.Visible = true;
					btnHistoricalDataNative.Visible = true;
					// The VeltaLia button is shown only when the DataConnection feature is
					// licensed. Without it, Native is moved from 24 to 36 and None from 88 to 80,
					// so the two remaining buttons are spaced evenly.
					btnHistoricalDataVeltaLia.Visible = System.Array.IndexOf(VeltaLia.Cbi.License.LicensedFeatures, VeltaLia.Cbi.LicensedFeature.DataConnection) >= 0;

						// The license test is repeated per coordinate: licensed gives Native 24
						// and None 88, unlicensed gives 36 and 80, matching the hidden middle
						// button.
						btnHistoricalDataNative.Location = new System.Drawing.Point(btnHistoricalDataNative.Location.X,
							System.Array.IndexOf(VeltaLia.Cbi.License.LicensedFeatures, VeltaLia.Cbi.LicensedFeature.DataConnection) >= 0 ? 24 : 36);
					// The middle button is always placed at 56, even when hidden, so it is in
					// place if it becomes visible.
					btnHistoricalDataVeltaLia.Location = new System.Drawing.Point(btnHistoricalDataVeltaLia.Location.X, 56);
						btnHistoricalDataNone.Location = new System.Drawing.Point(btnHistoricalDataNone.Location.X,
							System.Array.IndexOf(VeltaLia.Cbi.License.LicensedFeatures, VeltaLia.Cbi.LicensedFeature.DataConnection) >= 0 ? 88 : 80);
						
					btnHistoricalDataNative.Text = "Use " + Globals.Provider2Brand(VeltaLia.Cbi.Provider.Tda) + " servers";
					btnHistoricalDataVeltaLia.Text = "Use external servers";
					// This default can be overwritten below when change is false, because the
					// radio choice is then taken from the new options object.
					btnHistoricalDataNative.Checked = true;

					break;
				}
				case VeltaLia.Cbi.Provider.Provider1:
				{
					grpHistoricalData.Visible = true;
					btnHistoricalDataNative.Visible = true;
					btnHistoricalDataVeltaLia.Visible = System.Array.IndexOf(VeltaLia.Cbi.License.LicensedFeatures, VeltaLia.Cbi.LicensedFeature.DataConnection) >= 0;
					
					btnHistoricalDataNative.Location = new System.Drawing.Point(btnHistoricalDataNative.Location.X,
						System.Array.IndexOf(VeltaLia.Cbi.License.LicensedFeatures, VeltaLia.Cbi.LicensedFeature.DataConnection) >= 0 ? 24 : 36);
					btnHistoricalDataVeltaLia.Location = new System.Drawing.Point(btnHistoricalDataVeltaLia.Location.X, 56);
					btnHistoricalDataNone.Location = new System.Drawing.Point(btnHistoricalDataNone.Location.X,
						System.Array.IndexOf(VeltaLia.Cbi.License.LicensedFeatures, VeltaLia.Cbi.LicensedFeature.DataConnection) >= 0 ? 88 : 80);
					
					btnHistoricalDataNative.Text = "Use " + Globals.Provider2Brand(VeltaLia.Cbi.Provider.Provider1) + " servers";
					btnHistoricalDataVeltaLia.Text = "Use external servers";
					btnHistoricalDataNative.Checked = true;
					
					break;
				}
				// These providers offer only the middle button, relabelled "Enabled", plus None,
				// placed at the two-button positions 36 and 80. No button is checked in this case.
				case VeltaLia.Cbi.Provider.Hosted:
				case VeltaLia.Cbi.Provider.Provider4:
				case VeltaLia.Cbi.Provider.Provider5:
				case VeltaLia.Cbi.Provider.Provider8:
				case VeltaLia.Cbi.Provider.Provider11:
				case VeltaLia.Cbi.Provider.Provider12:
				case VeltaLia.Cbi.Provider.Provider14:
				case VeltaLia.Cbi.Provider.Provider16:
				case VeltaLia.Cbi.Provider.Provider18:
				case VeltaLia.Cbi.Provider.Provider19:
				{
					grpHistoricalData.Visible = true;
					btnHistoricalDataNative.Visible = false;
					btnHistoricalDataVeltaLia.Visible = true;
					btnHistoricalDataVeltaLia.Location = new System.Drawing.Point(btnHistoricalDataVeltaLia.Location.X, 36);
					btnHistoricalDataNone.Location = new System.Drawing.Point(btnHistoricalDataNone.Location.X, 80);
					btnHistoricalDataVeltaLia.Text = "Enabled";
					break;
				}
				// Both optional buttons are always visible here, yet the Native and None positions
				// still follow the license test, as in the Tda case.
				case VeltaLia.Cbi.Provider.Provider10:
				case VeltaLia.Cbi.Provider.Provider21:
				{
					grpHistoricalData.Visible = true;
					btnHistoricalDataNative.Visible = true;
					btnHistoricalDataVeltaLia.Visible = true;
					btnHistoricalDataNative.Location = new System.Drawing.Point(btnHistoricalDataNative.Location.X,
						System.Array.IndexOf(VeltaLia.Cbi.License.LicensedFeatures, VeltaLia.Cbi.LicensedFeature.DataConnection) >= 0 ? 24 : 36);
					btnHistoricalDataVeltaLia.Location = new System.Drawing.Point(btnHistoricalDataVeltaLia.Location.X, 56);
					btnHistoricalDataNone.Location = new System.Drawing.Point(btnHistoricalDataNone.Location.X,
						System.Array.IndexOf(VeltaLia.Cbi.License.LicensedFeatures, VeltaLia.Cbi.LicensedFeature.DataConnection) >= 0 ? 88 : 80);

					// The label takes the combo's selected brand text directly, so it reads the
					// same for both providers in this case.
					btnHistoricalDataNative.Text = "Use " + cboProvider.SelectedItem + " servers";
					btnHistoricalDataVeltaLia.Text = "Use " + VeltaLia.Cbi.Core.ProductName + " servers";
					// This case defaults to the middle (external) button rather than the native
					// one.
					btnHistoricalDataVeltaLia.Checked = true;
					
					break;
				}
				// Same layout as the Tda case. The external option is labelled as futures only,
				// and Native is checked by default.
				case VeltaLia.Cbi.Provider.InteractiveBrokers:
				{
					grpHistoricalData.Visible = true;
					btnHistoricalDataNative.Visible = true;
					btnHistoricalDataVeltaLia.Visible = System.Array.IndexOf(VeltaLia.Cbi.License.LicensedFeatures, VeltaLia.Cbi.LicensedFeature.DataConnection) >= 0;

					btnHistoricalDataNative.Location = new System.Drawing.Point(btnHistoricalDataNative.Location.X,
						System.Array.IndexOf(VeltaLia.Cbi.License.LicensedFeatures, VeltaLia.Cbi.LicensedFeature.DataConnection) >= 0 ? 24 : 36);
					btnHistoricalDataVeltaLia.Location = new System.Drawing.Point(btnHistoricalDataVeltaLia.Location.X, 56);
					btnHistoricalDataNone.Location = new System.Drawing.Point(btnHistoricalDataNone.Location.X,
						System.Array.IndexOf(VeltaLia.Cbi.License.LicensedFeatures, VeltaLia.Cbi.LicensedFeature.DataConnection) >= 0 ? 88 : 80);
					
					btnHistoricalDataNative.Text = "Use " + Globals.Provider2Brand(VeltaLia.Cbi.Provider.InteractiveBrokers) + " servers";
					btnHistoricalDataVeltaLia.Text = "Use external servers (futures only)";
					btnHistoricalDataNative.Checked = true;

					break;
				}
				case VeltaLia.Cbi.Provider.MBTrading:
				{
					grpHistoricalData.Visible = true;
					btnHistoricalDataNative.Visible = true;
					btnHistoricalDataVeltaLia.Visible = System.Array.IndexOf(VeltaLia.Cbi.License.LicensedFeatures, VeltaLia.Cbi.LicensedFeature.DataConnection) >= 0;

					btnHistoricalDataNative.Location = new System.Drawing.Point(btnHistoricalDataNative.Location.X,
						System.Array.IndexOf(VeltaLia.Cbi.License.LicensedFeatures, VeltaLia.Cbi.LicensedFeature.DataConnection) >= 0 ? 24 : 36);
					btnHistoricalDataVeltaLia.Location = new System.Drawing.Point(btnHistoricalDataVeltaLia.Location.X, 56);
					btnHistoricalDataNone.Location = new System.Drawing.Point(btnHistoricalDataNone.Location.X,
						System.Array.IndexOf(VeltaLia.Cbi.License.LicensedFeatures, VeltaLia.Cbi.LicensedFeature.DataConnection) >= 0 ? 88 : 80);
					
					btnHistoricalDataNative.Text = "Use " + Globals.Provider2Brand(VeltaLia.Cbi.Provider.MBTrading) + " servers";
					btnHistoricalDataVeltaLia.Text = "Use external servers (futures only)";
					btnHistoricalDataNative.Checked = true;

					break;
				}
				// For these providers the whole group is shown only when the DataConnection
				// feature is licensed. Without it, no historical-data choice appears at all.
				case VeltaLia.Cbi.Provider.Patsystems:
				case VeltaLia.Cbi.Provider.TradingTechnologies:
				case VeltaLia.Cbi.Provider.FFastFill:
				{
					grpHistoricalData.Visible = System.Array.IndexOf(VeltaLia.Cbi.License.LicensedFeatures, VeltaLia.Cbi.LicensedFeature.DataConnection) >= 0;
					btnHistoricalDataNative.Visible = false;
					btnHistoricalDataVeltaLia.Visible = true;
					btnHistoricalDataVeltaLia.Location = new System.Drawing.Point(btnHistoricalDataVeltaLia.Location.X, 36);
					btnHistoricalDataNone.Location = new System.Drawing.Point(btnHistoricalDataNone.Location.X, 80);
					btnHistoricalDataVeltaLia.Text = "Enabled";
					btnHistoricalDataVeltaLia.Checked = true;
					break;
				}
			}

			// With change set, the options passed in through ConnectOptions are kept untouched,
			// including their radio choice made by the switch above.
			if (!change)
			{
				// Maps the selected provider to a new, provider-specific options object. Providers
				// with no case (Replay, Simulator, External, Collective2 and several numbered
				// ones) keep the previous options object.
				switch (Globals.Brand2Provider(cboProvider.Text))
				{
					case VeltaLia.Cbi.Provider.InteractiveBrokers:		options = new VeltaLia.Cbi.IBOptions();			break;
					case VeltaLia.Cbi.Provider.MBTrading:				options = new VeltaLia.Cbi.MbtOptions();			break;
					case VeltaLia.Cbi.Provider.Patsystems:				options = new VeltaLia.Cbi.PatsOptions();		break;
					case VeltaLia.Cbi.Provider.TrackData:				options = new VeltaLia.Cbi.TrackOptions();		break;
					case VeltaLia.Cbi.Provider.Dtn:						options = new VeltaLia.Cbi.DtnOptions();			break;
					case VeltaLia.Cbi.Provider.ESignal:					options = new VeltaLia.Cbi.ESignalOptions();		break;
					case VeltaLia.Cbi.Provider.Yahoo:					options = new VeltaLia.Cbi.YahooOptions();		break;
					case VeltaLia.Cbi.Provider.CyberTrader:				options = new VeltaLia.Cbi.CTOptions();			break;
					case VeltaLia.Cbi.Provider.Photon:					options = new VeltaLia.Cbi.PhotonOptions();		break;
					case VeltaLia.Cbi.Provider.TradingTechnologies:		options = new VeltaLia.Cbi.TTOptions();			break;
					case VeltaLia.Cbi.Provider.Hosted:					options = new VeltaLia.Cbi.ZenFireOptions();		break;
					case VeltaLia.Cbi.Provider.Gain:						options = new VeltaLia.Cbi.GainOptions();		break;
					case VeltaLia.Cbi.Provider.FFastFill:				options = new VeltaLia.Cbi.FFastFillOptions();	break;
					case VeltaLia.Cbi.Provider.RolfeAndNolan:			options = new VeltaLia.Cbi.RanOptions();			break;
					case VeltaLia.Cbi.Provider.OpenTick:					options = new VeltaLia.Cbi.OpenTickOptions();	break;
					case VeltaLia.Cbi.Provider.Tda:						options = new VeltaLia.Cbi.TdaOptions();			break;
					case VeltaLia.Cbi.Provider.Provider1:				options = new VeltaLia.Cbi.TeltabexOptions();			break;
					case VeltaLia.Cbi.Provider.Provider2:				options = new VeltaLia.Cbi.BarChartOptions();	break;
					case VeltaLia.Cbi.Provider.Provider3:				options = new VeltaLia.Cbi.GoogleOptions();		break;
					case VeltaLia.Cbi.Provider.Provider4:				options = new VeltaLia.Cbi.VisionOptions();		break;
					case VeltaLia.Cbi.Provider.Provider5:				options = new VeltaLia.Cbi.FxcmOptions1();		break;
					case VeltaLia.Cbi.Provider.Provider6:				options = new VeltaLia.Cbi.GftOptions();			break;
					case VeltaLia.Cbi.Provider.Provider7:				options = new VeltaLia.Cbi.NTFeedOptions();		break;
					case VeltaLia.Cbi.Provider.Provider8:				options = new VeltaLia.Cbi.QUAREVIAOptions();			break;
					case VeltaLia.Cbi.Provider.Provider10:				options = new VeltaLia.Cbi.FxcmOptions();		break;
					case VeltaLia.Cbi.Provider.Provider11:				options = new VeltaLia.Cbi.BigTickOptions();		break;
					case VeltaLia.Cbi.Provider.Provider12:				options = new VeltaLia.Cbi.ContinuumOptions();	break;
					case VeltaLia.Cbi.Provider.Provider13:				options = new VeltaLia.Cbi.ClearOptions();		break;
					case VeltaLia.Cbi.Provider.Provider14:				options = new VeltaLia.Cbi.RithmicOptions();		break;
					case VeltaLia.Cbi.Provider.Provider16:				options = new VeltaLia.Cbi.SharpPointOptions();	break;
					case VeltaLia.Cbi.Provider.Provider18:				options = new VeltaLia.Cbi.VeltaLiaQUAREVIAOptions();		break;
					case VeltaLia.Cbi.Provider.Provider19:				options = new VeltaLia.Cbi.VeltaLiaRithmicOptions();	break;
					case VeltaLia.Cbi.Provider.Provider21:				options = new VeltaLia.Cbi.VeltaLiaFxcmOptions();		break;
				}

				// Clears the parameters string whenever a new options object is created, so no
				// value typed for an earlier provider carries over.
				parameters = "";

				// Select a historical-data radio button from the new options object.
				// DataConnection takes priority. Otherwise it starts at "None" and is overridden
				// only when the provider-specific UseHistoricalDataServers flag is set. FXCM-style
				// options map that flag to the VeltaLia button, not the native one.
				if (options.DataConnection)
					btnHistoricalDataVeltaLia.Checked = true;
				else
				{
					// Checking one radio button clears the others in the same container. Setting
					// None first therefore makes it the result whenever none of the flag tests
					// below match. Example: a new TdaOptions with both DataConnection and
					// UseHistoricalDataServers false ends on None, even though the switch above
					// checked Native.
					btnHistoricalDataNone.Checked = true;

					if (options is VeltaLia.Cbi.GainOptions && (options as VeltaLia.Cbi.GainOptions).UseHistoricalDataServers)
						btnHistoricalDataNative.Checked = true;

					else if (options is VeltaLia.Cbi.IFxcmOptions && (options as VeltaLia.Cbi.IFxcmOptions).UseHistoricalDataServers)
						btnHistoricalDataVeltaLia.Checked = true;

					else if (options is VeltaLia.Cbi.IBOptions && (options as VeltaLia.Cbi.IBOptions).UseHistoricalDataServers)
						btnHistoricalDataNative.Checked = true;

					else if (options is VeltaLia.Cbi.MbtOptions && (options as VeltaLia.Cbi.MbtOptions).UseHistoricalDataServers)
						btnHistoricalDataNative.Checked = true;

					else if (options is VeltaLia.Cbi.TeltabexOptions && (options as VeltaLia.Cbi.TeltabexOptions).UseHistoricalDataServers)
						btnHistoricalDataNative.Checked = true;

					else if (options is VeltaLia.Cbi.TdaOptions && (options as VeltaLia.Cbi.TdaOptions).UseHistoricalDataServers)
						btnHistoricalDataNative.Checked = true;
				}
			}

			// Runs whether or not change is set. Each account page takes its title and description
			// from the current options' provider. The FFastFill and Teltabex pages always use
			// their fixed provider.
			pgeQUAREVIA.Description	= "Enter your " + Globals.Provider2Brand(options.Provider) + " account information.";
			pgeQUAREVIA.Title		= Globals.Provider2Brand(options.Provider);
			pgeIQFeed.Description	= "Enter your " + Globals.Provider2Brand(options.Provider) + " account information.";
			pgeIQFeed.Title		= Globals.Provider2Brand(options.Provider);
			pgeHosted.Description	= "Enter your " + Globals.Provider2Brand(options.Provider) + " account information.";
			pgeHosted.Title			= Globals.Provider2Brand(options.Provider);
			pgeFFastFill.Description = "Enter your " + Globals.Provider2Brand(VeltaLia.Cbi.Provider.FFastFill) + " account information.";
			pgeFFastFill.Title		 = Globals.Provider2Brand(VeltaLia.Cbi.Provider.FFastFill);
			pgeFxcm.Description		= "Enter your " + Globals.Provider2Brand(options.Provider) + " account information.";
			pgeFxcm.Title			= Globals.Provider2Brand(options.Provider);
			pgeTeltabex.Description		= "Enter your " + Globals.Provider2Brand(VeltaLia.Cbi.Provider.Provider1) + " account information.";
			pgeTeltabex.Title			= Globals.Provider2Brand(VeltaLia.Cbi.Provider.Provider1);
			pgeZenFire.Description  = "Enter your " + Globals.Provider2Brand(options.Provider) + " account information.";
			pgeZenFire.Title        = Globals.Provider2Brand(options.Provider);
		}
		
		// Prevent someone from changing the datafeed when in [Modify] mode from the Launcher screen
		public bool Change
		{			
			// Reads the flag the combo handler tests before replacing options.
			get { return change; }
			// The assignment expression yields the new value, so setting Change to true both
			// records it and disables the combo, and false re-enables it.
			set { cboProvider.Enabled = !(change = value); }
		}
				
		/// <summary>
		/// Shows the new-password box only while the change-password box is checked.
		/// </summary>
		private void chkPatsystemsChangePassword_CheckedChanged(object sender, System.EventArgs e)
		{
			if (chkPatsystemsChangePassword.Checked)
			{
				lblPatsystemsChangePassword.Visible = true;
				txtPatsystemsChangePassword.Visible = true;
			}
			else
			{
				lblPatsystemsChangePassword.Visible = false;
				txtPatsystemsChangePassword.Visible = false;
				// Clearing the text on uncheck means a password typed earlier does not stay behind
				// in the hidden box.
				txtPatsystemsChangePassword.Text = "";
			}
		}

		/// <summary>
		/// Hides the column headers of the first band of the accounts grid. It also lets cells be
		/// edited, and a click enters edit mode with the text selected.
		/// </summary>
		private void OnAfterInitializeLayout(object sender, System.EventArgs e)
		{
			grdTTAccounts.DisplayLayout.Bands[0].ColHeadersVisible	= false;
			grdTTAccounts.DisplayLayout.Override.AllowUpdate			= Infragistics.Win.DefaultableBoolean.True;
			grdTTAccounts.DisplayLayout.Override.CellClickAction		= Infragistics.Win.UltraWinGrid.CellClickAction.EditAndSelectText;
		}

		/// <summary>
		/// Keeps one spare row at the end of the accounts grid. When editing leaves a non-empty
		/// cell in the last row, a row is appended. Example: with 3 rows, finishing a non-empty
		/// edit at index 2 adds a fourth. Empty text or any earlier row adds nothing.
		/// </summary>
		private void OnBeforeExitEditMode(object sender, Infragistics.Win.UltraWinGrid.BeforeExitEditModeEventArgs e)
		{
			if (grdTTAccounts.ActiveCell != null && grdTTAccounts.ActiveCell.Row.Index == grdTTAccounts.Rows.Count - 1 && grdTTAccounts.ActiveCell.Text != string.Empty)
				grdTTAccounts.DataTable.Rows.Add(true);
		}

		private void OnHelpRequested(object sender, System.Windows.Forms.HelpEventArgs e)
		{
			// Opens a fixed help topic, and marking the event handled keeps it from being passed
			// on to a parent control.
			System.Windows.Forms.Help.ShowHelp(Globals.DummyHelpForm, Globals.HelpNameSpace, "Connecting_to_yourAccount.htm");
			e.Handled = true;
		}

		/// <summary>
		/// Saves the CME waiver choice to the global setting and the user's Config.xml, asking for
		/// confirmation before turning it on.
		/// </summary>
		private void OnKinetickCmeWaiverChanged(object sender, System.EventArgs e)
		{
			// The loading flag stops the prompt and the save while the form is filling its
			// controls.
			if (loading)
				return;

			// Only checking the box prompts, with No as the default button. Any answer other than
			// Yes unchecks the box and returns before saving. If this handler is wired to the
			// box's change event, that uncheck runs it again with the box unchecked, which stores
			// false.
			if (cbxIQFeedCmeWaiver.Checked)
				if (System.Windows.Forms.MessageBox.Show(
					"By participating in this program, your CME exchange fees will be waived if you simultaneously connect to your real time Kinetick account and a qualifying live funded trading account at least once per month. It is your responsibility to ensure that your eligibility is validated at least once per month to avoid paying non-refundable exchange fees. Please review and understand the validation process information at the following link:\r\n\r\nhttp://www.datafeed.example/cme-validation\r\n\r\nI UNDERSTAND AND AGREE THAT IT IS MY RESPONSIBILITY TO ENSURE THAT MY KINETICK ACCOUNT IS VALIDATED.",
					"CME Waiver",
					System.Windows.Forms.MessageBoxButtons.YesNo,
					System.Windows.Forms.MessageBoxIcon.Asterisk,
					System.Windows.Forms.MessageBoxDefaultButton.Button2) != System.Windows.Forms.DialogResult.Yes)
				{
					cbxIQFeedCmeWaiver.Checked = false;
					return;
				}

			// The value goes to the global first, is then serialized under the
			// Options/KinetickCmeWaiver path, and only after that is the config file saved in the
			// user data folder.
			VeltaLia.Cbi.Globals.KinetickCmeWaiver = cbxIQFeedCmeWaiver.Checked;
			new VeltaLia.Cbi.ConfigSerializer(new[]{"Options", "KinetickCmeWaiver"}, VeltaLia.Cbi.Globals.KinetickCmeWaiver).Serialize();
			VeltaLia.Cbi.Core.ConfigFile.Save(VeltaLia.Cbi.Core.UserDataDir + "Config.xml");
		}

		/// <summary>
		/// Each click flips tdaExpanded and shows or hides the advanced Tda controls together. The
		/// button text arrows point to the action the next click takes.
		/// </summary>
		private void OnTdaSettingsChanged(object sender, System.EventArgs e)
		{
			tdaExpanded = !tdaExpanded;

			btnTdaSettings.Text = tdaExpanded ? "Settings <<" : "Settings >>";

			cbxTdaUseProxy.Visible = tdaExpanded;
			cbxTdaUseSocks.Visible = tdaExpanded;
			grpTdaProxy.Visible = tdaExpanded;
			lblTdaLoginSite.Visible = tdaExpanded;
			lblTdaLogLevel.Visible = tdaExpanded;
			nudTdaLogLevel.Visible = tdaExpanded;
			txtTdaLoginSite.Visible = tdaExpanded;
		}
		
		private void OnTdaUseProxy(object sender, System.EventArgs e)
		{
			// Enables the proxy group to match the checkbox; its visibility is set separately by
			// the settings toggle above.
			grpTdaProxy.Enabled = cbxTdaUseProxy.Checked;
		}
						
		
		/// <summary>
		/// Only warns when the option is turned on; the box stays checked whatever the user does
		/// with the message.
		/// </summary>
		private void OnTTPositionRollOverChanged(object sender, System.EventArgs e)
		{
			if (cbxTTPositionRollOver.Checked)
				System.Windows.Forms.MessageBox.Show("Warning: Only enable this option if confirmed by your broker otherwise it is possible that your account positions could be incorrectly reported.", "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
		}
		
		
		/// <summary>
		/// Toggles the advanced settings the same way as the Tda handler, using its own
		/// zenFireExpanded flag.
		/// </summary>
		private void OnZenFireSettingsClick(object sender, System.EventArgs e)
		{
			zenFireExpanded = !zenFireExpanded;

			btnZenFireSettings.Text = zenFireExpanded ? "Settings <<" : "Settings >>";
			
			cbxZenFireLocalOcoSimulation.Visible = zenFireExpanded;
			lblZenFireEnvironment.Visible = zenFireExpanded;
			txtZenFireEnvironment.Visible = zenFireExpanded;				
		}

		/// <summary>
		/// Picks the page the Back button moves to. From the final page the step is chosen per
		/// provider, so Back goes to that provider's settings page. Providers that share a number,
		/// such as 15 or 23, share a page.
		/// </summary>
		private void wzdConnectOptions_Back(object sender, UtilityLibrary.Wizards.WizardForm.EventNextArgs e)
		{
			if (e.CurrentPage == pgeFinal)
			{
				switch (Globals.Brand2Provider(cboProvider.Text))
				{
					// Replay, Simulator, External and several other cases leave e.Step as it came
					// in.
					case VeltaLia.Cbi.Provider.Replay:					break;
					case VeltaLia.Cbi.Provider.Simulator:				break;
					case VeltaLia.Cbi.Provider.External:					break;
					case VeltaLia.Cbi.Provider.InteractiveBrokers:		e.Step = 14; break;
					case VeltaLia.Cbi.Provider.MBTrading:				e.Step = 12; break;
					case VeltaLia.Cbi.Provider.Patsystems:				e.Step = 10; break;
					case VeltaLia.Cbi.Provider.TrackData:				e.Step = 4; break;
					case VeltaLia.Cbi.Provider.Dtn:						e.Step = 13; break;
					case VeltaLia.Cbi.Provider.ESignal:					e.Step = 21; break;
					case VeltaLia.Cbi.Provider.Yahoo:					e.Step = 2; break;
					case VeltaLia.Cbi.Provider.CyberTrader:				e.Step = 21; break;
					case VeltaLia.Cbi.Provider.Photon:					e.Step = 8; break;
					case VeltaLia.Cbi.Provider.TradingTechnologies:		e.Step = 3; break;
					case VeltaLia.Cbi.Provider.Hosted:					e.Step = 1; break;
					case VeltaLia.Cbi.Provider.Gain:						e.Step = 18; break;
					case VeltaLia.Cbi.Provider.FFastFill:				e.Step = 20; break;
					case VeltaLia.Cbi.Provider.RolfeAndNolan:			e.Step = 7; break;
					case VeltaLia.Cbi.Provider.OpenTick:					e.Step = 11; break;
					case VeltaLia.Cbi.Provider.Tda:						e.Step = 5; break;
					case VeltaLia.Cbi.Provider.Collective2:				break;
					case VeltaLia.Cbi.Provider.Provider1:				e.Step = 9; break;
					case VeltaLia.Cbi.Provider.Provider2:				e.Step = 25; break;
					case VeltaLia.Cbi.Provider.Provider3:				e.Step = 16; break;
					case VeltaLia.Cbi.Provider.Provider4:				e.Step = 15; break;
					case VeltaLia.Cbi.Provider.Provider5:				e.Step = 15; break;
					case VeltaLia.Cbi.Provider.Provider6:				e.Step = 17; break;
					case VeltaLia.Cbi.Provider.Provider7:				e.Step = 13; break;
					case VeltaLia.Cbi.Provider.Provider8:				e.Step = 23; break;
					case VeltaLia.Cbi.Provider.Provider9:				break;
					case VeltaLia.Cbi.Provider.Provider10:				e.Step = 19; break;
					case VeltaLia.Cbi.Provider.Provider11:				e.Step = 1; break;
					case VeltaLia.Cbi.Provider.Provider12:				e.Step = 23; break;
					case VeltaLia.Cbi.Provider.Provider13:				e.Step = 24; break;
					case VeltaLia.Cbi.Provider.Provider14:				e.Step = 15; break;
					case VeltaLia.Cbi.Provider.Provider15:				break;
					case VeltaLia.Cbi.Provider.Provider16:				e.Step = 6; break;
					case VeltaLia.Cbi.Provider.Provider17:				break;
					case VeltaLia.Cbi.Provider.Provider18:				e.Step = 23; break;
					case VeltaLia.Cbi.Provider.Provider19:				e.Step = 15; break;
					case VeltaLia.Cbi.Provider.Provider20:				break;
					case VeltaLia.Cbi.Provider.Provider21:				e.Step = 19; break;
				}
			}
			else if (e.CurrentPage != pgeWelcome && e.CurrentPage != pgeGeneral)
				e.Step = e.CurrentPage.Index - 1;
		}

		/// <summary>
		/// Closes the form in response to the wizard's Cancel.
		/// </summary>
		private void wzdConnectOptions_Cancel(object sender, UtilityLibrary.Wizards.WizardForm.EventWizardCancelArgs e)
		{
			// The closing flag makes any later Cancel event return at once, so Close is requested
			// only once.
			if (closing)
				return;

			closing = true;
			Close();
		}

		#endregion
	}
}

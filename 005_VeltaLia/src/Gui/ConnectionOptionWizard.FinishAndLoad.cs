/*
 * Handles two events of the connection options wizard: showing a provider-specific warning when
 * the user finishes, and preparing its controls when it loads. On Finish, the runtime type of the
 * shared options object drives an ordered chain of type tests, and at most one modal warning is
 * shown. The first matching branch wins, and the handler changes no state. On Load, controls are
 * shown, hidden or checked depending on the provider and the license, the mode and country code
 * lists are filled, and page titles are replaced when Change is set. Load reads options.Provider
 * directly, so options must already be assigned when it runs; the type tests in Finish simply
 * evaluate to false on null.
 */
#region Using declarations
using System;
using System.Windows.Forms;
using VeltaLia.Data;
using VeltaLia.Cbi;
using UtilityLibrary.Wizards;
#endregion

namespace VeltaLia.Gui
{
	public partial class ConnectionOptionWizard : System.Windows.Forms.Form
	{	
		#region Wizard event methods
		/// <summary>
		/// When the user clicks on the Finish button.
		/// </summary>
		private void wzdConnectOptions_Finish(object sender, UtilityLibrary.Wizards.WizardForm.EventNextArgs e)
		{
			// Only one branch of this else-if chain can run. The BigTick test comes first, so an
			// object implementing IBigTickOptions with UseNativeOcoOrders set gets this message
			// even if it would also match a later type. A false flag does not end the chain:
			// evaluation moves on to the later type tests.
			if (options is IBigTickOptions && (options as IBigTickOptions).UseNativeOcoOrders)
			{
				// MessageBox.Show is modal with a single OK button, so the handler returns only
				// after the user dismisses the warning. Nothing is read from the result.
				MessageBox.Show("OCO Handling Disclaimer:\r\n\r\n" + 
					"The ‘one cancels other’ (OCO) functionality is only active if linked OCO orders are submitted within the same VeltaLia session.",
					"BigTick", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			else if (options is ContinuumOptions && (options as ICQGOptions).UseNativeOcoOrders)
			{
				// ContinuumOptions is matched by its class, but the OCO flag is read through the
				// ICQGOptions interface. The next two branches repeat this pattern with the same
				// eight-point text and differ only in the class tested and the caption, so a
				// change to the wording has to be made in all three places.
				MessageBox.Show("OCO Handling Disclaimer:\r\n\r\n" +
					"1) When cancelling orders, working orders within an OCO group will only be cancelled if any order of the group is cancelled directly within VeltaLia. In all other scenarios these working orders will remain working.\r\n" + 
					"2) An OCO group that has an order rejected will not cancel any remaining working orders in the group. This includes OCO groups used by ATM strategies which experience an order reject in part of the OCO paired stops/targets. Pending orders will not be submitted but instead be rejected as well.\r\n" + 
					"3) Order quantities of all working orders within an OCO group will be proportionately reduced upon a partial fill of any order in the group based off of original order quantity.\r\n" + 
					"4) There will be an approximated 200ms delay between submission of strategy based stop and target orders.\r\n" + 
					"5) The ‘one cancels other’ (OCO) functionality is only active if linked OCO orders are submitted within the same VeltaLia session.\r\n" +
					"6) ATM and NinjaScript strategy features such as trailing stops remain client side.\r\n" +
					"7) OCO groups cannot reuse IDs from earlier in the trading day. Please be sure to use unique IDs for new OCO groups.\r\n" +
					"8) If an ATM Strategy target order is rejected then it’s OCO associated stop order can only be cancelled manually via the Control Center Orders Grid.",
					"Continuum", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			else if (options is QUAREVIAOptions && (options as ICQGOptions).UseNativeOcoOrders)
			{
				// Same disclaimer as the Continuum branch, reached only when the options object is
				// not an IBigTickOptions with the flag set and not a ContinuumOptions with the
				// flag set.
				MessageBox.Show("OCO Handling Disclaimer:\r\n\r\n" +
					"1) When cancelling orders, working orders within an OCO group will only be cancelled if any order of the group is cancelled directly within VeltaLia. In all other scenarios these working orders will remain working.\r\n" + 
					"2) An OCO group that has an order rejected will not cancel any remaining working orders in the group. This includes OCO groups used by ATM strategies which experience an order reject in part of the OCO paired stops/targets. Pending orders will not be submitted but instead be rejected as well.\r\n" + 
					"3) Order quantities of all working orders within an OCO group will be proportionately reduced upon a partial fill of any order in the group based off of original order quantity.\r\n" + 
					"4) There will be an approximated 200ms delay between submission of strategy based stop and target orders.\r\n" + 
					"5) The ‘one cancels other’ (OCO) functionality is only active if linked OCO orders are submitted within the same VeltaLia session.\r\n" +
					"6) ATM and NinjaScript strategy features such as trailing stops remain client side.\r\n" +
					"7) OCO groups cannot reuse IDs from earlier in the trading day. Please be sure to use unique IDs for new OCO groups.\r\n" +
					"8) If an ATM Strategy target order is rejected then it’s OCO associated stop order can only be cancelled manually via the Control Center Orders Grid.",
					"QUAREVIA", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			else if (options is VeltaLiaQUAREVIAOptions && (options as ICQGOptions).UseNativeOcoOrders)
			{
				// Third copy of the native OCO disclaimer. Its caption is a fixed literal rather
				// than a value derived from the provider.
				MessageBox.Show("OCO Handling Disclaimer:\r\n\r\n" +
					"1) When cancelling orders, working orders within an OCO group will only be cancelled if any order of the group is cancelled directly within VeltaLia. In all other scenarios these working orders will remain working.\r\n" + 
					"2) An OCO group that has an order rejected will not cancel any remaining working orders in the group. This includes OCO groups used by ATM strategies which experience an order reject in part of the OCO paired stops/targets. Pending orders will not be submitted but instead be rejected as well.\r\n" + 
					"3) Order quantities of all working orders within an OCO group will be proportionately reduced upon a partial fill of any order in the group based off of original order quantity.\r\n" + 
					"4) There will be an approximated 200ms delay between submission of strategy based stop and target orders.\r\n" + 
					"5) The ‘one cancels other’ (OCO) functionality is only active if linked OCO orders are submitted within the same VeltaLia session.\r\n" +
					"6) ATM and NinjaScript strategy features such as trailing stops remain client side.\r\n" +
					"7) OCO groups cannot reuse IDs from earlier in the trading day. Please be sure to use unique IDs for new OCO groups.\r\n" +
					"8) If an ATM Strategy target order is rejected then it’s OCO associated stop order can only be cancelled manually via the Control Center Orders Grid.",
					"CQGX", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			else if (options is IFxcmOptions)
			{
				// From here to the end of the chain no branch checks a flag: a matching options
				// type always shows its warning when Finish is clicked. This branch tests the
				// IFxcmOptions interface, so any class implementing it qualifies unless an earlier
				// branch has already matched.
				MessageBox.Show("Disclaimer:\r\n\r\n" + 
					"1) Chart data is driven from the current bid price.\r\n" +
					"2) For positions that are scaled in, when exiting, FXCM will report multiple executions to match the scale in executions.\r\n" +
					"3) Connection losses to FXCM are only reported 1m30s after the fact from the FXCM API. It is possible to already be disconnected from FXCM and have VeltaLia not aware of this.\r\n" +
					"4) Using the FXCM account in VeltaLia and FXCM’s Trading Station at the same time can cause oddities in both software since they share the same API connection. If you closed an instrument in FXCM’s Trading Station, that instrument will no longer receive quote updates in VeltaLia.\r\n" +
					"5) For any order submitted during a prior trading session, if it was filled or cancelled before connecting or during a connection loss on the current session VeltaLia will be unable to determine the order state. As a result VeltaLia will set this order to a state of “Unknown” in the event that it was filled or cancelled prior to reconnect. It is your responsibility to call your broker to determine the true state of this order.\r\n" +
					"6) OCO (One cancels other) orders are locally simulated on your PC. This means that VeltaLia MUST be connected to your broker in order for the OCO capabilities to function. If you are disconnected and one of the OCO orders are filled, the other WILL NOT be cancelled.\r\n" + 
					"7) When trading CFDs through FXCM, be mindful of the order quantity being submitted since it may be higher than you were expecting when incrementing its value.\r\n" + 
					"8) Volume shown from real-time data may yield higher than expected values due to the decentralized nature of the price data feed.\r\n" +
					"9) Duplicate executions may appear in VeltaLia if an open position is older than 3 days ago\r\n" +
					"10) Accounts created for MT4 are NOT supported in VeltaLia and can lead to incorrect order and position handling. If you have previously used MT4 with your FXCM account, please check with your broker to ensure your account will work with VeltaLia",
					"FXCM", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}

			else if (options is GainOptions)
			{
				// GainOptions is tested by class. Its text is a fixed literal, including the
				// limits it states, so no value in it tracks configuration.
				MessageBox.Show("Disclaimer:\r\n\r\n" + 
					"1) Order submission, modifications, and cancellations that occur outside of the VeltaLia application will not display in VeltaLia until you disconnect and reconnect.\r\n" + 
					"2) DAY orders expire at 5 PM ET and could still show as working if you are connected through this time. This is a limitation of the FOREX.com API. Reconnect to clear these orders.\r\n" +
					"3) Chart data is driven by the current bid price.\r\n" +
					"4) During major fundamental announcements you could experience abnormal delays with order status confirmations.\r\n" +
					"5) The maximum trade size for a market order is 5 million (5,000 1K micro lots). If your position size is greater than 5 million, you will experience order rejections when trying to close your position via any CLOSE button or Flatten All menu resulting in an unclosed position.\r\n" + 
					"6) OCO (One cancels other) orders are locally simulated on your PC. This means that VeltaLia MUST be connected to your broker in order for the OCO capabilities to function. If you are disconnected and one of the OCO orders are filled, the other WILL NOT be cancelled.",
					"FOREX.com", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);	
			}
			else if (options is GftOptions)
			{
				// The caption is not a literal but the result of Globals.Provider2Brand for
				// Provider.Provider6, so the title shown follows whatever that method returns.
				MessageBox.Show("Disclaimer:\r\n\r\n" + 
					"1) Chart data is driven from the current bid price.\r\n" +
					"2) During high market volatility you could experience abnormal delays with order status confirmations.\r\n" +
					"3) Please remember what contract size (10k, 100k, etc)  and margin rate (1%, 2%, etc) you setup with your clearing provider for your account or you may get an order rejection.\r\n" +
					"4) The currency used to fund your account (ie: US Dollars, Euro's, Pounds, etc) will be shown on VeltaLia.  If you are seeing a symbol that does not match the currency used contact VeltaLia to adjust your Microsoft computer settings.\r\n" +
					"5) There is a maximum order size of 20 lots in FX by default with GFT.  You can request to have this changed by contacting GFT directly.\r\n" +
					"6) If you are trading non-USD pairs please ensure you have data streaming for related USD conversion pairs prior to placing orders. This is required for accurate PnL reporting.",
					Globals.Provider2Brand(Provider.Provider6), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);		
			}
			else if (options is IBOptions)
			{
				// Three-point disclaimer with a fixed caption. The caption argument is placed on
				// its own line, followed by the button and icon arguments.
				MessageBox.Show("Disclaimer:\r\n\r\n" + 
					"1) FX (Currency) positions reported in VeltaLia are identical to the position reported in TWS's FX Portfolio section of the Account window and NOT the cash value reported in the Market Value section.\r\n" +
					"2) There is a known bug with Interactive Broker’s TWS where a position’s average entry price is reported as zero. This only affects futures contracts. When VeltaLia detects this bug, it attempts to calculate the position’s average entry price based on historical execution data. If any historical execution data is missing (can happen if initiating a position in TWS while VeltaLia is disconnected and then carrying that position overnight) the position’s average entry price will be slightly incorrect. This will affect the display of the average entry price and real-time position profit and loss calculation. This can also affect the generation of performance data however, you can rectify this by manually adding historical executions in the VeltaLia database. See the Help Guide, Control Center, Executions Tab.\r\n" +
					"3) If you are trading non-USD pairs please ensure you have data streaming for related USD conversion pairs prior to placing orders. This is required for accurate PnL reporting.",
					"Interactive Brokers",
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);		
			}
			else if (options is MbtOptions)
			{
				// This text has no heading line and inserts Globals.ProductName at several points
				// by concatenation, so the product name in the message follows that property.
				// Points are separated by blank lines ("\r\n\r\n") rather than single line breaks
				// as in the other branches.
				MessageBox.Show("1) MB Trading supports changing the order type of an active order. This is not common practice. "
					+ Globals.ProductName + " does not support this feature. As a result, if you place a LIMIT order in MBT Navigator, then change it to a MARKET order and then later logon with "
					+ Globals.ProductName + ", the prior LIMIT order will show up in the order display tab as a working order. This is merely a display issue and will clear itself out the next day." +
				
					"\r\n\r\n2) MB Trading TTO orders are not supported by " + Globals.ProductName + ".\r\n\r\n3) " + Globals.ProductName + 
					" will modify your MBT Navigator settings and disable MBT order confirmation box on order placement, change and cancellation.\r\n\r\n"
					+"4) MB Trading position events are generated before orders are executed. Since " + Globals.ProductName + 
					" relies on execution events to come prior to position events, you will experience limitations with tracking " +
					"positions from the Strategies tab of the Control Center and trying to rely on the standard sequence of events (order execution before position) in NinjaScript.\r\n\r\n" +
					"5) If you are trading non-USD pairs please ensure you have data streaming for related USD conversion pairs prior to placing orders. This is required for accurate PnL reporting.\r\n\r\n" +
					"6) OCO orders and ATM Strategies with stop and targets are not supported for equities." ,
					"MB Trading",
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);		
			}
			else if (options is OpenTickOptions)
			{
				// Headed "Known Limitations" instead of "Disclaimer". Otherwise it has the same
				// OK-only, exclamation-icon form as the other branches.
				MessageBox.Show("Known Limitations:\r\n\r\n" + 
					"1) There is only a limited amount of historical daily data (back to 2003)\r\n" +
					"2) Expect to experience extended historical data load wait times\r\n" +
					"3) Expect to see bad ticks in historical data (OpenTick data is unfiltered) \r\n" +
					"4) VeltaLia does not support OpenTick Level 2 (Market Depth) data",
					"OpenTick",
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);		
			}
			else if (options is TeltabexOptions)
			{
				// A single sentence with no heading or numbering. Like the GFT branch, its caption
				// comes from Globals.Provider2Brand, here for Provider.Provider1.
				MessageBox.Show("If you are trading non-USD pairs please ensure you have data streaming for related USD conversion pairs prior to placing orders. This is required for accurate PnL reporting.",
					Globals.Provider2Brand(Provider.Provider1),
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);		
			}
			else if (options is SharpPointOptions)
			{
				// Globals.ProductName is concatenated into points 3, 4 and 6, so the product name
				// appears in four places in this message. The caption is a fixed literal.
				MessageBox.Show(
					"Disclaimer:\r\n\r\n" + 
					"1) Auction orders are not supported.\r\n" + 
					"2) Options and LME instruments are not supported.\r\n" + 
					"3) HKEX does not support market orders and subsequently any " + Globals.ProductName + 
					" function that would submit a market order will be rejected. An example of this is the Close button when a position is unprotected without limit orders.\r\n" +
					"4) OCO (One cancels other) orders are locally simulated on your PC. This means that " + Globals.ProductName +  
					" MUST be connected to your broker in order for the OCO capabilities to function. If you are disconnected and one of the OCO orders are filled, the other WILL NOT be cancelled.\r\n" +
					"5) First time account setup must change password and subscribe to desired market data scheme to receive non-delayed live data. This is done via an external process which you should have received instruction upon receiving your account credentials. If you have not received these instructions or require assistance in setting up your new account please contact your broker.\r\n" + 
					"6) For any order submitted during a prior trading session, if it was filled or cancelled before connecting or during a connection loss on the current session " +
					Globals.ProductName + " will be unable to determine the order state. As a result " + Globals.ProductName +
					" will set this order to a state of 'Unknown' in the event it was filled or cancelled prior to reconnect. It is your responsibility to call your broker to determine the true state of this order.",
					"Quam",
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			else if (options is TdaOptions)
			{
				// Two-point disclaimer. Its string ends with a trailing "\r\n", unlike most other
				// branches.
				MessageBox.Show("Disclaimer:\r\n\r\n" + 
					"1) When submitting orders within an OCO group, the orders must be submitted as a pair and after submission, those orders will be no longer modifiable. To make a change to an OCO grouped order it must be cancelled and re-submitted. ATM functionality which would modify submitted stops and targets on TD Ameritrade accounts are therefore not supported.\r\n" +
					"2) TD Ameritrade supports changing the order type of an active order. This is not common practice. VeltaLia does not support this feature.\r\n",
					"TD AMERITRADE",
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			else if (options is TTOptions)
			{
				// Last branch of the chain. If the options object matches none of the tested
				// types, or matches a flagged type whose flag is false, the handler returns
				// without showing anything; the event args e are never read or changed in any
				// case.
				MessageBox.Show("Disclaimer:\r\n\r\n" + 
					"1) Carrying positions overnight is NOT supported. If you hold positions overnight, open position size and average price may be incorrectly reported\r\n" +
					"2) If orders are entered by your broker in their back office, open position size and average entry price may be incorrectly reported\r\n\r\n" +
					"If you find yourself in the above situations, it is your responsibility to check with your broker to ensure your correct position state.", 
					"Trading Technologies",
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);					
			}

		}

		/// <summary>
		/// Runs once the wizard is loading its UI. Besides preparing provider-specific controls, it
		/// clears the loading field before the checkbox and combo box changes that follow.
		/// </summary>
		private void wzdConnectOptions_Load(object sender, System.EventArgs e)
		{
			// The CME waiver checkbox takes the global setting only for Provider.Provider7. For
			// every other provider, its designer default is left unchanged.
			if (options.Provider == Provider.Provider7)
				cbxIQFeedCmeWaiver.Checked = Globals.KinetickCmeWaiver;
			
			// Set to false before the controls below are changed. Any handler that reads loading
			// while these Checked and SelectedItem assignments raise change events will therefore
			// already see false.
			loading = false;

			// String == in C# is an ordinal, case-sensitive comparison, so only an exact match of
			// the vendor code selects the branch that shows the fields. Any other value, including
			// null, takes the else branch.
			if (License.VendorCode == "5B0A1A68-50B1-4d17-BCCD-8B096FDE52CD")
			{				
				// Checks the standard API option and shows each label and text box pair for the
				// eSignal servers and password. Each Show call is paired with a Hide call in the
				// else branch, so a field added to one list needs a matching entry in the other.
				cbxUseStandardApi.Checked = true; 
				lblEsignalDailyServer.Show(); 
				txtEsignalDailyServer.Show(); 
				lblEsignalIntTickServer.Show(); 
				txtEsignalIntTickServer.Show();
				lblEsignalLevel2Server.Show(); 
				txtEsignalLevel2Server.Show(); 
				lblEsignalNewsServer.Show(); 
				txtEsignalNewsServer.Show();
				lblEsignalTickServer.Show(); 
				txtEsignalTickServer.Show();
				lblEsignalPassword.Show(); 
				txtEsignalPassword.Show();
			}
			else
			{
				// The reverse case: the standard API option is unchecked and the same six label
				// and text box pairs are hidden. This leaves the eSignal server settings out of
				// view.
				cbxUseStandardApi.Checked = false; 
				lblEsignalDailyServer.Hide(); 
				txtEsignalDailyServer.Hide(); 
				lblEsignalIntTickServer.Hide(); 
				txtEsignalIntTickServer.Hide();
				lblEsignalLevel2Server.Hide(); 
				txtEsignalLevel2Server.Hide(); 
				lblEsignalNewsServer.Hide(); 
				txtEsignalNewsServer.Hide();
				lblEsignalTickServer.Hide(); 
				txtEsignalTickServer.Hide();
				lblEsignalPassword.Hide(); 
				txtEsignalPassword.Hide();
			}	
			// The checkbox is hidden in both branches, so the user cannot toggle it. Its Checked
			// state is set only by the license test above.
			cbxUseStandardApi.Hide();

			// Demo is added before Live, so Demo is at index 0 and Live at index 1. Each entry is
			// the enum name as a string, and these items are added every time this handler runs.
			cbxGainMode.Items.Add(Mode.Demo.ToString());
			cbxGainMode.Items.Add(Mode.Live.ToString());
			// Setting SelectedItem to a new string still finds the added entry, because the combo
			// box matches items by Equals and strings compare by value. As a result, Live at index
			// 1 becomes the default selection.
			cbxGainMode.SelectedItem = Mode.Live.ToString();

			// Same setup for the GFT mode list: Demo at index 0, Live at index 1, and Live
			// selected below.
			cbxGftMode.Items.Add(Mode.Demo.ToString());
			cbxGftMode.Items.Add(Mode.Live.ToString());
			cbxGftMode.SelectedItem = Mode.Live.ToString();

			// Codes are appended in the order CountryCode enumerates them. Nothing here sorts the
			// list or removes duplicates.
			foreach (string code in CountryCode)
				cboPatsystemsCountryCode.Items.Add(code);

			// When Change is set, the welcome and final page texts are replaced so the wizard
			// reads as editing an existing connection. When it is false, the titles set elsewhere
			// on these pages stay as they are.
			if (Change)
			{
				// Only the final page's title is replaced. Its description is left as it was.
				pgeFinal.Title = "Managing an existing connection";
				// The welcome page gets both a new description and a new title, the title being
				// set on the next line.
				pgeWelcome.Description = "This wizard will guide you through the process of managing your existing account connection.";
				pgeWelcome.Title = "Manage an existing connection";
			}
		}
		#endregion
	}
}

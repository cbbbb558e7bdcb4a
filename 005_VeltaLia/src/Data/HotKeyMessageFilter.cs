/*
 * Catches key-down messages for the whole application before any window gets them, and turns
 * configured hot keys into commands. ApplicationStart registers one shared filter and
 * ApplicationExit removes it. PreFilterMessage builds a Keys value from the message and current
 * modifiers and checks it against HotKeyManager.GlobalHotKeys. If none matches, it passes the key
 * to the active ChartForm or to an active IHotKeyProcessor form. Returning true consumes the
 * message; false lets normal dispatch continue.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.Level2;
using VeltaLia.Gui.News;
using VeltaLia.Gui.TimeAndSales;
using VeltaLia.Gui.SuperDom;
using VeltaLia.Gui;
using VeltaLia.MarketAnalyzer;
using VeltaLia.Strategy;

namespace VeltaLia.Data
{
    internal class HotKeyMessageFilter : IMessageFilter
    {
        #region Variables
        /// <summary>
        /// ApplicationStart adds this one instance and ApplicationExit removes it; removal needs
        /// this same reference.
        /// </summary>
        private static HotKeyMessageFilter hotKeyMessageFilter = new HotKeyMessageFilter();
        #endregion

        #region Methods
        internal static void ApplicationExit()
        {
            Application.RemoveMessageFilter(hotKeyMessageFilter);
        }

        internal static void ApplicationStart()
        {
            Application.AddMessageFilter(hotKeyMessageFilter);
        }

        public bool PreFilterMessage(ref Message m)
        {
            #region Variables
            #region General
            const int WM_KEYDOWN = 0x100;
            const int WM_SYSKEYDOWN = 0x0104;

            // Only key-down messages are handled, and only while a form of this application is
            // active and not modal.
            if ((m.Msg != WM_KEYDOWN) && (m.Msg != WM_SYSKEYDOWN) || Form.ActiveForm == null || Form.ActiveForm.Modal)
                    return false;

            Keys key;

            unchecked
            {
                // The low 16 bits of WParam hold the virtual-key code; on 64-bit it is read as a
                // long first, and unchecked stops the narrowing from throwing.
                key = (Keys)(VeltaLia.Cbi.Core.Is64Bit ? (int)(long)m.WParam & 0xFFFF : (int)m.WParam & 0xFFFF);
            }

            // Adds the modifier state, so N pressed with Ctrl gives Keys.N | Keys.Control, the
            // same packed int KeyConverter stores.
            key |= Control.ModifierKeys;

            // Combinations that the settings editor would also reject are passed on untouched.
            if (!ToolStripManager.IsValidShortcut(key) || !KeyEditor.IsValidHotKey(key))
                return false;
			#endregion
			
			#region Indicates if the active form is a ChartForm
			ChartForm chartForm = null;
			
			if(Form.ActiveForm is ChartForm)
				chartForm = Form.ActiveForm as ChartForm;
			#endregion
			
			#region GlobalHotKeys
            // Keys are compared as ints with the stored settings, and the first match wins. When
            // the license blocks order commands, nothing happens here and the key goes on to the
            // checks below.
            if (HotKeyManager.GlobalHotKeys.CancelAllOrders == (int)key)
            {
                if (!VeltaLia.Cbi.License.IsDirect || VeltaLia.Cbi.License.IsDirectLegacy)
                {
                    Trace.WriteLine("Data.HotKeyMessageFilter.PreFilterMessage.CancelAllOrders");
                    LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Cancel All Orders", LogLevel.Information, LogCategory.Order));
                    // Locks the connection list, then each connection's account list, while
                    // enumerating them, and asks every account to cancel its orders.
                    lock(VeltaLia.Cbi.Globals.Connections)
						foreach (Connection connection in VeltaLia.Cbi.Globals.Connections)
							lock (connection.Accounts)
								foreach (Account account in connection.Accounts)
									account.CancelAllOrders(null);
                    return true;
                }
            }

            // A new if chain starts here, so a cancel-all match blocked by the license still
            // reaches this check.
            if(HotKeyManager.GlobalHotKeys.CloseWorkSpace == (int)key)
            {
            	WorkspaceOptions.CloseCurrentWorkspace();
            	return true;
            }
            else if (HotKeyManager.GlobalHotKeys.FlattenEverything == (int)key)
            {
                // This uses the same license gate as cancel-all; when it blocks, the key continues
                // to the NewAlerts chain below.
                if (!VeltaLia.Cbi.License.IsDirect || VeltaLia.Cbi.License.IsDirectLegacy)
                {
                    Trace.WriteLine("Data.HotKeyMessageFilter.PreFilterMessage.FlattenEverything");
                    LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Flatten Everything", LogLevel.Information, LogCategory.Default));
                    SuperDom.FlattenEverything();
                    return true;
                }
                
            }

            // From here on every branch is else-if, so the chart and IHotKeyProcessor handlers run
            // only when no global key in this chain matched.
            if (HotKeyManager.GlobalHotKeys.NewAlerts == (int)key)
            {
            	VeltaLia.Gui.Globals.AlertWindow.Show();
                VeltaLia.Gui.Globals.AlertWindow.BringToFront();
                if (VeltaLia.Gui.Globals.AlertWindow.WindowState == FormWindowState.Minimized)
                    VeltaLia.Gui.Globals.AlertWindow.WindowState = FormWindowState.Normal;
                return true;
            }
            else if (HotKeyManager.GlobalHotKeys.NewBasicEntry == (int)key)
            {
            	new VeltaLia.Gui.BasicEntry.BasicEntry().Show();
                return true;
            }
            else if (HotKeyManager.GlobalHotKeys.NewChart == (int)key)
            {
                // The chart setup dialog is disposed after use; the chart is shown only when the
                // dialog returns OK and produced a ChartForm.
                using (ChartBars chartBars = new ChartBars(null, null))
                    if (chartBars.ShowDialog() == DialogResult.OK && chartBars.ChartForm != null)
                        chartBars.ChartForm.Show();
                return true;
            }
            else if (HotKeyManager.GlobalHotKeys.NewDynamicSuperDom == (int)key)
            {
            	new SuperDom() { Dynamic = true }.Show();
                return true;
            }
            else if (HotKeyManager.GlobalHotKeys.NewFXEntry == (int)key)
            {
                new VeltaLia.Gui.FXEntry.FXEntry().Show();
                return true;
            }
            else if (HotKeyManager.GlobalHotKeys.NewFXPro == (int)key)
            {
                new VeltaLia.Gui.FXPro.FXPro().Show();
                return true;
            }
            else if (HotKeyManager.GlobalHotKeys.NewLevel2 == (int)key)
            {
            	new Level2().Show();
                return true;
            }
            else if (HotKeyManager.GlobalHotKeys.NewMarketAnalyzer == (int)key)
            {
                new MarketAnalyzer.MarketAnalyzer().Show();
                return true;
            }
            else if (HotKeyManager.GlobalHotKeys.NewNews == (int)key)
            {
                new News().Show();
                return true;
            }
            else if (HotKeyManager.GlobalHotKeys.NewStaticSuperDom == (int)key)
            {
            	new SuperDom().Show();
                return true;
            }
            else if (HotKeyManager.GlobalHotKeys.NewStrategyAnalyzer == (int)key)
            {
              	new StrategyAnalyzer().Show();
                return true;
            }
            else if (HotKeyManager.GlobalHotKeys.NewTimeAndSales == (int)key)
            {
            	new TimeAndSales().Show();
                return true;
            }
            else if (HotKeyManager.GlobalHotKeys.NextWorkSpace == (int)key)
            {
            	// Steps forward through Filename2Document with wrap-around: with three workspaces
            	// and the current one at index 2, the next index is 0.
            	int index = WorkspaceOptions.Filename2Document.IndexOfKey(WorkspaceOptions.GetCurrentFilename());
            	if(index < WorkspaceOptions.Filename2Document.Count - 1)
            		index++;
            	else
            		index = 0;
                WorkspaceOptions.SwitchWorkspace((string)WorkspaceOptions.Filename2Document.GetKey(index), true);

                // License.Log runs only while WorkspaceOptions.logged is false; setting the flag
                // keeps later switches from logging again.
                if (!WorkspaceOptions.logged)
                {
                    VeltaLia.Cbi.License.Log("Workspaces");
                    WorkspaceOptions.logged = true;
                }
                return true;
            }
            else if (HotKeyManager.GlobalHotKeys.PreviousWorkSpace == (int)key)
            {
            	// This mirrors the next-workspace case: from index 0 it wraps to the last entry,
            	// Count - 1.
            	int index = WorkspaceOptions.Filename2Document.IndexOfKey(WorkspaceOptions.GetCurrentFilename());
            	if(index > 0)
            		index--;
            	else
            		index = WorkspaceOptions.Filename2Document.Count-1;
            	WorkspaceOptions.SwitchWorkspace((string)WorkspaceOptions.Filename2Document.GetKey(index), true);
            	
                if (!WorkspaceOptions.logged)
                {
                    VeltaLia.Cbi.License.Log("Workspaces");
                    WorkspaceOptions.logged = true;
                }
                return true;
            }
			else if (HotKeyManager.GlobalHotKeys.SaveWorkSpace == (int)key)
			{
				WorkspaceOptions.SaveWorkspaceAs(VeltaLia.Gui.WorkspaceOptions.GetCurrentFilename(), WorkspaceOptions.GetCurrentFilename());
				return true;
			}
			else if (HotKeyManager.GlobalHotKeys.ToolsHistoricalDataManager == (int)key)
			{
				VeltaLia.Gui.Globals.HistoricalDataManager.Show();
				VeltaLia.Gui.Globals.HistoricalDataManager.BringToFront();
				if (VeltaLia.Gui.Globals.HistoricalDataManager.WindowState == FormWindowState.Minimized)
					VeltaLia.Gui.Globals.HistoricalDataManager.WindowState = FormWindowState.Normal;
				return true;
			}
			else if (HotKeyManager.GlobalHotKeys.ToolsHotKeyManager == (int)key)
			{
				// ShowDialog blocks inside the filter until the manager closes; the key is then
				// reported as handled.
				new HotKeyManager().ShowDialog();
				return true;
			}
			else if (HotKeyManager.GlobalHotKeys.ToolsIndicators == (int)key)
			{
				VeltaLia.Code.OpenFileForm.EditIndicator();
				return true;
			}
			else if (HotKeyManager.GlobalHotKeys.ToolsInstrumentManager == (int)key)
			{
				new InstrumentManager().ShowDialog();
				return true;
			}
            else if (HotKeyManager.GlobalHotKeys.ToolsOutputWindow == (int)key)
			{
				VeltaLia.Gui.Globals.OutputWindow.Show();
				VeltaLia.Gui.Globals.OutputWindow.BringToFront();
				if (VeltaLia.Gui.Globals.OutputWindow.WindowState == FormWindowState.Minimized)
					VeltaLia.Gui.Globals.OutputWindow.WindowState = FormWindowState.Normal;
				return true;
			}
			else if (HotKeyManager.GlobalHotKeys.ToolsSessionManager == (int)key)
			{
				new SessionManager().ShowDialog();
				return true;
			}
			else if (HotKeyManager.GlobalHotKeys.ToolsStrategies == (int)key)
			{
				VeltaLia.Code.OpenFileForm.EditStrategy();
				return true;
			}
			#endregion
			#region ChartHotKeys
			else if(chartForm != null)
			{
				// The chart form gets the key first, then its chart trader control if that is
				// enabled. The chart's result is returned either way, so the IHotKeyProcessor
				// branch never applies to a ChartForm.
				bool processed = chartForm.HotKey(key);
				
				if(!processed)
					processed = chartForm.ChartControl.ChartTraderEnabled && chartForm.ChartControl.ctrChartTraderControl.HotKey(key);
				
				return processed;
			}
			#endregion
			#region CustomHotKeys
			else if(Form.ActiveForm is IHotKeyProcessor)
			{
				// Any other active form can take keys by implementing IHotKeyProcessor; its HotKey
				// result decides whether the message is consumed.
				IHotKeyProcessor control = Form.ActiveForm as IHotKeyProcessor;
				
				return control.HotKey(key);
			}
			#endregion

            // This is reached when nothing matched; false lets Windows Forms dispatch the key
            // normally.
            return false;
            #endregion
        }
		#endregion
    }
}

/*
 * Keeps one process-wide set of hot key objects, one per window category, plus the order entry
 * flag. They are read from configuration on first access, and a single lock object guards them.
 * Every static getter calls LoadHotKeys first, so stored values are read at most once per process;
 * Reset instead marks them loaded with defaults. The editor window clones the in-force objects
 * into its own fields and shows one at a time in a property grid. On OK it puts its objects in
 * force, writes everything back and raises Updated, while Cancel drops the working objects without
 * touching the statics.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;

namespace VeltaLia.Data
{
	/// <summary>
	/// The hot keys in force (kept in Config.xml under HotKeys) and the window that edits them:
	/// the window works on copies (the *Local fields, which KeyConverter checks for keys in use)
	/// and OK puts them in force, saves them and raises Updated.
	/// </summary>
	public class HotKeyManager : Form
	{
		/// <summary>
		/// In-force objects, one per category; they stay null until LoadHotKeys runs, which is why
		/// every public getter loads first.
		/// </summary>
		private static ChartHotKeys				chartHotKeys;
		private static GlobalHotKeys			globalHotKeys;
		private static GridHotKeys				gridHotKeys;
		private static MarketAnalyzerHotKeys	marketAnalyzerHotKeys;
		private static NinjaScriptEditorHotKeys	ninjaScriptEditorHotKeys;
		private static NinjaScriptHotKeys		ninjaScriptHotKeys;
		private static OrderEntryHotKeys		orderEntryHotKeys;
		private static SuperDomHotKeys			superDomHotKeys;
		/// <summary>
		/// Taken by the constructor, LoadHotKeys, OnOk, Reset and Save, so loading, replacing and
		/// writing the set do not interleave with each other.
		/// </summary>
		private static object					syncHotKeys				= new object();
		/// <summary>
		/// Backing delegate of Updated; Save invokes it with a null sender.
		/// </summary>
		private static EventHandler				updated;
		/// <summary>
		/// Starts as true and stays true when no stored value exists, because LoadHotKeys treats a
		/// null read as true.
		/// </summary>
		private static bool						useOrderEntryHotKeys	= true;
		/// <summary>
		/// Set before the reads begin, so every later call to LoadHotKeys returns at once.
		/// </summary>
		private static bool						loaded;

		/// <summary>The editor window that is open, if any</summary>
		internal static HotKeyManager			currentHotKeyManager;

		private CheckBox						cbxUseOrderEntryHotKeys;
		/// <summary>
		/// Working objects the window edits. OK makes them the in-force objects, and the Reset
		/// button replaces them with new default instances.
		/// </summary>
		internal ChartHotKeys					chartHotKeysLocal;
		internal GlobalHotKeys					globalHotKeysLocal;
		internal PropertyGrid					grdProperties;
		internal GridHotKeys					gridHotKeysLocal;
		private ListBox							lbxCategories;
		internal MarketAnalyzerHotKeys			marketAnalyzerHotKeysLocal;
		internal NinjaScriptEditorHotKeys		ninjaScriptEditorHotKeysLocal;
		internal NinjaScriptHotKeys				ninjaScriptHotKeysLocal;
		internal OrderEntryHotKeys				orderEntryHotKeysLocal;
		internal SuperDomHotKeys				superDomHotKeysLocal;

		public HotKeyManager()
		{
			// Loading first guarantees the statics are non-null before they are cloned below.
			LoadHotKeys();
			// The clones are taken under the lock, so all eight come from the same set even if
			// another window's OK or Reset runs at the same time.
			lock (syncHotKeys)
			{
				chartHotKeysLocal				= (ChartHotKeys) chartHotKeys.Clone();
				globalHotKeysLocal				= (GlobalHotKeys) globalHotKeys.Clone();
				gridHotKeysLocal				= (GridHotKeys) gridHotKeys.Clone();
				marketAnalyzerHotKeysLocal		= (MarketAnalyzerHotKeys) marketAnalyzerHotKeys.Clone();
				ninjaScriptEditorHotKeysLocal	= (NinjaScriptEditorHotKeys) ninjaScriptEditorHotKeys.Clone();
				ninjaScriptHotKeysLocal			= (NinjaScriptHotKeys) ninjaScriptHotKeys.Clone();
				orderEntryHotKeysLocal			= (OrderEntryHotKeys) orderEntryHotKeys.Clone();
				superDomHotKeysLocal			= (SuperDomHotKeys) superDomHotKeys.Clone();
			}

			lbxCategories				= new ListBox();
			lbxCategories.Dock			= DockStyle.Left;
			lbxCategories.Width			= 150;
			// The item order must match the locals array in OnCategoryChanged, which differs from
			// the field order; for example, index 1 is Order Entry and index 2 is Chart.
			lbxCategories.Items.AddRange(new object[] { "Global", "Order Entry", "Chart", "Grid", "Market Analyzer", "NinjaScript", "NinjaScript Editor", "SuperDOM" });
			lbxCategories.SelectedIndexChanged += new EventHandler(OnCategoryChanged);

			grdProperties				= new PropertyGrid();
			grdProperties.Dock			= DockStyle.Fill;
			grdProperties.ToolbarVisible = false;

			Panel buttons				= new Panel();
			buttons.Dock				= DockStyle.Bottom;
			buttons.Height				= 36;
			cbxUseOrderEntryHotKeys		= new CheckBox();
			cbxUseOrderEntryHotKeys.Text = "Use order entry hot keys";
			// Shows the flag in force; the box is read back only in OnOk.
			cbxUseOrderEntryHotKeys.Checked = useOrderEntryHotKeys;
			cbxUseOrderEntryHotKeys.Location = new Point(6, 8);
			cbxUseOrderEntryHotKeys.Width = 180;
			Button btnReset				= new Button();
			btnReset.Text				= "Reset";
			btnReset.Location			= new Point(200, 6);
			btnReset.Click				+= new EventHandler(OnReset);
			Button btnOk				= new Button();
			btnOk.Text					= "OK";
			btnOk.Location				= new Point(290, 6);
			btnOk.Click					+= new EventHandler(OnOk);
			Button btnCancel			= new Button();
			btnCancel.Text				= "Cancel";
			// Cancel closes through DialogResult alone, with no handler, so the working objects
			// are simply dropped.
			btnCancel.DialogResult		= DialogResult.Cancel;
			btnCancel.Location			= new Point(380, 6);
			buttons.Controls.AddRange(new Control[] { cbxUseOrderEntryHotKeys, btnReset, btnOk, btnCancel });

			ClientSize					= new Size(620, 460);
			// The Fill grid is added before the docked list and panel; WinForms docks the
			// last-added controls first, so the panel and list claim their edges and the grid
			// takes what is left.
			Controls.Add(grdProperties);
			Controls.Add(lbxCategories);
			Controls.Add(buttons);
			CancelButton				= btnCancel;
			Text						= "Hot Keys";
			// Setting the index fires OnCategoryChanged, which puts the Global object in the grid;
			// this has to come after the clones exist.
			lbxCategories.SelectedIndex	= 0;

			// Only the latest window is tracked. The close handler checks identity, so closing an
			// older window leaves a newer one registered.
			currentHotKeyManager		= this;
			FormClosed					+= delegate { if (currentHotKeyManager == this) currentHotKeyManager = null; };
		}

		/// <summary>
		/// Each getter forces the one-time load. OK and Reset replace the in-force objects rather
		/// than change them, so code holding an earlier reference keeps the old values.
		/// </summary>
		public static ChartHotKeys ChartHotKeys							{ get { LoadHotKeys(); return chartHotKeys; } }
		public static GlobalHotKeys GlobalHotKeys						{ get { LoadHotKeys(); return globalHotKeys; } }
		public static GridHotKeys GridHotKeys							{ get { LoadHotKeys(); return gridHotKeys; } }
		public static MarketAnalyzerHotKeys MarketAnalyzerHotKeys		{ get { LoadHotKeys(); return marketAnalyzerHotKeys; } }
		public static NinjaScriptEditorHotKeys NinjaScriptEditorHotKeys	{ get { LoadHotKeys(); return ninjaScriptEditorHotKeys; } }
		public static NinjaScriptHotKeys NinjaScriptHotKeys				{ get { LoadHotKeys(); return ninjaScriptHotKeys; } }
		public static OrderEntryHotKeys OrderEntryHotKeys				{ get { LoadHotKeys(); return orderEntryHotKeys; } }
		public static SuperDomHotKeys SuperDomHotKeys					{ get { LoadHotKeys(); return superDomHotKeys; } }

		/// <summary>
		/// Reads the hot keys from Config.xml, once; a category not stored keeps its defaults.
		/// </summary>
		private static void LoadHotKeys()
		{
			lock (syncHotKeys)
			{
				if (loaded)
					return;
				loaded = true;

				chartHotKeys				= (ChartHotKeys) Read("Chart", typeof(ChartHotKeys));
				globalHotKeys				= (GlobalHotKeys) Read("Global", typeof(GlobalHotKeys));
				gridHotKeys					= (GridHotKeys) Read("Grid", typeof(GridHotKeys));
				marketAnalyzerHotKeys		= (MarketAnalyzerHotKeys) Read("MarketAnalyzer", typeof(MarketAnalyzerHotKeys));
				ninjaScriptEditorHotKeys	= (NinjaScriptEditorHotKeys) Read("NinjaScriptEditor", typeof(NinjaScriptEditorHotKeys));
				ninjaScriptHotKeys			= (NinjaScriptHotKeys) Read("NinjaScript", typeof(NinjaScriptHotKeys));
				orderEntryHotKeys			= (OrderEntryHotKeys) Read("OrderEntry", typeof(OrderEntryHotKeys));
				superDomHotKeys				= (SuperDomHotKeys) Read("SuperDom", typeof(SuperDomHotKeys));
				// A missing or unreadable flag comes back null from Read and counts as true.
				object use					= Read("UseOrderEntryHotKeys", typeof(bool));
				useOrderEntryHotKeys		= use == null || (bool) use;
			}
		}

		private void OnCategoryChanged(object sender, EventArgs e)
		{
			// Built on each call so it sees any objects OnReset has just swapped in; its order
			// follows the list items.
			object[] locals = new object[] { globalHotKeysLocal, orderEntryHotKeysLocal, chartHotKeysLocal, gridHotKeysLocal,
				marketAnalyzerHotKeysLocal, ninjaScriptHotKeysLocal, ninjaScriptEditorHotKeysLocal, superDomHotKeysLocal };
			// No selection (index -1) clears the grid.
			grdProperties.SelectedObject = lbxCategories.SelectedIndex < 0 ? null : locals[lbxCategories.SelectedIndex];
		}

		private void OnOk(object sender, EventArgs e)
		{
			lock (syncHotKeys)
			{
				// The working objects themselves become the in-force ones, not copies of them; the
				// window closes right after.
				chartHotKeys				= chartHotKeysLocal;
				globalHotKeys				= globalHotKeysLocal;
				gridHotKeys					= gridHotKeysLocal;
				marketAnalyzerHotKeys		= marketAnalyzerHotKeysLocal;
				ninjaScriptEditorHotKeys	= ninjaScriptEditorHotKeysLocal;
				ninjaScriptHotKeys			= ninjaScriptHotKeysLocal;
				orderEntryHotKeys			= orderEntryHotKeysLocal;
				superDomHotKeys				= superDomHotKeysLocal;
				useOrderEntryHotKeys		= cbxUseOrderEntryHotKeys.Checked;
			}
			// Save takes the lock again to write the values and raises Updated only after
			// releasing it.
			Save();
			DialogResult = DialogResult.OK;
			Close();
		}

		private void OnReset(object sender, EventArgs e)
		{
			// Only the working objects are reset; nothing is in force or saved until OK.
			chartHotKeysLocal				= new ChartHotKeys();
			globalHotKeysLocal				= new GlobalHotKeys();
			gridHotKeysLocal				= new GridHotKeys();
			marketAnalyzerHotKeysLocal		= new MarketAnalyzerHotKeys();
			ninjaScriptEditorHotKeysLocal	= new NinjaScriptEditorHotKeys();
			ninjaScriptHotKeysLocal			= new NinjaScriptHotKeys();
			orderEntryHotKeysLocal			= new OrderEntryHotKeys();
			superDomHotKeysLocal			= new SuperDomHotKeys();
			// Points the grid at the new object for the current category, since it still shows the
			// one it had before.
			OnCategoryChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Returns the value stored under HotKeys/name. For a category it falls back to a new
		/// default instance when nothing is stored or reading throws; for the bool flag it returns
		/// null in both cases so the caller can apply its own default.
		/// </summary>
		private static object Read(string name, Type type)
		{
			try { return new ConfigDeserializer(new string[] { "HotKeys", name }, type).Deserialize() ?? (type == typeof(bool) ? null : Activator.CreateInstance(type)); }
			catch { return type == typeof(bool) ? null : Activator.CreateInstance(type); }
		}

		/// <summary>
		/// Puts the default hot keys in force and saves them.
		/// </summary>
		public static void Reset()
		{
			lock (syncHotKeys)
			{
				// Marks the set as loaded, so a later getter does not replace these defaults with
				// the stored values.
				loaded						= true;
				chartHotKeys				= new ChartHotKeys();
				globalHotKeys				= new GlobalHotKeys();
				gridHotKeys					= new GridHotKeys();
				marketAnalyzerHotKeys		= new MarketAnalyzerHotKeys();
				ninjaScriptEditorHotKeys	= new NinjaScriptEditorHotKeys();
				ninjaScriptHotKeys			= new NinjaScriptHotKeys();
				orderEntryHotKeys			= new OrderEntryHotKeys();
				superDomHotKeys				= new SuperDomHotKeys();
				useOrderEntryHotKeys		= true;
			}
			Save();
		}

		/// <summary>
		/// Writes the hot keys in force to Config.xml and tells the windows through Updated.
		/// </summary>
		private static void Save()
		{
			// Writes all nine entries under the lock, so they come from one consistent set.
			lock (syncHotKeys)
			{
				new ConfigSerializer(new string[] { "HotKeys", "Chart" }, chartHotKeys).Serialize();
				new ConfigSerializer(new string[] { "HotKeys", "Global" }, globalHotKeys).Serialize();
				new ConfigSerializer(new string[] { "HotKeys", "Grid" }, gridHotKeys).Serialize();
				new ConfigSerializer(new string[] { "HotKeys", "MarketAnalyzer" }, marketAnalyzerHotKeys).Serialize();
				new ConfigSerializer(new string[] { "HotKeys", "NinjaScriptEditor" }, ninjaScriptEditorHotKeys).Serialize();
				new ConfigSerializer(new string[] { "HotKeys", "NinjaScript" }, ninjaScriptHotKeys).Serialize();
				new ConfigSerializer(new string[] { "HotKeys", "OrderEntry" }, orderEntryHotKeys).Serialize();
				new ConfigSerializer(new string[] { "HotKeys", "SuperDom" }, superDomHotKeys).Serialize();
				new ConfigSerializer(new string[] { "HotKeys", "UseOrderEntryHotKeys" }, useOrderEntryHotKeys).Serialize();
			}
			// Raised on the calling thread after the lock is released; a handler that reads the
			// getters gets the values just written.
			if (updated != null)
				updated(null, EventArgs.Empty);
		}

		/// <summary>Raised after the hot keys in force have changed</summary>
		public static event EventHandler Updated
		{
			add { updated += value; }
			remove { updated -= value; }
		}

		/// <summary>Whether order entry windows act on their hot keys</summary>
		public static bool UseOrderEntryHotKeys
		{
			get { LoadHotKeys(); return useOrderEntryHotKeys; }
		}
	}
}

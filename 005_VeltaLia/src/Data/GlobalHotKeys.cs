/*
 * Holds one integer key code per global command, grouped by Category attributes into Orders,
 * Workspaces, New and Tools, so that a property grid can show each code with KeyEditor for editing
 * and KeyConverter for display. Each value lives in a private int field that starts at 0, except
 * nextWorkSpace, whose initializer sets 65650. Clone builds a fresh instance and then calls
 * CopyTo, which writes every property onto the target through its setter, so the property list and
 * CopyTo must stay in step. ToString passes the instance to KeyConverter.GetHotKeys and joins the
 * strings it yields after a fixed header.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using VeltaLia.Gui.Design;
using DisplayNameAttribute = VeltaLia.Gui.Design.DisplayNameAttribute;

namespace VeltaLia.Data
{
	/// <summary>
	/// TypeDescriptor.GetConverter on an instance returns HotKeyConverter for the object as a
	/// whole, while each property names KeyConverter for its own int value.
	/// </summary>
	[TypeConverter(typeof(HotKeyConverter))]
	public class GlobalHotKeys : ICloneable
	{
		#region Category(Orders)
		/// <summary>
		/// The same five attributes repeat on every hot key property in varying order, and
		/// attribute order has no effect. RefreshProperties.All makes a grid re-query every
		/// property after this one changes. Editor names KeyEditor as the UITypeEditor that edits
		/// the value.
		/// </summary>
		[Category("Orders")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[DisplayName("Cancel All Orders")]
		[TypeConverter(typeof(KeyConverter))]
		public int CancelAllOrders { get { return cancelAllOrders; } set { cancelAllOrders = value; } }
		#endregion
		
		#region ICloneable methods
		/// <summary>
		/// The new instance first holds the field initializers (0 everywhere, 65650 for
		/// NextWorkSpace), and CopyTo then overwrites all of them with this instance's values. All
		/// fields are ints, so later changes to the clone never reach the source. The return type
		/// is object, so callers must cast it back to GlobalHotKeys.
		/// </summary>
		public object Clone()
		{
			GlobalHotKeys p = new GlobalHotKeys();
		 	CopyTo(p);
		  	return p;
		}
		#endregion
		
		#region Category(Workspaces)
		/// <summary>
		/// The leading '\r' characters are part of both strings. CategoryAttribute values are
		/// compared as text, so every Workspaces property repeats "\r\rWorkspaces" exactly. If one
		/// property dropped the prefix, it would land in a separate group.
		/// </summary>
		[DisplayName("\r\r\r\r\rClose Workspace")]
    	[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Category("\r\rWorkspaces")]
		[RefreshProperties(RefreshProperties.All)]
    	[TypeConverter(typeof(KeyConverter))]
    	public int CloseWorkSpace { get { return closeWorkSpace; } set { closeWorkSpace = value; } }
		#endregion
		
		#region CopyTo
		/// <summary>
		/// The target must not be null, or the first assignment throws NullReferenceException. Only
		/// the properties named here are copied. A new hot key property needs a line here, or every
		/// Clone reports its field initializer instead of the source value. For example, an omitted
		/// property whose field starts at 0 would read 0 on each clone.
		/// </summary>
		public void CopyTo(GlobalHotKeys hotKeys)
		{
			// Each assignment goes through a plain setter and is independent of the others, so
			// their order has no effect. They are grouped as Workspaces, New, Tools, then Orders.
			hotKeys.CloseWorkSpace			= CloseWorkSpace;
			hotKeys.NextWorkSpace			= NextWorkSpace;
			hotKeys.PreviousWorkSpace		= PreviousWorkSpace;
			hotKeys.SaveWorkSpace			= SaveWorkSpace;

			hotKeys.NewAlerts				= NewAlerts;
			hotKeys.NewBasicEntry			= NewBasicEntry;
			hotKeys.NewChart				= NewChart;
			hotKeys.NewDynamicSuperDom		= NewDynamicSuperDom;
			hotKeys.NewFXEntry				= NewFXEntry;
			hotKeys.NewFXPro				= NewFXPro;
			hotKeys.NewLevel2				= NewLevel2;
			hotKeys.NewMarketAnalyzer		= NewMarketAnalyzer;
			hotKeys.NewNews					= NewNews;
			hotKeys.NewStaticSuperDom		= NewStaticSuperDom;
			hotKeys.NewStrategyAnalyzer		= NewStrategyAnalyzer;
			hotKeys.NewTimeAndSales			= NewTimeAndSales;
			hotKeys.NewAlerts				= NewAlerts;
			
			hotKeys.ToolsInstrumentManager	= ToolsInstrumentManager;
			hotKeys.ToolsHistoricalDataManager	= ToolsHistoricalDataManager;
			hotKeys.ToolsHotKeyManager			= ToolsHotKeyManager;
			hotKeys.ToolsOutputWindow			= ToolsOutputWindow;
			hotKeys.ToolsSessionManager		= ToolsSessionManager;
			hotKeys.ToolsIndicators			= ToolsIndicators;
			hotKeys.ToolsStrategies			= ToolsStrategies;
			
			hotKeys.CancelAllOrders			= CancelAllOrders;
			hotKeys.FlattenEverything		= FlattenEverything;
		}
		#endregion
		
		#region Category(Orders)
		/// <summary>
		/// "Orders" carries no '\r' prefix and matches CancelAllOrders exactly, so both properties
		/// share one group.
		/// </summary>
		[TypeConverter(typeof(KeyConverter))]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Orders")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DisplayName("Flatten Everything")]
		public int FlattenEverything { get { return flattenEverything; } set { flattenEverything = value; } }
		#endregion
		
		#region Category(New)
		/// <summary>
		/// All twelve New properties use the same "\rNew" string with a single leading '\r'. A new
		/// command added to this group must copy it exactly.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(KeyConverter))]
		[Category("\rNew")]
		[DisplayName("New Alerts...")]
		public int NewAlerts { get { return newAlerts; } set { newAlerts = value; } }
		#endregion
		
		#region Category(New)
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(KeyConverter))]
		[RefreshProperties(RefreshProperties.All)]
		[Category("\rNew")]
		[DisplayName("New Basic Entry...")]
		public int NewBasicEntry { get { return newBasicEntry; } set { newBasicEntry = value; } }
		#endregion
		
		#region Category(New)
		[RefreshProperties(RefreshProperties.All)]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Category("\rNew")]
		[DisplayName("New Chart...")]
		[TypeConverter(typeof(KeyConverter))]
		public int NewChart { get { return newChart; } set { newChart = value; } }
		#endregion
		
		#region Category(New)
		[DisplayName("New Dynamic SuperDOM...")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(KeyConverter))]
		[Category("\rNew")]
		[RefreshProperties(RefreshProperties.All)]
		public int NewDynamicSuperDom { get { return newDynamicSuperDom; } set { newDynamicSuperDom = value; } }
		#endregion
		
		#region Category(New)
		[DisplayName("New FX Entry...")]
		[Category("\rNew")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		public int NewFXEntry { get { return newFXEntry; } set { newFXEntry = value; } }
		#endregion
		
		#region Category(New)
		[RefreshProperties(RefreshProperties.All)]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(KeyConverter))]
		[Category("\rNew")]
		[DisplayName("New FX Pro...")]
		public int NewFXPro { get { return newFXPro; } set { newFXPro = value; } }
		#endregion
		
		#region Category(New)
		[DisplayName("New Level II...")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(KeyConverter))]
		[RefreshProperties(RefreshProperties.All)]
		[Category("\rNew")]
		public int NewLevel2 { get { return newLevel2; } set { newLevel2 = value; } }
		#endregion
		
		#region Category(New)
		[DisplayName("New Market Analyzer...")]
		[Category("\rNew")]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public int NewMarketAnalyzer { get { return newMarketAnalyzer; } set { newMarketAnalyzer = value; } }
		#endregion
		
		#region Category(New)
		[RefreshProperties(RefreshProperties.All)]
		[DisplayName("New News...")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(KeyConverter))]
		[Category("\rNew")]
		public int NewNews { get { return newNews; } set { newNews = value; } }
		#endregion
		
		#region Category(New)
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[Category("\rNew")]
		[DisplayName("New Static SuperDOM...")]
		public int NewStaticSuperDom { get { return newStaticSuperDom; } set { newStaticSuperDom = value; } }
		#endregion
		
		#region Category(New)
		[RefreshProperties(RefreshProperties.All)]
		[Category("\rNew")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(KeyConverter))]
		[DisplayName("New Strategy Analyzer...")]
		public int NewStrategyAnalyzer { get { return newStrategyAnalyzer; } set { newStrategyAnalyzer = value; } }
		#endregion
		
		#region Category(New)
		[DisplayName("New Time And Sales...")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Category("\rNew")]
		[RefreshProperties(RefreshProperties.All)]
		public int NewTimeAndSales { get { return newTimeAndSales; } set { newTimeAndSales = value; } }
		#endregion
		
		#region Category(Workspaces)
		[TypeConverter(typeof(KeyConverter))]
		[DisplayName("Next Workspace")]
    	[Category("\r\rWorkspaces")]
    	[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		public int NextWorkSpace { get { return nextWorkSpace; } set { nextWorkSpace = value; } }
		/// <summary>
		/// Int32 is the same type as int. The initializer 65650 is the value a fresh GlobalHotKeys
		/// reports for NextWorkSpace, and it is the only nonzero initializer in this class. CopyTo
		/// always overwrites it on a clone.
		/// </summary>
		private Int32 nextWorkSpace = 65650;
		#endregion
		
		#region Category(Workspaces)
    	[Category("\r\rWorkspaces")]
		[DisplayName("Previous Workspace")]
		[TypeConverter(typeof(KeyConverter))]
		[RefreshProperties(RefreshProperties.All)]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public int PreviousWorkSpace { get { return previousWorkSpace; } set { previousWorkSpace = value; } }
		#endregion
    	
		#region Category(Workspaces)
		[Category("\r\rWorkspaces")]
		[RefreshProperties(RefreshProperties.All)]
		[DisplayName("Save Workspace")]
    	[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
    	[TypeConverter(typeof(KeyConverter))]
    	public int SaveWorkSpace { get { return saveWorkSpace; } set { saveWorkSpace = value; } }
		#endregion
    	
		#region Category(Tools)
		/// <summary>
		/// Every Tools property shares the unprefixed "Tools" category. Their display names carry
		/// zero to three leading '\r' characters.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
		[Category("Tools")]
		[TypeConverter(typeof(KeyConverter))]
		[DisplayName("Edit Indicators...")]
    	[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
    	public int ToolsIndicators { get { return toolsIndicators; } set { toolsIndicators = value; } }
		#endregion

		#region Category(Tools)
		/// <summary>
		/// '\r' is character 13, which is below every letter. So in ordinal order "\r\r\rOpen
		/// Instrument Manager..." comes before "\r\rOpen Historical Data Manager...", and both come
		/// before the one-prefix names such as "\rOpen Output Window...".
		/// </summary>
		[DisplayName("\r\r\rOpen Instrument Manager...")]
    	[Category("Tools")]
    	[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
    	[TypeConverter(typeof(KeyConverter))]
    	[RefreshProperties(RefreshProperties.All)]
    	public int ToolsInstrumentManager { get { return toolsInstrumentManager; } set { toolsInstrumentManager = value; } }
		#endregion
		
		#region Category(Tools)
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(KeyConverter))]
		[DisplayName("\r\rOpen Historical Data Manager...")]
    	[RefreshProperties(RefreshProperties.All)]
    	[Category("Tools")]
    	public int ToolsHistoricalDataManager { get { return toolsHistoricalDataManager; } set { toolsHistoricalDataManager = value; } }
		#endregion
		
		#region Category(Tools)
		[TypeConverter(typeof(KeyConverter))]
		[DisplayName("\rOpen Hot Key Manager...")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Tools")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public int ToolsHotKeyManager { get { return toolsHotKeyManager; } set { toolsHotKeyManager = value; } }
		#endregion

		#region Category(Tools)
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(KeyConverter))]
		[DisplayName("\rOpen Output Window...")]
		[Category("Tools")]
		[RefreshProperties(RefreshProperties.All)]
		public int ToolsOutputWindow { get { return toolsOutputWindow; } set { toolsOutputWindow = value; } }
		#endregion

		#region Category(Tools)
		[Category("Tools")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[DisplayName("\rOpen Session Manager...")]
		public int ToolsSessionManager { get { return toolsSessionManager; } set { toolsSessionManager = value; } }
		#endregion

		#region Category(Tools)
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(KeyConverter))]
		[DisplayName("Edit Strategies...")]
    	[Category("Tools")]
    	[RefreshProperties(RefreshProperties.All)]
    	public int ToolsStrategies { get { return toolsStrategies; } set { toolsStrategies = value; } }
		#endregion

		#region ToString
		/// <summary>
		/// The method starts from the header and appends a space plus each string that
		/// KeyConverter.GetHotKeys yields for this instance. For example, yielding "X" then "Y"
		/// gives "Global Hot Keys: X Y". An empty sequence leaves only the header.
		/// </summary>
		public override string ToString()
		{
			string s = "Global Hot Keys:";
			foreach (string hotKey in KeyConverter.GetHotKeys(this)) 
				s += " " + hotKey;
			return s;
		}
		#endregion
		
		/// <summary>
		/// These fields have no initializers, so they start at 0 and change only through their
		/// property setters. nextWorkSpace is declared beside its property instead.
		/// </summary>
		private int closeWorkSpace;
		private int previousWorkSpace;
		private int saveWorkSpace;

		private int newAlerts;
		private int newBasicEntry;
		private int newChart;
		private int newDynamicSuperDom;
		private int newFXEntry;
		private int newFXPro;
		private int newLevel2;
		private int newMarketAnalyzer;
		private int newNews;
		private int newStaticSuperDom;
		private int newStrategyAnalyzer;
		private int newTimeAndSales;

		/// <summary>
		/// The Tools fields back the seven Tools properties, and CopyTo copies every one of them.
		/// </summary>
		private int toolsInstrumentManager;
		private int toolsHistoricalDataManager;
		private int toolsHotKeyManager;
		private int toolsOutputWindow;
		private int toolsSessionManager;
		
		private int toolsIndicators;
		private int toolsStrategies;
	
		/// <summary>
		/// These two fields back the Orders category.
		/// </summary>
		private int cancelAllOrders;
		private int flattenEverything;
	}
}

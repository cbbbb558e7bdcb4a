/*
 * Provides a list editor with a property grid: the left panel shows an optional type picker above
 * the edited items, and the right grid edits whichever object is current. Setting SelectedTypes
 * builds one throwaway instance per concrete type to get its display name, sorts those names and
 * keeps them in name2Types in the same order as the picker rows. Choosing a picker row shows a
 * fresh preview instance in a read-only grid; New or a double-click then appends that object, or
 * with a single type builds a new one. Selecting, moving or removing items keeps the IList and the
 * ListBox rows at matching indices. Each item is labelled by its ToString, with its type name
 * added in front when that text is blank or starts with '('.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using VeltaLia.Cbi ;
using VeltaLia.Indicator;
using VeltaLia.MarketAnalyzer ;
using VeltaLia.Strategy;


namespace VeltaLia.Gui.Design
{

	/// <summary>
	/// Pairs a picker display name with the type it creates; CompareTo orders by name alone, so
	/// sorting a list of these orders the picker rows alphabetically.
	/// </summary>
	internal class Name2Type : IComparable
	{
		internal string			name;
		internal Type			type;

		public int CompareTo(object obj)
		{
			return name.CompareTo( ((Name2Type)obj).name );
		}

		internal Name2Type(string name, Type type)
		{
			this.name = name ;
			this.type = type ;
		}
	}

	internal class ListEditorControl : UserControl
	{
		/// <summary>
		/// Holds Name2Type entries sorted by name; index i always matches row i of typesListBox,
		/// which is how a picker selection is mapped back to a Type.
		/// </summary>
		private ArrayList					name2Types				= new ArrayList();
		internal PropertyGrid				grdProperties;
		private Button						upButton;
		internal ListBox					lbxItems;
		private Button						downButton;
		/// <summary>
		/// Cleared only while OnSelectedGridItemChanged rewrites a row's text, so
		/// OnSelectedIndexChanged ignores that change instead of reloading the grid.
		/// </summary>
		private bool						handleSelectedIndexChanged	= true;
		private Panel						listPanel;
		private IList						list					= new ArrayList();
		private Button						addButton;
		private Button						removeButton;
		private ListBox						typesListBox;
		private System.ComponentModel.Container components = null;
		private Type[]						selectedTypes			= new Type[]{};
		private bool						showDownButtons			= true;
		/// <summary>
		/// Static, so every editor shares the same chart and board; indicators and strategies read
		/// the primary series period and instrument from currentChartControl.
		/// </summary>
		internal static VeltaLia.MarketAnalyzer.UI.MarketAnalyzerControl	currentBoardControl;
		internal static VeltaLia.Gui.Chart.ChartControl	currentChartControl;
		private CollectionEventHandler		insertComplete;
		private Control						propertyGridView;
		private CollectionEventHandler		removeComplete;		

		//
		// strategy props:
		//
		private Account						simAccount;
		/// <summary>
		/// These flags are copied onto every strategy the editor creates, in AddItem, in the picker
		/// preview and in the SelectedTypes probes.
		/// </summary>
		internal bool						propertyBacktest;
		internal bool						propertyOnChart;
		internal bool						propertyOptimize;
		internal bool						propertySelectAccount		= true;
		internal int						propertySelectedInstruments;
		internal bool						propertyUp2CurrentDate;
		internal bool						propertyWalkForward;
		
		public ListEditorControl()
		{
			InitializeComponent();
			ShowUpDownButtons = false;
			// the view may sit in a container of the grid (Mono's does)
			ArrayList controls = new ArrayList(grdProperties.Controls);
			for (int i = 0; i < controls.Count; i++)
			{
				Control cntrl = (Control) controls[i];
				controls.AddRange(cntrl.Controls);
				if (cntrl.GetType().Name == "PropertyGridView") 
				{
					propertyGridView = cntrl;
				}
			}
			Trace.Assert(propertyGridView != null, "Core.Gui.Design.ListEditorControl.ctor");
		}

		protected override void Dispose(bool disposing)
		{
			foreach (object obj in List)
			{
				if (obj is IDisposable)
				{
					// Indicators attached to a strategy are skipped here.
					if (obj is IndicatorBase && ((IndicatorBase)obj).Strategy != null) continue;
						
					try
					{
						((IDisposable)obj).Dispose();
					}
					catch (Exception ex)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for NinjaScript '" + obj.GetType().Name + "'" + ": " + ex.Message, LogLevel.Error));
					}
				}
			}
			// The getter returns the same instance a caller assigned, so this also empties that
			// caller's list.
			List.Clear();
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ListEditorControl));
			this.lbxItems = new System.Windows.Forms.ListBox();
			this.grdProperties = new System.Windows.Forms.PropertyGrid();
			this.upButton = new System.Windows.Forms.Button();
			this.downButton = new System.Windows.Forms.Button();
			this.listPanel = new System.Windows.Forms.Panel();
			this.typesListBox = new System.Windows.Forms.ListBox();
			this.removeButton = new System.Windows.Forms.Button();
			this.addButton = new System.Windows.Forms.Button();
			this.listPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// lbxItems
			// 
			this.lbxItems.ItemHeight = 16;
			this.lbxItems.Location = new System.Drawing.Point(0, 168);
			this.lbxItems.Name = "listBox";
			this.lbxItems.Size = new System.Drawing.Size(224, 100);
			this.lbxItems.TabIndex = 1;
			this.lbxItems.SelectedIndexChanged += new System.EventHandler(this.OnSelectedIndexChanged);
			// 
			// grdProperties
			// 
			this.grdProperties.Dock = System.Windows.Forms.DockStyle.Right;
			this.grdProperties.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.grdProperties.Location = new System.Drawing.Point(264, 0);
			this.grdProperties.Name = "propertyGrid";
			this.grdProperties.Size = new System.Drawing.Size(280, 328);
			this.grdProperties.TabIndex = 7;
			this.grdProperties.ToolbarVisible = false;
			this.grdProperties.SelectedGridItemChanged += new System.Windows.Forms.SelectedGridItemChangedEventHandler(this.OnSelectedGridItemChanged);
			// 
			// upButton
			// 
			this.upButton.Image = ((System.Drawing.Image)(resources.GetObject("upButton.Image")));
			this.upButton.Location = new System.Drawing.Point(232, 16);
			this.upButton.Name = "upButton";
			this.upButton.Size = new System.Drawing.Size(24, 24);
			this.upButton.TabIndex = 5;
			this.upButton.Click += new System.EventHandler(this.OnUpButtonClick);
			// 
			// downButton
			// 
			this.downButton.Image = ((System.Drawing.Image)(resources.GetObject("downButton.Image")));
			this.downButton.Location = new System.Drawing.Point(232, 56);
			this.downButton.Name = "downButton";
			this.downButton.Size = new System.Drawing.Size(24, 24);
			this.downButton.TabIndex = 6;
			this.downButton.Click += new System.EventHandler(this.OnDownButtonClick);
			// 
			// listPanel
			// 
			this.listPanel.Controls.Add(this.typesListBox);
			this.listPanel.Controls.Add(this.removeButton);
			this.listPanel.Controls.Add(this.addButton);
			this.listPanel.Controls.Add(this.lbxItems);
			this.listPanel.Controls.Add(this.downButton);
			this.listPanel.Controls.Add(this.upButton);
			this.listPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.listPanel.Location = new System.Drawing.Point(0, 0);
			this.listPanel.Name = "listPanel";
			this.listPanel.Size = new System.Drawing.Size(264, 328);
			this.listPanel.TabIndex = 4;
			// 
			// typesListBox
			// 
			this.typesListBox.ItemHeight = 16;
			this.typesListBox.Location = new System.Drawing.Point(0, 0);
			this.typesListBox.Name = "typesListBox";
			this.typesListBox.Size = new System.Drawing.Size(224, 164);
			this.typesListBox.TabIndex = 1;
			this.typesListBox.DoubleClick += new System.EventHandler(this.OnTypesListBoxDoubleClick);
			this.typesListBox.SelectedIndexChanged += new System.EventHandler(this.OnTypesSelectedIndexChanged);
			// 
			// removeButton
			// 
			this.removeButton.Location = new System.Drawing.Point(136, 288);
			this.removeButton.Name = "removeButton";
			this.removeButton.Size = new System.Drawing.Size(75, 26);
			this.removeButton.TabIndex = 4;
			this.removeButton.Text = "&Remove";
			this.removeButton.Click += new System.EventHandler(this.OnRemoveButton);
			// 
			// addButton
			// 
			this.addButton.Location = new System.Drawing.Point(24, 288);
			this.addButton.Name = "addButton";
			this.addButton.Size = new System.Drawing.Size(75, 26);
			this.addButton.TabIndex = 3;
			this.addButton.Text = "&New";
			this.addButton.Click += new System.EventHandler(this.OnAddButton);
			// 
			// ListEditorControl
			// 
			this.Controls.Add(this.listPanel);
			this.Controls.Add(this.grdProperties);
			this.Name = "ListEditorControl";
			this.Size = new System.Drawing.Size(544, 328);
			this.Load += new System.EventHandler(this.OnLoad);
			this.Resize += new System.EventHandler(this.OnResize);
			this.listPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#region Private methods
		private void AddItem()
		{
			// Rebuilds the rows from the list first, so the new row is appended to a ListBox that
			// matches the list index for index.
			List2Gui();

			if (selectedTypes.Length == 0) return;

			// add to list
			if (selectedTypes.Length == 1 && name2Types.Count == 0) return;
				
			if (selectedTypes.Length > 1 && grdProperties.SelectedObject == null) return;
				
			try
			{
				// With several types, the object added is the preview that
				// OnTypesSelectedIndexChanged put in the grid; New is disabled while an existing
				// item is selected, so the grid normally holds a preview here.
				if (selectedTypes.Length > 1) 
				{
					list.Add(grdProperties.SelectedObject);
				}
				else 
				{
					//
					// strategies and indicators have default constructors
					//
					Type type = ((Name2Type) name2Types[0]).type ;
					// Abstract types are dropped when SelectedTypes is set, so this does not
					// return in practice.
					if (type.IsAbstract) return;								// no instantiation possible
					object obj = null;
					if (type.IsSubclassOf(typeof(StrategyBase)))
					{
						obj = StrategyBase.GetDefault(type.Name);
					}
					// Used when the type is not a strategy or GetDefault returned null;
					// CreateInstance needs a public parameterless constructor.
					if (obj == null) obj = type.Assembly.CreateInstance(type.FullName);			// default

					//
					// custom post processing
					//
					if (obj is IndicatorBase)
					{
						((IndicatorBase)obj).Enabled = false;
						((IndicatorBase)obj).SetBarsPeriodInstrument(currentChartControl.GetPrimarySeries().Period, currentChartControl.GetPrimarySeries().Instrument);
						((IndicatorBase)obj).SetUp();
					}
					else if (currentBoardControl != null && obj is ColumnBase)
					{
						((ColumnBase)obj).BoardControl = currentBoardControl;
						((ColumnBase)obj).SetUp();
					}
					else if (obj is StrategyBase)
					{
						// The fill type is looked up by name among the loaded assemblies and then
						// created from that type's own assembly.
						Type fillType = Globals.Assemblies.GetType("VeltaLia.Strategy.DefaultFillType");

						((StrategyBase)obj).Account							= simAccount;
						((StrategyBase)obj).FillType						= (FillType)fillType.Assembly.CreateInstance("VeltaLia.Strategy.DefaultFillType") ;
						((StrategyBase)obj).SetBarsPeriodInstrument(currentChartControl.GetPrimarySeries().Period, currentChartControl.GetPrimarySeries().Instrument);
						((StrategyBase)obj).SetUp();
						((StrategyBase)obj).propertyBacktest				= propertyBacktest;
						((StrategyBase)obj).propertyOnChart					= propertyOnChart;
						((StrategyBase)obj).propertyOptimize				= propertyOptimize;
						((StrategyBase)obj).propertySelectAccount		= propertySelectAccount;
						((StrategyBase)obj).propertySelectedInstruments		= propertySelectedInstruments;
						((StrategyBase)obj).propertyUp2CurrentDate			= propertyUp2CurrentDate;
						((StrategyBase)obj).propertyWalkForward				= propertyWalkForward;
					}
				
					list.Add(obj);
				}
			}
			catch (Exception ex)
			{
				// The message names the picker's selected entry, or the single type's name when the
				// picker is hidden and its selection is not set by this control.
				MessageBox.Show("Unable to create instance of class '" + (typesListBox.SelectedIndex >= 0 ? typesListBox.Items[typesListBox.SelectedIndex] : ((Name2Type) name2Types[0]).name) + "'. Most likely there is no default constructor defined, or the default constructor does not work correctly: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}


			// format name
			string tmp = list[list.Count - 1].ToString();
			// Example: an item of type MyType whose ToString is "(14)" is labelled "MyType(14)"; a
			// blank ToString gives just the type name.
			if (tmp.Trim().Length == 0 || tmp.Trim()[0] == '(') tmp = list[list.Count - 1].GetType().Name + tmp;

			lbxItems.Items.Add(tmp);
			
			// Handlers get the new item's index, which is list.Count - 1, and the item itself,
			// before the new row is selected.
			if (insertComplete != null) insertComplete(this, new CollectionEventArgs(list.Count - 1, list[list.Count - 1]));

			// Selecting the new row fires OnSelectedIndexChanged, which loads the item into the
			// grid with editing enabled.
			lbxItems.SelectedIndex = lbxItems.Items.Count - 1;
		}

		private void Arrange()
		{
			listPanel.Width = this.Width / 2;
			grdProperties.Width = this.Width - listPanel.Width;
			// The picker takes two thirds of the panel height left after two button heights, or
			// zero in single-type mode; with a 328-pixel panel and 26-pixel buttons that is (328 -
			// 52) * 2 / 3 = 184.
			typesListBox.Height = selectedTypes.Length > 1 ? 2 * (listPanel.Height - 2 * addButton.Height) / 3 : 0;
			typesListBox.Width = listPanel.Width - (ShowUpDownButtons ? 40 : 8);
			// The items list starts 4 pixels below the picker (188 in the example above) or at the
			// top when the picker is hidden.
			lbxItems.Location = selectedTypes.Length > 1 ? new Point(0, typesListBox.Location.Y + typesListBox.Height + 4) : new Point(0, 0);
			// Leaves 1.5 button heights at the bottom for New and Remove; continuing the example,
			// 328 - 39 - 188 = 101 pixels.
			lbxItems.Height = listPanel.Height - (int) (1.5 * addButton.Height) - lbxItems.Location.Y;
			lbxItems.Width = listPanel.Width - (ShowUpDownButtons ? 40 : 8);
			addButton.Location = new Point(24, listPanel.Height - (int)(1.25 * addButton.Height));
			// Remove is aligned to the right edge, with a wider gap when the up and down buttons
			// take the right-hand column.
			removeButton.Location = new Point(listPanel.Width - (ShowUpDownButtons ? 56 : 34) - removeButton.Width, listPanel.Height - (int)(1.25 * removeButton.Height));
			if (ShowUpDownButtons)
			{
				downButton.Show();
				upButton.Show();
				downButton.Location = new Point(listPanel.Width - 32, lbxItems.Location.Y + lbxItems.Height - 2 * downButton.Height);
				upButton.Location = new Point(listPanel.Width - 32, lbxItems.Location.Y + upButton.Height);
			}
			else
			{
				downButton.Hide();
				upButton.Hide();
			}
		}
		#endregion

		#region Event handlers

		public event CollectionEventHandler InsertComplete
		{
			add
			{
				insertComplete += value;
			}
			remove
			{
				insertComplete -= value;
			}
		}
		public IList List
		{
			get
			{
				return list;
			}
			set
			{
				// The list is used directly, not copied, so later edits here change the caller's
				// list.
				list = value;
				List2Gui();
				// Selecting row 0 fires OnSelectedIndexChanged, so the first item shows in the
				// grid at once.
				if (list.Count > 0) lbxItems.SelectedIndex = 0;
			}
		}

		private void List2Gui()
		{
			lbxItems.BeginUpdate();
			// set strings, display names
			lbxItems.Items.Clear();
			foreach (object item in list)
			{
				string tmp = item.ToString();
				if (tmp.Trim().Length == 0 || tmp.Trim()[0] == '(') tmp = item.GetType().Name + tmp;

				lbxItems.Items.Add(tmp);
			}
			lbxItems.EndUpdate();
		}

		private void OnAddButton(object sender, EventArgs e)
		{
			AddItem();
		}

		private void OnDownButtonClick(object sender, EventArgs e)
		{
			// if already last in list return
			if (lbxItems.SelectedIndex < 0 || lbxItems.SelectedIndex >= lbxItems.Items.Count - 1) return;

			// move down in list and ListBox
			int	index = lbxItems.SelectedIndex;
			object item = list[index];
			list.RemoveAt(index);
			list.Insert(index + 1, item);
			// Rebuilding all rows refreshes the labels of both swapped entries; the new selection
			// then follows the moved item.
			List2Gui();

			// select item, no SelectedIndexChanged here, just point
			lbxItems.SelectedIndex = index + 1;
		}

		private void OnLoad(object sender, EventArgs e)
		{
			Arrange();
		}

		private void OnRemoveButton(object sender, EventArgs e)
		{
			if (lbxItems.SelectedIndex < 0) return;

			// if associated to a strategy don't remove from list, only in chart from strategy's propertygrid
			if (list[lbxItems.SelectedIndex] is IndicatorBase && ((IndicatorBase)list[lbxItems.SelectedIndex]).Strategy != null)
			{
				MessageBox.Show("You can't remove an indicator associated to a strategy.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			if (lbxItems.Items[lbxItems.SelectedIndex] is IDisposable)
				((IDisposable)lbxItems.Items[lbxItems.SelectedIndex]).Dispose();
				
			// remove, select the item at the same index
			int				index	= lbxItems.SelectedIndex;
			object			item	= list[lbxItems.SelectedIndex];
			list.RemoveAt(lbxItems.SelectedIndex);
			lbxItems.Items.RemoveAt(lbxItems.SelectedIndex);
			// Keeps the selection at the same position, or the new last row; removing row 2 of 3
			// selects row 1, and removing the only row gives -1.
			lbxItems.SelectedIndex	= Math.Min(index, lbxItems.Items.Count - 1);
			
			// Handlers are told before the item is disposed, so they still receive a live object
			// along with its former index.
			if (removeComplete != null)
				removeComplete(this, new CollectionEventArgs(index, item));
			
			if (item is IDisposable)
				((IDisposable)item).Dispose();
				
			// Setting the index to -1 above does not clear the grid, because
			// OnSelectedIndexChanged returns early on -1.
			if (lbxItems.Items.Count == 0) grdProperties.SelectedObject = null;
			
		}
		
		private void OnResize(object sender, EventArgs e)
		{
			Arrange();
		}
		
		private void OnSelectedIndexChanged(object sender, EventArgs e)
		{
			if (lbxItems.SelectedIndex < 0) return;
				
			if (handleSelectedIndexChanged)
			{
				// In multi-type mode, New works only from a picker selection, so it is disabled
				// while an existing item is shown.
				addButton.Enabled = selectedTypes.Length <= 1;
				grdProperties.SelectedObject = list[lbxItems.SelectedIndex];
				removeButton.Enabled = true;
				// Clears the picker so only one of the two lists has a selection.
				typesListBox.SelectedIndex = -1;
				// Existing items are editable; picker previews are shown with this view disabled.
				propertyGridView.Enabled = true;
				grdProperties.Refresh();
			}
		}

		private void OnSelectedGridItemChanged(object sender, SelectedGridItemChangedEventArgs e)
		{
			if (lbxItems.SelectedIndex < 0) return;

			handleSelectedIndexChanged = false;
			// A grid change may have changed the object's ToString, so the row label is rebuilt
			// with the same rule as List2Gui.
			string tmp = grdProperties.SelectedObject.ToString();
			if (tmp.Trim().Length == 0 || tmp.Trim()[0] == '(') tmp = grdProperties.SelectedObject.GetType().Name + tmp;

			lbxItems.Items[lbxItems.SelectedIndex] = tmp;
			handleSelectedIndexChanged = true;
		}

		private void OnTypesSelectedIndexChanged(object sender, EventArgs e)
		{
			if (typesListBox.SelectedIndex < 0) return;

			addButton.Enabled					= true;
			// Deselecting the items list fires OnSelectedIndexChanged with -1, which returns at
			// once and leaves the grid to the preview below.
			lbxItems.SelectedIndex				= -1;
			removeButton.Enabled				= false;
			object obj							= null;

			// The picker index maps directly to name2Types because SelectedTypes fills both in the
			// same sorted order.
			Type type = ((Name2Type) name2Types[typesListBox.SelectedIndex]).type ;
			if (type.IsSubclassOf(typeof(StrategyBase)))
			{
				obj = StrategyBase.GetDefault(type.Name);
			}
			if (obj == null) obj = type.Assembly.CreateInstance(type.FullName);			// default

			//
			// custom post processing
			//
			if (obj is IndicatorBase && currentChartControl != null && currentChartControl.BarsArray != null && currentChartControl.BarsArray.Length > 0)
			{
				((IndicatorBase)obj).Enabled = false;
				((IndicatorBase)obj).SetBarsPeriodInstrument(currentChartControl.GetPrimarySeries().Period, currentChartControl.GetPrimarySeries().Instrument);
				// The panel value is saved before SetToUserDefault and SetUp and restored
				// afterwards, so those calls cannot change it.
				int panel = ((IndicatorBase)obj).Panel;
				((IndicatorBase)obj).SetToUserDefault();
				((IndicatorBase)obj).SetUp();
				((IndicatorBase)obj).Panel = panel;
			}
			else if (currentBoardControl != null && obj is ColumnBase && currentBoardControl != null)
			{
				((ColumnBase)obj).BoardControl = currentBoardControl;
				((ColumnBase)obj).SetUp();
			}
			else if (obj is StrategyBase)
			{
				Type fillType = Globals.Assemblies.GetType("VeltaLia.Strategy.DefaultFillType");
				// Without the fill type the preview is abandoned and the grid keeps its previous
				// object.
				if (fillType == null) return;

				((StrategyBase)obj).Account						= simAccount;
				((StrategyBase)obj).FillType					= (FillType)fillType.Assembly.CreateInstance("VeltaLia.Strategy.DefaultFillType") ;
				((StrategyBase)obj).SetBarsPeriodInstrument(currentChartControl.GetPrimarySeries().Period, currentChartControl.GetPrimarySeries().Instrument);
				((StrategyBase)obj).SetUp();
				((StrategyBase)obj).propertyBacktest			= propertyBacktest;
				((StrategyBase)obj).propertyOnChart				= propertyOnChart;
				((StrategyBase)obj).propertyOptimize			= propertyOptimize;
				((StrategyBase)obj).propertySelectAccount		= propertySelectAccount;
				((StrategyBase)obj).propertySelectedInstruments	= propertySelectedInstruments;
				((StrategyBase)obj).propertyUp2CurrentDate		= propertyUp2CurrentDate;
				((StrategyBase)obj).propertyWalkForward			= propertyWalkForward;
			}
				
			grdProperties.SelectedObject	= obj;
			// Read-only until the user presses New or double-clicks, which adds this same object
			// through AddItem.
			propertyGridView.Enabled		= false;
			grdProperties.Refresh();
		}

		private void OnUpButtonClick(object sender, EventArgs e)
		{
			// if already first in list return
			if (lbxItems.SelectedIndex < 0 || lbxItems.SelectedIndex <= 0) return;

			// move up in list and ListBox
			int		index	= lbxItems.SelectedIndex;
			object	item	= list[index];
			list.RemoveAt(index);
			list.Insert(index - 1, item);
			List2Gui();

			// select item, no SelectedIndexChanged here, just point
			lbxItems.SelectedIndex = index - 1;
		}

		private void OnTypesListBoxDoubleClick(object sender, EventArgs e)
		{
			AddItem();
		}

		public PropertyGrid PropertyGrid
		{
			get
			{
				return grdProperties;
			}
		}

		public event CollectionEventHandler RemoveComplete
		{
			add
			{
				removeComplete += value;
			}
			remove
			{
				removeComplete -= value;
			}
		}
		
		/// <summary>
		/// Assigning this rebuilds the picker; assign it after the chart or board statics are set,
		/// since the probe instances use them.
		/// </summary>
		[Browsable(false)]
		public Type[] SelectedTypes
		{
			get
			{
				return selectedTypes;
			}
			set
			{
				selectedTypes = value;
				// One type or none means no picker: New then creates that single type directly.
				if (selectedTypes.Length <= 1) typesListBox.Hide(); else typesListBox.Show();
				
				ArrayList sorted = new ArrayList();
				typesListBox.Items.Clear();

				// instantiate all selectedtypes for properties window, maintaining sort order of listbox
				foreach (Type type in selectedTypes)
				{
					// Abstract types get no picker row and no name2Types entry.
					if (type.IsAbstract) continue;
					object obj					= null;
					string name					= type.Name;

					try
					{
						if (type.IsSubclassOf(typeof(StrategyBase)))
						{
							obj = StrategyBase.GetDefault(type.Name);
						}
						if (obj == null) obj = type.Assembly.CreateInstance(type.FullName);			// default

						//
						// custom post processing
						//
						if (obj is IndicatorBase)
						{
							((IndicatorBase)obj).Enabled = false;
							((IndicatorBase)obj).SetBarsPeriodInstrument(currentChartControl.GetPrimarySeries().Period, currentChartControl.GetPrimarySeries().Instrument);
							((IndicatorBase)obj).SetUp();
							// The displayed name comes from the configured instance's Name rather
							// than the type name, so picker rows sort by that name.
							name = ((IndicatorBase)obj).Name;
						}
						else if (currentBoardControl != null && obj is ColumnBase)
						{
							((ColumnBase)obj).BoardControl = currentBoardControl;
							((ColumnBase)obj).SetUp();
							name = ((ColumnBase)obj).Name;
						}
						else if (obj is StrategyBase)
						{
							// The simulation account is resolved once per editor and reused:
							// simulation account first, then replay, then a database query for the
							// backtest account.
							if (simAccount == null)
							{
								simAccount = Globals.Accounts.FindByName(Connection.SimulationAccountName);
						
								if (simAccount == null)
									simAccount = Globals.Accounts.FindByName(Connection.ReplayAccountName);
								
								if (simAccount == null)
								{
									// Single quotes in the account name are doubled so the name
									// stays one literal in the query text.
									IList simAccountTemp = Db.Globals.Engine.GetObjectSet(new Wilson.ORMapper.ObjectQuery(typeof(Account), "name = '" + (Connection.BacktestAccountName ?? "").Replace("'", "''") + "' and provider = " + (int)Provider.Simulator + " and mode = " + (int)Mode.Simulation, ""));
									Trace.Assert(simAccountTemp.Count > 0, "Gui.Design.ListEditorControl.SelectedTypes: account '" + Connection.BacktestAccountName + "' not found");
									// If the query finds no row, the Trace.Assert above reports it
									// before this index is read.
									simAccount = (Account)simAccountTemp[0];
								}
							}
							
							Type fillType = Globals.Assemblies.GetType("VeltaLia.Strategy.DefaultFillType");

							((StrategyBase)obj).Account					= simAccount;
							((StrategyBase)obj).FillType				= (FillType)fillType.Assembly.CreateInstance("VeltaLia.Strategy.DefaultFillType") ;
							((StrategyBase)obj).SetBarsPeriodInstrument(currentChartControl.GetPrimarySeries().Period, currentChartControl.GetPrimarySeries().Instrument);
							((StrategyBase)obj).SetUp();
							name = ((StrategyBase)obj).Name;
							
							((StrategyBase)obj).propertyBacktest			= propertyBacktest;
							((StrategyBase)obj).propertyOnChart				= propertyOnChart;
							((StrategyBase)obj).propertyOptimize			= propertyOptimize;
							((StrategyBase)obj).propertySelectAccount		= propertySelectAccount;
							((StrategyBase)obj).propertySelectedInstruments	= propertySelectedInstruments;
							((StrategyBase)obj).propertyUp2CurrentDate		= propertyUp2CurrentDate;
							((StrategyBase)obj).propertyWalkForward			= propertyWalkForward;
						}
					}
					catch (Exception ex)
					{
						MessageBox.Show("Unable to create instance of class '" + type.FullName + "'. Most likely there is no default constructor defined, or the default constructor does not work correctly: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						// A type that fails to build is reported and left out of the picker.
						continue;
					}
					
					try
					{
						// Probe instances are only needed for their names and are disposed right
						// away; a type whose Dispose throws is logged and also left out.
						if (obj is IndicatorBase)
						{
							((IndicatorBase)obj).Dispose();
						}
						else if (obj is ColumnBase)
						{
							((ColumnBase)obj).Dispose();
						}
						else if (obj is StrategyBase)
						{
							((StrategyBase)obj).Dispose() ;
						}
					}
					catch (Exception ex)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for '" + obj.GetType().Name + "': " + ex.Message, LogLevel.Error));
						continue;
					}

					sorted.Add(new Name2Type(name, type));
				}

				// maintain sort order in name2Types dictionaray
				sorted.Sort();
				name2Types.Clear();
				foreach (Name2Type n2t in sorted)
				{
					// name2Types is rebuilt on each assignment, keeping picker rows and
					// name2Types indices in step.
					name2Types.Add(n2t);
					typesListBox.Items.Add(n2t.name);
				}

				if (selectedTypes.Length > 1) 
				{
					// Multi-type mode starts with the first picker row selected, which builds its
					// preview in the grid.
					if (typesListBox.Items.Count > 0) typesListBox.SelectedIndex = 0;
				}
				else
				{
					// Single-type mode instead shows the first existing item, if any.
					if (lbxItems.Items.Count > 0) lbxItems.SelectedIndex = 0;
				}

				Arrange();
			}
		}

		public bool ShowPropertyGridToolBar
		{
			get
			{
				return grdProperties.ToolbarVisible;
			}
			set
			{
				grdProperties.ToolbarVisible = value;
			}
		}

		public bool ShowUpDownButtons
		{
			get
			{
				return showDownButtons;
			}
			set
			{
				showDownButtons = value;
				// The up and down buttons and the list widths depend on this flag, so changing it
				// lays out the panel again.
				Arrange();
			}
		}
		#endregion
	}
}

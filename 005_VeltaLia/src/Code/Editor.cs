/*
 * Runs the script editor window: a syntax-highlighting code pane sits above an error grid that
 * stays hidden until there are errors. The toolbar, the context menu and form-level keys write the
 * text to a per-type .cs file under the user's bin\Custom folder and hand compilation to Compiler.
 * Compile results, and inline parse errors found one second after typing stops, are added to the
 * grid. row2Error maps each grid row to a CodeError, and SetIndicators turns those into underlined
 * spans. Editors register in a static table keyed "Type/Name", and all of them share one static
 * DotNetProjectResolver that the first editor to load builds for completion.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinTree;

using ActiproSoftware.SyntaxEditor;
using ActiproSoftware.SyntaxEditor.Addons.CSharp;
using ActiproSoftware.SyntaxEditor.Addons.DotNet.Ast;
using ActiproSoftware.SyntaxEditor.Addons.DotNet.Dom;
using ActiproSoftware.WinUICore;

using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Indicator;
using VeltaLia.Gui;
using VeltaLia.Gui.Design;
using VeltaLia.Gui.Grid;
using VeltaLia.Strategy;
using Globals = VeltaLia.Gui.Globals;

namespace VeltaLia.Code
{
	/// <summary>
	/// The VeltaLia script editor
	/// </summary>
	public partial class Editor : Form
	{
		#region Variables
		/// <summary>
		/// Caps the rows added in one pass. It applies to both compile results and inline syntax
		/// errors, so 35 compiler errors produce 20 rows.
		/// </summary>
		private const int maxErrors = 20;
		
		/// <summary>
		/// The code pane. Its Document holds the text, the undo and redo stacks, the modified flag
		/// and the span indicator layers that the rest of the class reads and changes.
		/// </summary>
		private ActiproSoftware.SyntaxEditor.SyntaxEditor	txtCode;
		private ImageList									imageList;
		/// <summary>
		/// Drop-down listing up to five pending undo steps. OnUndoNamesPopup fills the names, and
		/// item N undoes N steps.
		/// </summary>
		private ContextMenu									undoNames;
		private OwnerDrawMenuItem							undoName1MenuItem;
		private OwnerDrawMenuItem							undoName2MenuItem;
		private OwnerDrawMenuItem							undoName3MenuItem;
		private OwnerDrawMenuItem							undoName4MenuItem;
		private OwnerDrawMenuItem							undoName5MenuItem;
		/// <summary>
		/// Drop-down listing up to five pending redo steps. OnRedoNamesPopup fills the names, and
		/// item N redoes N steps.
		/// </summary>
		private ContextMenu									redoNames;
		private OwnerDrawMenuItem							redoName1MenuItem;
		private OwnerDrawMenuItem							redoName2MenuItem;
		private OwnerDrawMenuItem							redoName3MenuItem;
		private OwnerDrawMenuItem							redoName4MenuItem;
		private OwnerDrawMenuItem							redoName5MenuItem;
		private Panel										pnlBottom;
		private ToolStrip                                   toolStrip;
		private ToolStripButton btnFileSave;
		private ToolStripButton btnFilePrint;
		private ToolStripButton btnFilePrintPreview;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton btnEditCut;
		private ToolStripButton btnEditCopy;
		private ToolStripButton btnEditPaste;
		private ToolStripButton btnEditDelete;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripButton btnEditUndo;
		private ToolStripButton btnEditRedo;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripButton btnSearchFindReplace;
		private ToolStripButton btnCompile;
		private ToolStripButton btnEditOutdent;
		private ToolStripButton btnEditIndent;
		private ToolStripSeparator toolStripSeparator4;
		private ToolStripButton btnEditCommentSelection;
		private ToolStripButton btnEditUncommentSelection;
		private System.ComponentModel.IContainer components;
		
		// compile menu
		private ToolStripMenuItem compileMenuItem;
		/// <summary>
		/// Re-entry guard for Compile. While it is set, a second call returns true at once without
		/// saving or compiling.
		/// </summary>
		private bool compiling = false;

		// copy 
		private ToolStripMenuItem copyMenuItem;
		// cut 
		private ToolStripMenuItem cutMenuItem;

		private Panel										pnlEditor;
		private Splitter									splMiddle;

		// debug mode
		private ToolStripMenuItem debugModeMenuItem;

		// delete
		private ToolStripMenuItem deleteMenuItem;

		/// <summary>
		/// Name of the document without ".cs". An '@' anywhere in it marks a system file (see the
		/// DocumentName setter).
		/// </summary>
		private string										documentName								= string.Empty;
		/// <summary>
		/// Subfolder under bin\Custom, such as Indicator or Strategy. Together with documentName it
		/// builds the save path and the document2Instance key.
		/// </summary>
		private string										documentType								= string.Empty;
		
		// search menu
		private FindReplaceForm								findReplaceForm								= null;
		/// <summary>
		/// Shared by Ctrl+F, the toolbar find dialog, F3 and GoTo(string), so F3 repeats whatever
		/// text was last searched from any of them.
		/// </summary>
		private FindReplaceOptions							findReplaceOptions							= new FindReplaceOptions();

		// font menu item
		private ToolStripMenuItem							fontMenuItem;

		// goto line 
		private ToolStripMenuItem							gotoLineMenuItem;

		/// <summary>
		/// Help topic file passed to Help.ShowHelp. Focus and error-row handlers switch it between
		/// the editor page, the general error page and per-code pages.
		/// </summary>
		private string										helpKeyWord									= string.Empty;

		// inline syntax check item
		private ToolStripMenuItem							inlineSyntaxCheckItem;
		private ToolStripMenuItem							insertActionMenuItem;
		private ToolStripMenuItem							insertConditionMenuItem;
		private ToolStripMenuItem							insertSnippetMenuItem;

		/// <summary>
		/// Set once the system-file warning has been shown, so it appears at most once per
		/// document. The Code setter also raises it briefly so that loading text never triggers the
		/// warning.
		/// </summary>
		private bool										noSaveWarned								= false;
		// paste 
		private ToolStripMenuItem							pasteMenuItem;
		/// <summary>
		/// Marks that Ctrl+K was the previous keystroke, arming the Ctrl+K then Ctrl+C or Ctrl+U
		/// chord. Any other key clears it.
		/// </summary>
		private bool										pressedControlK								= false;
		// redo 
		private ToolStripMenuItem							reDoMenuItem;
		// references
		private ToolStripMenuItem							referencesMenuItem;
		// save as
		private ToolStripMenuItem							saveAsMenuItem;
		// save
		private ToolStripMenuItem							saveMenuItem;
		// select all
		private ToolStripMenuItem							selectAllMenuItem;

		/// <summary>
		/// Maps each UltraGridRow in grdErrors to its CodeError. The cleanup loops skip rows
		/// without an entry, and SetIndicators draws only from the values stored here.
		/// </summary>
		private Hashtable									row2Error									= new Hashtable();
		private ToolStripButton								btnOutputWindow;
		/// <summary>
		/// Backing field for SimulateClose. When set, OnClosing hides the window instead of closing
		/// it.
		/// </summary>
		private bool										simulateClose								= false;
		/// <summary>
		/// Unique per editor instance. It keys this document's parsed types inside the shared
		/// resolver, so each editor replaces only its own entries.
		/// </summary>
		private string										sourceKey									= Guid.NewGuid().ToString("N");
		/// <summary>
		/// True when the document name contains '@'. Save then writes nothing, and the save button
		/// and menu item are disabled.
		/// </summary>
		private bool										systemFile									= false;
		/// <summary>
		/// Restarted on every text change. With the one-second interval set in OnLoad, it fires
		/// once typing pauses and refreshes the inline syntax errors.
		/// </summary>
		private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		// undo 
		private ToolStripMenuItem                           unDoMenuItem;

		/// <summary>
		/// Error list. Its columns are created in the constructor, and rows come from the
		/// CompilerResults setter and from OnTimerTick.
		/// </summary>
		private NTGrid2 grdErrors;
		private Label lblError;

		
		
		#endregion
		
		/// <summary>
		/// Creates an instance of the <see cref="Code.Editor"/> class
		/// </summary>
		public Editor()
		{
			// The grid exists only after InitializeComponent, and its columns must exist before
			// any row is added. These column names are the keys that SetCellValue and Cells[...]
			// use further down.
			InitializeComponent();
			grdErrors.DataTable.Band.Columns.Add("NinjaScript File", typeof(string));
			this.grdErrors.DataTable.Band.Columns.Add("Error", typeof(string));
			this.grdErrors.DataTable.Band.Columns.Add("Code", typeof(string));
			this.grdErrors.DataTable.Band.Columns.Add("Line", typeof(string));
			this.grdErrors.DataTable.Band.Columns.Add("Column", typeof(string));

			// Row activation and cell changes pick the help topic, and a double-click navigates to
			// the error's file and position.
			grdErrors.AfterRowActivate += new EventHandler(OnAfterErrorRowChange);
			grdErrors.DoubleClick += new EventHandler(OnErrorsDoubleClick);
			grdErrors.CellChange += new CellEventHandler(OnCellChange);

			// The error pane starts collapsed. It is shown only when errors arrive, in the
			// CompilerResults setter or in OnTimerTick.
			this.splMiddle.MinSize = 0;
			this.splMiddle.SplitPosition = 0;
			this.splMiddle.Hide();

						
			// Turns on line modification marks and the scroll-bar hint, and turns off view
			// splitting.
			this.txtCode.Document.LineModificationMarkingEnabled = true;
			this.txtCode.SplitType = SyntaxEditorSplitType.None;
			this.txtCode.VerticalScrollBarHintEnabled = true;

			// Every context item is routed to OnMenuClick, which tells them apart by reference.
			// Save carries F4, the same key OnKeyDown handles.
			compileMenuItem   = new ToolStripMenuItem("Compile",          null, OnMenuClick);
			copyMenuItem      = new ToolStripMenuItem("Copy",             null, OnMenuClick);
			cutMenuItem       = new ToolStripMenuItem("Cut",              null, OnMenuClick);
			deleteMenuItem    = new ToolStripMenuItem("Delete",           null, OnMenuClick);
			fontMenuItem      = new ToolStripMenuItem("Font...",          null, OnMenuClick);
			insertActionMenuItem = new ToolStripMenuItem("Insert Action...", null, OnMenuClick);
			insertConditionMenuItem = new ToolStripMenuItem("Insert Condition...", null, OnMenuClick);
			insertSnippetMenuItem  = new ToolStripMenuItem("Insert Code Snippet",              null, OnMenuClick);
			debugModeMenuItem  = new ToolStripMenuItem("Debug Mode",              null, OnMenuClick);
			gotoLineMenuItem  = new ToolStripMenuItem("Go To Line...",    null, OnMenuClick);
			inlineSyntaxCheckItem = new ToolStripMenuItem("Inline Syntax Checking", null, OnMenuClick);
			pasteMenuItem     = new ToolStripMenuItem("Paste",            null, OnMenuClick);
			reDoMenuItem      = new ToolStripMenuItem("ReDo",             null, OnMenuClick);
			referencesMenuItem = new ToolStripMenuItem("References...",    null, OnMenuClick);
			saveMenuItem      = new ToolStripMenuItem("Save",             null, OnMenuClick, Keys.F4);
			saveAsMenuItem    = new ToolStripMenuItem("Save As...",       null, OnMenuClick);
			selectAllMenuItem = new ToolStripMenuItem("Select All",       null, OnMenuClick);
			unDoMenuItem      = new ToolStripMenuItem("UnDo",             null, OnMenuClick);

			// The context menu replaces the control's default one. Items are added in a fixed
			// order, and OnContextMenuRequested toggles indexes 6, 7 and 8 (Insert Action, Insert
			// Condition and the separator after them), so adding items above them shifts those
			// indexes.
			txtCode.ContextMenu = null;
			txtCode.ContextMenuStrip = new ContextMenuStrip();
			txtCode.ContextMenuStrip.ShowCheckMargin = true;
			txtCode.ContextMenuStrip.ShowImageMargin = false;
			txtCode.ContextMenuStrip.Items.Add(saveMenuItem);
			txtCode.ContextMenuStrip.Items.Add(saveAsMenuItem);
			txtCode.ContextMenuStrip.Items.Add(compileMenuItem);
			txtCode.ContextMenuStrip.Items.Add(insertSnippetMenuItem);
			txtCode.ContextMenuStrip.Items.Add(gotoLineMenuItem);
			txtCode.ContextMenuStrip.Items.Add(new ToolStripSeparator());
			txtCode.ContextMenuStrip.Items.Add(insertActionMenuItem);
			txtCode.ContextMenuStrip.Items.Add(insertConditionMenuItem);
			txtCode.ContextMenuStrip.Items.Add(new ToolStripSeparator());
			txtCode.ContextMenuStrip.Items.Add(unDoMenuItem);
			txtCode.ContextMenuStrip.Items.Add(reDoMenuItem);
			txtCode.ContextMenuStrip.Items.Add(new ToolStripSeparator());
			txtCode.ContextMenuStrip.Items.Add(cutMenuItem);
			txtCode.ContextMenuStrip.Items.Add(copyMenuItem);
			txtCode.ContextMenuStrip.Items.Add(pasteMenuItem);
			txtCode.ContextMenuStrip.Items.Add(deleteMenuItem);
			txtCode.ContextMenuStrip.Items.Add(new ToolStripSeparator());
			txtCode.ContextMenuStrip.Items.Add(selectAllMenuItem);
			txtCode.ContextMenuStrip.Items.Add(new ToolStripSeparator());
			txtCode.ContextMenuStrip.Items.Add(debugModeMenuItem);
			txtCode.ContextMenuStrip.Items.Add(inlineSyntaxCheckItem);
			txtCode.ContextMenuStrip.Items.Add(fontMenuItem);
			txtCode.ContextMenuStrip.Items.Add(referencesMenuItem);
			
			// use the editor's value as the starting value (read from xml file by core app for us)
			debugModeMenuItem.Checked = Compiler.DebugMode;

			// The first read of InlineSyntaxChecking loads the option from the config and caches
			// it for every editor.
			inlineSyntaxCheckItem.Checked = InlineSyntaxChecking;

			// Snippets come from the install folder. OnSyntaxLoaded attaches this folder to the
			// shared resolver, and F2 and the snippet menu item pass it directly.
			codeSnippetFolder = new CodeSnippetFolder("Snippet", Core.InstallDir + @"bin\Custom\Snippet");

			// Toolbar icons are taken from imageList by position, so reordering the image stream
			// changes which icon each button shows.
			btnFileSave.Image = imageList.Images[2];
			btnFilePrint.Image = imageList.Images[3];
			btnFilePrintPreview.Image = imageList.Images[4];
			btnEditCut.Image = imageList.Images[5];
			btnEditCopy.Image = imageList.Images[6];
			btnEditPaste.Image = imageList.Images[7];
			btnEditDelete.Image = imageList.Images[8];
			btnEditUndo.Image = imageList.Images[9];
			btnEditRedo.Image = imageList.Images[10];
			btnSearchFindReplace.Image = imageList.Images[11];
			btnCompile.Image = imageList.Images[12];
			btnEditOutdent.Image = imageList.Images[13];
			btnEditIndent.Image = imageList.Images[14];
			btnEditCommentSelection.Image = imageList.Images[15];
			btnEditUncommentSelection.Image = imageList.Images[16];
			btnOutputWindow.Image = imageList.Images[28];
			
			// F1 on the form opens helpKeyWord, and focusing the code pane resets that topic to
			// the editor page.
			this.HelpRequested += new HelpEventHandler(OnHelpRequested);
			txtCode.GotFocus += new EventHandler(OnTxtCodeGotFocus);
			grdErrors.ClickCellButton += new CellEventHandler(this.OnCellClickButton);			
		}
		
		/// <summary>
		/// Stops the typing timer before disposing it so that no tick runs against a torn-down
		/// editor. It also detaches the focus handler added in the constructor.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (this.timer != null)
			{
				this.timer.Stop();
			}
			this.timer.Dispose();
			txtCode.GotFocus -= new EventHandler(OnTxtCodeGotFocus);

			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Do not modify the contents of this method
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			ActiproSoftware.SyntaxEditor.Document document1 = new ActiproSoftware.SyntaxEditor.Document();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Editor));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
			this.txtCode = new ActiproSoftware.SyntaxEditor.SyntaxEditor();
			this.undoNames = new System.Windows.Forms.ContextMenu();
			this.undoName1MenuItem = new ActiproSoftware.WinUICore.OwnerDrawMenuItem();
			this.undoName2MenuItem = new ActiproSoftware.WinUICore.OwnerDrawMenuItem();
			this.undoName3MenuItem = new ActiproSoftware.WinUICore.OwnerDrawMenuItem();
			this.undoName4MenuItem = new ActiproSoftware.WinUICore.OwnerDrawMenuItem();
			this.undoName5MenuItem = new ActiproSoftware.WinUICore.OwnerDrawMenuItem();
			this.redoNames = new System.Windows.Forms.ContextMenu();
			this.redoName1MenuItem = new ActiproSoftware.WinUICore.OwnerDrawMenuItem();
			this.redoName2MenuItem = new ActiproSoftware.WinUICore.OwnerDrawMenuItem();
			this.redoName3MenuItem = new ActiproSoftware.WinUICore.OwnerDrawMenuItem();
			this.redoName4MenuItem = new ActiproSoftware.WinUICore.OwnerDrawMenuItem();
			this.redoName5MenuItem = new ActiproSoftware.WinUICore.OwnerDrawMenuItem();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.pnlBottom = new System.Windows.Forms.Panel();
            this.grdErrors = new VeltaLia.Gui.Grid.NTGrid2(this.components);
			this.lblError = new System.Windows.Forms.Label();
			this.toolStrip = new System.Windows.Forms.ToolStrip();
			this.btnFileSave = new System.Windows.Forms.ToolStripButton();
			this.btnFilePrint = new System.Windows.Forms.ToolStripButton();
			this.btnFilePrintPreview = new System.Windows.Forms.ToolStripButton();
			this.btnOutputWindow = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.btnEditCut = new System.Windows.Forms.ToolStripButton();
			this.btnEditCopy = new System.Windows.Forms.ToolStripButton();
			this.btnEditPaste = new System.Windows.Forms.ToolStripButton();
			this.btnEditDelete = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.btnEditUndo = new System.Windows.Forms.ToolStripButton();
			this.btnEditRedo = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.btnSearchFindReplace = new System.Windows.Forms.ToolStripButton();
			this.btnCompile = new System.Windows.Forms.ToolStripButton();
			this.btnEditOutdent = new System.Windows.Forms.ToolStripButton();
			this.btnEditIndent = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.btnEditCommentSelection = new System.Windows.Forms.ToolStripButton();
			this.btnEditUncommentSelection = new System.Windows.Forms.ToolStripButton();
			this.pnlEditor = new System.Windows.Forms.Panel();
			this.splMiddle = new System.Windows.Forms.Splitter();
			this.pnlBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdErrors)).BeginInit();
			this.toolStrip.SuspendLayout();
			this.pnlEditor.SuspendLayout();
			this.SuspendLayout();
			// 
			// txtCode
			// 
			this.txtCode.BracketHighlightingInclusive = true;
			this.txtCode.BracketHighlightingVisible = true;
			this.txtCode.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtCode.Document = document1;
			this.txtCode.LineNumberMarginVisible = true;
			this.txtCode.Location = new System.Drawing.Point(0, 0);
			this.txtCode.Name = "txtCode";
			this.txtCode.Size = new System.Drawing.Size(1032, 439);
			this.txtCode.TabIndex = 0;
			this.txtCode.DocumentSyntaxLanguageLoaded += new ActiproSoftware.SyntaxEditor.SyntaxLanguageEventHandler(this.OnSyntaxLoaded);
			this.txtCode.DocumentTextChanged += new ActiproSoftware.SyntaxEditor.DocumentModificationEventHandler(this.OnDocumentTextChanged);
			this.txtCode.ContextMenuRequested += new ActiproSoftware.SyntaxEditor.ContextMenuRequestEventHandler(this.OnContextMenuRequested);
			this.txtCode.SmartIndent += new ActiproSoftware.SyntaxEditor.SmartIndentEventHandler(this.OnSmartIndent);
			this.txtCode.DocumentUndoRedoStateChanged += new ActiproSoftware.SyntaxEditor.UndoRedoStateChangedEventHandler(this.OnDocumentUndoRedoStateChanged);
			this.txtCode.DocumentAutomaticOutliningComplete += new ActiproSoftware.SyntaxEditor.DocumentModificationEventHandler(this.OnDocumentAutomaticOutliningComplete);
			this.txtCode.DocumentSemanticParseDataChanged += new System.EventHandler(this.OnDocumentSemanticParseDataChanged);
			// 
			// undoNames
			// 
			this.undoNames.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.undoName1MenuItem,
            this.undoName2MenuItem,
            this.undoName3MenuItem,
            this.undoName4MenuItem,
            this.undoName5MenuItem});
			this.undoNames.Popup += new System.EventHandler(this.OnUndoNamesPopup);
			// 
			// undoName1MenuItem
			// 
			this.undoName1MenuItem.Index = 0;
			this.undoName1MenuItem.OwnerDraw = true;
			this.undoName1MenuItem.Text = "Undo1";
			this.undoName1MenuItem.Click += new System.EventHandler(this.OnUndoName1MenuItem);
			// 
			// undoName2MenuItem
			// 
			this.undoName2MenuItem.Index = 1;
			this.undoName2MenuItem.OwnerDraw = true;
			this.undoName2MenuItem.Text = "Undo2";
			this.undoName2MenuItem.Click += new System.EventHandler(this.OnUndoName2MenuItem);
			// 
			// undoName3MenuItem
			// 
			this.undoName3MenuItem.Index = 2;
			this.undoName3MenuItem.OwnerDraw = true;
			this.undoName3MenuItem.Text = "Undo3";
			this.undoName3MenuItem.Click += new System.EventHandler(this.OnUndoName3MenuItem);
			// 
			// undoName4MenuItem
			// 
			this.undoName4MenuItem.Index = 3;
			this.undoName4MenuItem.OwnerDraw = true;
			this.undoName4MenuItem.Text = "Undo4";
			this.undoName4MenuItem.Click += new System.EventHandler(this.OnUndoName4MenuItem);
			// 
			// undoName5MenuItem
			// 
			this.undoName5MenuItem.Index = 4;
			this.undoName5MenuItem.OwnerDraw = true;
			this.undoName5MenuItem.Text = "Undo5";
			this.undoName5MenuItem.Click += new System.EventHandler(this.OnUndoName5MenuItem);
			// 
			// redoNames
			// 
			this.redoNames.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.redoName1MenuItem,
            this.redoName2MenuItem,
            this.redoName3MenuItem,
            this.redoName4MenuItem,
            this.redoName5MenuItem});
			this.redoNames.Popup += new System.EventHandler(this.OnRedoNamesPopup);
			// 
			// redoName1MenuItem
			// 
			this.redoName1MenuItem.Index = 0;
			this.redoName1MenuItem.OwnerDraw = true;
			this.redoName1MenuItem.Text = "Redo1";
			this.redoName1MenuItem.Click += new System.EventHandler(this.OnRedoName1MenuItem);
			// 
			// redoName2MenuItem
			// 
			this.redoName2MenuItem.Index = 1;
			this.redoName2MenuItem.OwnerDraw = true;
			this.redoName2MenuItem.Text = "Redo2";
			this.redoName2MenuItem.Click += new System.EventHandler(this.OnRedoName2MenuItem);
			// 
			// redoName3MenuItem
			// 
			this.redoName3MenuItem.Index = 2;
			this.redoName3MenuItem.OwnerDraw = true;
			this.redoName3MenuItem.Text = "Redo3";
			this.redoName3MenuItem.Click += new System.EventHandler(this.OnRedoName3MenuItem);
			// 
			// redoName4MenuItem
			// 
			this.redoName4MenuItem.Index = 3;
			this.redoName4MenuItem.OwnerDraw = true;
			this.redoName4MenuItem.Text = "Redo4";
			this.redoName4MenuItem.Click += new System.EventHandler(this.OnRedoName4MenuItem);
			// 
			// redoName5MenuItem
			// 
			this.redoName5MenuItem.Index = 4;
			this.redoName5MenuItem.OwnerDraw = true;
			this.redoName5MenuItem.Text = "Redo5";
			this.redoName5MenuItem.Click += new System.EventHandler(this.OnRedoName5MenuItem);
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList.Images.SetKeyName(0, "");
			this.imageList.Images.SetKeyName(1, "");
			this.imageList.Images.SetKeyName(2, "");
			this.imageList.Images.SetKeyName(3, "");
			this.imageList.Images.SetKeyName(4, "");
			this.imageList.Images.SetKeyName(5, "");
			this.imageList.Images.SetKeyName(6, "");
			this.imageList.Images.SetKeyName(7, "");
			this.imageList.Images.SetKeyName(8, "");
			this.imageList.Images.SetKeyName(9, "");
			this.imageList.Images.SetKeyName(10, "");
			this.imageList.Images.SetKeyName(11, "");
			this.imageList.Images.SetKeyName(12, "");
			this.imageList.Images.SetKeyName(13, "");
			this.imageList.Images.SetKeyName(14, "");
			this.imageList.Images.SetKeyName(15, "");
			this.imageList.Images.SetKeyName(16, "");
			this.imageList.Images.SetKeyName(17, "");
			this.imageList.Images.SetKeyName(18, "");
			this.imageList.Images.SetKeyName(19, "");
			this.imageList.Images.SetKeyName(20, "");
			this.imageList.Images.SetKeyName(21, "");
			this.imageList.Images.SetKeyName(22, "");
			this.imageList.Images.SetKeyName(23, "");
			this.imageList.Images.SetKeyName(24, "");
			this.imageList.Images.SetKeyName(25, "");
			this.imageList.Images.SetKeyName(26, "");
			this.imageList.Images.SetKeyName(27, "");
			this.imageList.Images.SetKeyName(28, "presentation.ico");
			// 
			// pnlBottom
			// 
			this.pnlBottom.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnlBottom.Controls.Add(this.grdErrors);
			this.pnlBottom.Controls.Add(this.lblError);
			this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlBottom.Location = new System.Drawing.Point(0, 444);
			this.pnlBottom.Name = "pnlBottom";
			this.pnlBottom.Size = new System.Drawing.Size(1032, 100);
			this.pnlBottom.TabIndex = 2;
			// 
			// grdErrors
			// 
            this.grdErrors.ColumnRatios = ((System.Collections.ArrayList)(resources.GetObject("grdErrors.ColumnRatios")));
            appearance1.BackColor = System.Drawing.Color.DarkGray;
            this.grdErrors.DisplayLayout.Appearance = appearance1;
            this.grdErrors.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
            this.grdErrors.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
            this.grdErrors.DisplayLayout.MaxColScrollRegions = 1;
            this.grdErrors.DisplayLayout.MaxRowScrollRegions = 1;
            appearance2.BackColor = System.Drawing.Color.White;
            appearance2.ForeColor = System.Drawing.Color.Black;
            this.grdErrors.DisplayLayout.Override.ActiveCellAppearance = appearance2;
            appearance3.BackColor = System.Drawing.Color.LightBlue;
            appearance3.ForeColor = System.Drawing.Color.Black;
            this.grdErrors.DisplayLayout.Override.ActiveRowAppearance = appearance3;
            this.grdErrors.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.NotAllowed;
            this.grdErrors.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
            this.grdErrors.DisplayLayout.Override.AllowRowSummaries = Infragistics.Win.UltraWinGrid.AllowRowSummaries.False;
            this.grdErrors.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.False;
            appearance4.TextVAlignAsString = "Middle";
            this.grdErrors.DisplayLayout.Override.CellAppearance = appearance4;
            this.grdErrors.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
            this.grdErrors.DisplayLayout.Override.ColumnAutoSizeMode = Infragistics.Win.UltraWinGrid.ColumnAutoSizeMode.VisibleRows;
            appearance5.TextVAlignAsString = "Middle";
            this.grdErrors.DisplayLayout.Override.EditCellAppearance = appearance5;
            appearance6.TextHAlignAsString = "Left";
            appearance6.TextVAlignAsString = "Middle";
            this.grdErrors.DisplayLayout.Override.HeaderAppearance = appearance6;
            this.grdErrors.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortMulti;
            this.grdErrors.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
            this.grdErrors.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.Extended;
            this.grdErrors.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.Single;
            this.grdErrors.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
            this.grdErrors.DisplayLayout.ScrollStyle = Infragistics.Win.UltraWinGrid.ScrollStyle.Immediate;
            this.grdErrors.DisplayLayout.ViewStyle = Infragistics.Win.UltraWinGrid.ViewStyle.SingleBand;
            this.grdErrors.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdErrors.FilterColumn = "NinjaScript File";
            this.grdErrors.Location = new System.Drawing.Point(0, 25);
            this.grdErrors.LockGridColumns = false;
            this.grdErrors.Name = "grdErrors";
            this.grdErrors.RowFilter = "";
            this.grdErrors.Size = new System.Drawing.Size(1028, 71);
            this.grdErrors.TabIndex = 2;
            this.grdErrors.Text = "ntGrid21";
            this.grdErrors.WorkspaceOptions = null;
            this.grdErrors.AfterInitializeLayout += new VeltaLia.Gui.Grid.NTGrid2.AfterInitializeLayoutEventHandler(this.OnAfterInitializeLayout);
			// 
			// lblError
			// 
			this.lblError.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblError.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblError.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblError.ForeColor = System.Drawing.Color.Red;
			this.lblError.Location = new System.Drawing.Point(0, 0);
			this.lblError.Name = "lblError";
			this.lblError.Size = new System.Drawing.Size(1028, 25);
			this.lblError.TabIndex = 1;
			this.lblError.Text = "The following NinjaScript file(s) have programming errors and must be resolved be" +
				"fore compiling:";
			this.lblError.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// toolStrip
			// 
			this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnFileSave,
            this.btnFilePrint,
            this.btnFilePrintPreview,
            this.btnOutputWindow,
            this.toolStripSeparator1,
            this.btnEditCut,
            this.btnEditCopy,
            this.btnEditPaste,
            this.btnEditDelete,
            this.toolStripSeparator2,
            this.btnEditUndo,
            this.btnEditRedo,
            this.toolStripSeparator3,
            this.btnSearchFindReplace,
            this.btnCompile,
            this.btnEditOutdent,
            this.btnEditIndent,
            this.toolStripSeparator4,
            this.btnEditCommentSelection,
            this.btnEditUncommentSelection});
			this.toolStrip.Location = new System.Drawing.Point(0, 0);
			this.toolStrip.Name = "toolStrip";
			this.toolStrip.Size = new System.Drawing.Size(1032, 25);
			this.toolStrip.TabIndex = 1;
			this.toolStrip.Text = "toolStrip1";
			// 
			// btnFileSave
			// 
			this.btnFileSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnFileSave.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnFileSave.Name = "btnFileSave";
			this.btnFileSave.Size = new System.Drawing.Size(23, 22);
			this.btnFileSave.Text = "toolStripButton1";
			this.btnFileSave.ToolTipText = "Save document";
			this.btnFileSave.Click += new System.EventHandler(this.OnToolbarClick);
			// 
			// btnFilePrint
			// 
			this.btnFilePrint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnFilePrint.Image = ((System.Drawing.Image)(resources.GetObject("btnFilePrint.Image")));
			this.btnFilePrint.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnFilePrint.Name = "btnFilePrint";
			this.btnFilePrint.Size = new System.Drawing.Size(23, 22);
			this.btnFilePrint.Text = "toolStripButton1";
			this.btnFilePrint.ToolTipText = "Print document";
			this.btnFilePrint.Click += new System.EventHandler(this.OnToolbarClick);
			// 
			// btnFilePrintPreview
			// 
			this.btnFilePrintPreview.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnFilePrintPreview.Image = ((System.Drawing.Image)(resources.GetObject("btnFilePrintPreview.Image")));
			this.btnFilePrintPreview.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnFilePrintPreview.Name = "btnFilePrintPreview";
			this.btnFilePrintPreview.Size = new System.Drawing.Size(23, 22);
			this.btnFilePrintPreview.Text = "toolStripButton1";
			this.btnFilePrintPreview.ToolTipText = "Print preview";
			this.btnFilePrintPreview.Click += new System.EventHandler(this.OnToolbarClick);
			// 
			// btnOutputWindow
			// 
			this.btnOutputWindow.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnOutputWindow.Image = ((System.Drawing.Image)(resources.GetObject("btnOutputWindow.Image")));
			this.btnOutputWindow.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnOutputWindow.Name = "btnOutputWindow";
			this.btnOutputWindow.Size = new System.Drawing.Size(23, 22);
			this.btnOutputWindow.Text = "toolStripButton1";
			this.btnOutputWindow.ToolTipText = "Output window";
			this.btnOutputWindow.Click += new System.EventHandler(this.OnToolbarClick);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// btnEditCut
			// 
			this.btnEditCut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnEditCut.Image = ((System.Drawing.Image)(resources.GetObject("btnEditCut.Image")));
			this.btnEditCut.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnEditCut.Name = "btnEditCut";
			this.btnEditCut.Size = new System.Drawing.Size(23, 22);
			this.btnEditCut.Text = "toolStripButton1";
			this.btnEditCut.ToolTipText = "Cut";
			this.btnEditCut.Click += new System.EventHandler(this.OnToolbarClick);
			// 
			// btnEditCopy
			// 
			this.btnEditCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnEditCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnEditCopy.Image")));
			this.btnEditCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnEditCopy.Name = "btnEditCopy";
			this.btnEditCopy.Size = new System.Drawing.Size(23, 22);
			this.btnEditCopy.Text = "toolStripButton1";
			this.btnEditCopy.ToolTipText = "Copy";
			this.btnEditCopy.Click += new System.EventHandler(this.OnToolbarClick);
			// 
			// btnEditPaste
			// 
			this.btnEditPaste.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnEditPaste.Image = ((System.Drawing.Image)(resources.GetObject("btnEditPaste.Image")));
			this.btnEditPaste.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnEditPaste.Name = "btnEditPaste";
			this.btnEditPaste.Size = new System.Drawing.Size(23, 22);
			this.btnEditPaste.Text = "toolStripButton1";
			this.btnEditPaste.ToolTipText = "Paste";
			this.btnEditPaste.Click += new System.EventHandler(this.OnToolbarClick);
			// 
			// btnEditDelete
			// 
			this.btnEditDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnEditDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnEditDelete.Image")));
			this.btnEditDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnEditDelete.Name = "btnEditDelete";
			this.btnEditDelete.Size = new System.Drawing.Size(23, 22);
			this.btnEditDelete.Text = "toolStripButton1";
			this.btnEditDelete.ToolTipText = "Delete";
			this.btnEditDelete.Click += new System.EventHandler(this.OnToolbarClick);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
			// 
			// btnEditUndo
			// 
			this.btnEditUndo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnEditUndo.Image = ((System.Drawing.Image)(resources.GetObject("btnEditUndo.Image")));
			this.btnEditUndo.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnEditUndo.Name = "btnEditUndo";
			this.btnEditUndo.Size = new System.Drawing.Size(23, 22);
			this.btnEditUndo.Text = "toolStripDropDownButton1";
			this.btnEditUndo.ToolTipText = "Undo";
			this.btnEditUndo.Click += new System.EventHandler(this.OnToolbarClick);
			// 
			// btnEditRedo
			// 
			this.btnEditRedo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnEditRedo.Image = ((System.Drawing.Image)(resources.GetObject("btnEditRedo.Image")));
			this.btnEditRedo.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnEditRedo.Name = "btnEditRedo";
			this.btnEditRedo.Size = new System.Drawing.Size(23, 22);
			this.btnEditRedo.Text = "toolStripButton1";
			this.btnEditRedo.ToolTipText = "Redo";
			this.btnEditRedo.Click += new System.EventHandler(this.OnToolbarClick);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
			// 
			// btnSearchFindReplace
			// 
			this.btnSearchFindReplace.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnSearchFindReplace.Image = ((System.Drawing.Image)(resources.GetObject("btnSearchFindReplace.Image")));
			this.btnSearchFindReplace.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnSearchFindReplace.Name = "btnSearchFindReplace";
			this.btnSearchFindReplace.Size = new System.Drawing.Size(23, 22);
			this.btnSearchFindReplace.Text = "toolStripButton1";
			this.btnSearchFindReplace.ToolTipText = "Find/Replace";
			this.btnSearchFindReplace.Click += new System.EventHandler(this.OnToolbarClick);
			// 
			// btnCompile
			// 
			this.btnCompile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnCompile.Image = ((System.Drawing.Image)(resources.GetObject("btnCompile.Image")));
			this.btnCompile.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnCompile.Name = "btnCompile";
			this.btnCompile.Size = new System.Drawing.Size(23, 22);
			this.btnCompile.Text = "toolStripButton1";
			this.btnCompile.ToolTipText = "Compile";
			this.btnCompile.Click += new System.EventHandler(this.OnToolbarClick);
			// 
			// btnEditOutdent
			// 
			this.btnEditOutdent.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnEditOutdent.Image = ((System.Drawing.Image)(resources.GetObject("btnEditOutdent.Image")));
			this.btnEditOutdent.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnEditOutdent.Name = "btnEditOutdent";
			this.btnEditOutdent.Size = new System.Drawing.Size(23, 22);
			this.btnEditOutdent.Text = "toolStripButton1";
			this.btnEditOutdent.ToolTipText = "Outdent";
			this.btnEditOutdent.Click += new System.EventHandler(this.OnToolbarClick);
			// 
			// btnEditIndent
			// 
			this.btnEditIndent.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnEditIndent.Image = ((System.Drawing.Image)(resources.GetObject("btnEditIndent.Image")));
			this.btnEditIndent.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnEditIndent.Name = "btnEditIndent";
			this.btnEditIndent.Size = new System.Drawing.Size(23, 22);
			this.btnEditIndent.Text = "toolStripButton1";
			this.btnEditIndent.ToolTipText = "Indent";
			this.btnEditIndent.Click += new System.EventHandler(this.OnToolbarClick);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
			// 
			// btnEditCommentSelection
			// 
			this.btnEditCommentSelection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnEditCommentSelection.Image = ((System.Drawing.Image)(resources.GetObject("btnEditCommentSelection.Image")));
			this.btnEditCommentSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnEditCommentSelection.Name = "btnEditCommentSelection";
			this.btnEditCommentSelection.Size = new System.Drawing.Size(23, 22);
			this.btnEditCommentSelection.Text = "toolStripButton1";
			this.btnEditCommentSelection.ToolTipText = "Comment selection";
			this.btnEditCommentSelection.Click += new System.EventHandler(this.OnToolbarClick);
			// 
			// btnEditUncommentSelection
			// 
			this.btnEditUncommentSelection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnEditUncommentSelection.Image = ((System.Drawing.Image)(resources.GetObject("btnEditUncommentSelection.Image")));
			this.btnEditUncommentSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnEditUncommentSelection.Name = "btnEditUncommentSelection";
			this.btnEditUncommentSelection.Size = new System.Drawing.Size(23, 22);
			this.btnEditUncommentSelection.Text = "toolStripButton1";
			this.btnEditUncommentSelection.ToolTipText = "Uncomment selection";
			this.btnEditUncommentSelection.Click += new System.EventHandler(this.OnToolbarClick);
			// 
			// pnlEditor
			// 
			this.pnlEditor.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlEditor.Controls.Add(this.txtCode);
			this.pnlEditor.Controls.Add(this.splMiddle);
			this.pnlEditor.Controls.Add(this.pnlBottom);
			this.pnlEditor.Location = new System.Drawing.Point(0, 24);
			this.pnlEditor.Name = "pnlEditor";
			this.pnlEditor.Size = new System.Drawing.Size(1032, 544);
			this.pnlEditor.TabIndex = 5;
			// 
			// splMiddle
			// 
			this.splMiddle.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splMiddle.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splMiddle.Location = new System.Drawing.Point(0, 439);
			this.splMiddle.MinExtra = 50;
			this.splMiddle.MinSize = 0;
			this.splMiddle.Name = "splMiddle";
			this.splMiddle.Size = new System.Drawing.Size(1032, 5);
			this.splMiddle.TabIndex = 8;
			this.splMiddle.TabStop = false;
			// 
			// Editor
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(1032, 567);
			this.Controls.Add(this.pnlEditor);
			this.Controls.Add(this.toolStrip);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MinimumSize = new System.Drawing.Size(400, 200);
			this.Name = "Editor";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Editor";
			this.Load += new System.EventHandler(this.OnLoad);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			this.pnlBottom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grdErrors)).EndInit();
			this.toolStrip.ResumeLayout(false);
			this.toolStrip.PerformLayout();
			this.pnlEditor.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Gets a value indicating whether automatic outlining has completed
		/// </summary>
		public bool AutomaticOutliningCompleted
		{
			// Reset to false by every Code assignment, and set back to true by
			// OnDocumentAutomaticOutliningComplete when the control finishes outlining.
			get { return automaticOutliningCompleted; }
		}

		/// <summary>
		/// Checks that the custom assembly is not among the referenced assemblies
		/// </summary>
		private bool Check4CustomDllAssemblyReferenced()
		{
			// Scans Compiler.References by substring. The first match logs an error and returns
			// false, so the caller stops before compiling. An empty reference list returns true.
			foreach (string ReferenceAssemblies in Compiler.References)
				if (ReferenceAssemblies.IndexOf("VeltaLia.Custom.dll") >= 0)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("You may not reference the 'VeltaLia.Custom.dll' in the NinjaScript Editor. Please remove this reference.", LogLevel.Error));
					return false;
				}

			return true;
		}
		
		/// <summary>
		/// Navigates the parsed data of the code to make sure a property doesn;t set itself recursively (which is a common newbie bug)
		/// </summary>
		private bool Check4RecursiveProperties()
		{
			// Performance hit, but shouldn't be noticable to the end user
			int propLength = -1;
			int propPos = -1;
			string recursiveProps = string.Empty;
			// Matches a public double, int, string or bool property whose [Category("Parameters")]
			// or [GridCategory("...")] attribute precedes it with no '{' in between. It captures
			// the type and name, and the match ends right after the name, where the body starts.
			Regex regCat = new Regex(@"((\[Category\s*\(\s*""Parameters""\s*\)\s*\])|(\[GridCategory\s*\(\s*""[^""]*""\s*\)\s*\]))[^\{]*public\s+(?<type>double|int|string|bool)\s+(?<name>\w+)");
			// strip carriage returns so the indices line up
			string code = Code.Replace("\r", string.Empty);
			// find each property
			foreach (Match propMatch in regCat.Matches(code))
			{
				// brackets starts at -1, so a '}' before the first '{' cannot end the scan. The
				// first '{' sets it to 1, and the loop stops when it returns to 0. For example, '{
				// get { return x; } }' climbs to 2 and then drops to 0 on the last brace.
				int brackets = -1;
				int endIndex = propMatch.Index + propMatch.Length;
				for (; endIndex < code.Length; endIndex++)
				{
					if (code[endIndex] == '{')
						brackets = brackets < 0 ? 1 : brackets + 1;
					else if (code[endIndex] == '}')
						brackets--;
					if (brackets == 0)
						break;
				}
				// if we didn't find the closign bracket, the reg ex mismatched -- bomb out
				if (endIndex >= code.Length)
					continue;
				
				// The body runs from just after the property name through its closing brace,
				// inclusive.
				string propContents = code.Substring(propMatch.Index + propMatch.Length, endIndex - (propMatch.Index + propMatch.Length) + 1);
				// Only the first occurrence of the name in the body is tested. It counts as a
				// self-reference when neither neighbour is a letter, digit or underscore, and
				// instancePos > 0 keeps the left check in range. For 'Period', the body '{ get {
				// return Period; } }' matches, while 'Period2' stops at the '2'.
				int instancePos = propContents.IndexOf(propMatch.Result("${name}"), 0);
                if (instancePos > 0
                    && propContents[instancePos - 1] != '_'
                    && !Char.IsLetterOrDigit(propContents[instancePos - 1])
                    && propContents[instancePos + propMatch.Result("${name}").Length] != '_'
                    && !Char.IsLetterOrDigit(propContents[instancePos + propMatch.Result("${name}").Length]))
				{
					// Names are joined with '|' for the log and shown with spaces in the dialog.
					// Only the first hit's offset and length are kept, for selecting it later.
					recursiveProps += (recursiveProps.Length > 0 ? "|" : string.Empty) + propMatch.Result("${name}");
					if (propPos < 0)
					{
						propLength = propMatch.Result("${name}").Length;
						// Absolute offset in the stripped text: the end of the match plus the
						// position inside the body.
						propPos = propMatch.Index + propMatch.Length + instancePos;
					}
				}
			}
			
			// if we found a recursive property...
			if (recursiveProps.Length > 0)
			{
				// Declining the dialog still returns true, so the pending save or compile goes
				// ahead. Only Yes selects the first offending name and returns false to stop it.
				Trace.WriteLine("You have coded a recursive (infinite loop) property in " + DocumentTypeDisplay.ToLower() + " " + DocumentName + ": " + recursiveProps);
				if (MessageBox.Show("Your " + DocumentTypeDisplay.ToLower() + " likely holds one or more recursive properties which could cause VeltaLia to crash: " + recursiveProps.Replace("|", " ") + "\r\n\r\nDo you want to edit these properties?", "Recursive Property", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
				{
					// The caret moves to the name and the selection covers exactly its length.
					txtCode.Caret.Offset = propPos;
					txtCode.SelectedView.EnsureVisible(txtCode.Caret.Offset, true);
					txtCode.SelectedView.Selection.StartOffset = txtCode.Caret.Offset;
					txtCode.SelectedView.Selection.EndOffset = txtCode.Caret.Offset + propLength;
					return false;
				}
			}
			
			return true;
		}


		/// <summary>
		/// The NinjaScript code to display
		/// </summary>
		public string Code
		{
			// Reads the live text of the code pane, including unsaved edits.
			get { return txtCode.Text; }
			set
			{
				// Assigning the text fires OnDocumentTextChanged, so noSaveWarned is raised to
				// suppress the system-file warning and restored afterwards. The first visible line
				// is captured and restored so a reload, such as the one Save does for indicators,
				// keeps the scroll position.
				bool previousState = noSaveWarned;
				int tmpScrollIndex = -1;
				automaticOutliningCompleted = false;
				tmpScrollIndex = txtCode.SelectedView.FirstVisibleDisplayLineIndex;

				noSaveWarned = true;
				txtCode.Text = value;
				noSaveWarned = previousState;

				// Any new text makes the listed errors stale, so the grid, the row map and the
				// error pane are reset.
				grdErrors.DataTable.Rows.Clear();
				row2Error.Clear();

				splMiddle.MinSize = 0;
				splMiddle.SplitPosition = 0;
				splMiddle.Hide();

				txtCode.SelectedView.FirstVisibleDisplayLineIndex = tmpScrollIndex;
			}
		}

		/// <summary>
		/// Compiles the NinjaScript code in the editor
		/// </summary>
		/// <returns>A value indicating whether compilation was successful</returns>
		public bool Compile()
		{
			// While a compile is in progress, a repeated request returns true immediately.
			if (this.compiling)
				return true;
			
			this.compiling = true;
			
			// Writes the current text to its .cs file before Compiler.Compile runs. For system
			// files Save returns without writing.
			Save();
			// Cleared so the CompilerResults setter can raise it if listing the errors fails. When
			// it is raised, the generic error box below is skipped.
			alertShown = false;
			// Assigning through the property runs the setter, which fills the grid and the
			// underlines before the outcome is checked here.
			CompilerResults = Compiler.Compile(false, false, null);
			// Capitalizes the display type for the message. For example, "Market Analyzer Column"
			// becomes "market analyzer column" and then "Market analyzer column".
			string docType = this.DocumentTypeDisplay.ToLower();
			docType = docType.Substring(0, 1).ToUpper() + docType.Substring(1);
			// Errors is the full compiler collection, warnings included, so any entry at all
			// counts as a failed compile here.
			if (this.CompilerResults != null && this.CompilerResults.Errors.Count != 0)
			{
				if (!alertShown)
					MessageBox.Show("Error on generating " + docType, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.compiling = false;
				return false;
			}
			else
			{
				// A successful compile plays a sound and releases the guard.
				Globals.PlaySound("CompiledSuccessfully.wav");
				this.compiling = false;
				return true;
			}
		}

		/// <summary>
		/// Gets or sets the CompilerResults
		/// </summary>
		public CompilerResults CompilerResults
		{
			get { return compilerResults; }
            set {
				compilerResults = value;
                // The help topic falls back to the general error-code page until a row is
                // activated.
                helpKeyWord = "Compile_Error_Codes.htm";

                // With inline checking on, only compiler rows (Syntax false) are removed, so the
                // parse errors from the timer stay listed. Rows are collected first because the
                // grid's row collection cannot change while it is being enumerated.
                if (InlineSyntaxChecking)
                {
                    // keep the syntax check errors, remove the previous compile errors
                    ArrayList deletable = new ArrayList();
                    foreach (UltraGridRow row in grdErrors.Rows)
                        if (row.Index >= 0 && row2Error[row] != null
                            && !(row2Error[row] as CodeError).Syntax)
                            deletable.Add(row);
                    foreach (UltraGridRow row in deletable)
                    {
                        // Each removed row also loses its underline, if it had one and the layer
                        // still exists.
                        if ((row2Error[row] as CodeError).SpanIndicator != null
                            && this.txtCode.Document.SpanIndicatorLayers["Syntax error"] != null)
                            this.txtCode.Document.SpanIndicatorLayers["Syntax error"].Remove((row2Error[row] as CodeError).SpanIndicator);
                        this.grdErrors.Rows[row.Index].Delete(false);
                        row2Error.Remove(row);
                    }
                }
                else
                {
                    // clear out inline syntax checking span indicators
                    foreach (UltraGridRow row in grdErrors.Rows)
                        if (row.Index >= 0 && row2Error[row] != null
                            && ((row2Error[row] as CodeError).SpanIndicator != null
                            && this.txtCode.Document.SpanIndicatorLayers["Syntax error"] != null))
                            this.txtCode.Document.SpanIndicatorLayers["Syntax error"].Remove((row2Error[row] as CodeError).SpanIndicator);
                    grdErrors.DataTable.Rows.Clear();
                    row2Error.Clear();
                }

				if (compilerResults.Errors.Count > 0)
				{
					try
					{
                        // Rows are added in compiler order and stop at maxErrors.
                        for (int i = 0; i < System.Math.Min(maxErrors, compilerResults.Errors.Count); i++)
						{
                            Infragistics.Win.UltraWinDataSource.UltraDataRow row = grdErrors.DataTable.Rows.Add(true);
                            // Codes CS0019, CS0029 and CS1503 that mention the data series types
                            // are shown with NT in place of CS, so the help lookup finds a
                            // dedicated page. For example, CS0029 becomes NT0029.
                            string message = this.IsNSDocumentedError(compilerResults.Errors[i].ErrorNumber, compilerResults.Errors[i].ErrorText)
                                                ? compilerResults.Errors[i].ErrorNumber.Replace(@"CS", @"NT")
                                                : compilerResults.Errors[i].ErrorNumber;
                            // Cuts the user data bin\Custom prefix and its separator off by
                            // length, so "...\bin\Custom\Indicator\Foo.cs" shows as
                            // "Indicator\Foo.cs". Paths no longer than that prefix leave the cell
                            // empty.
                            if (compilerResults.Errors[i].FileName.Length > (Core.UserDataDir + @"bin\Custom").Length + 1)
								row.SetCellValue("NinjaScript File", compilerResults.Errors[i].FileName.Substring((Core.UserDataDir + @"bin\Custom").Length + 1));
							row.SetCellValue("Error", compilerResults.Errors[i].ErrorText);
                            // The " - click for info" suffix is cut off again at the first space
                            // by OnAfterErrorRowChange and OnCellClickButton to recover the code.
                            row.SetCellValue("Code", message + " - click for info");
							row.SetCellValue("Line", compilerResults.Errors[i].Line);
							row.SetCellValue("Column", compilerResults.Errors[i].Column);
                            // The band may be sorted, so the grid row is found by its list index
                            // rather than by its display position.
                            grdErrors.DisplayLayout.Bands[0].SortedColumns.RefreshSort(false);

                            UltraGridRow gridRow = grdErrors.Rows.GetRowWithListIndex(row.Index);
                            gridRow.Cells["Code"].Style = Infragistics.Win.UltraWinGrid.ColumnStyle.Button;

                            // Errors in this editor's own file are tinted LemonChiffon, and errors
                            // from other files Coral.
                            gridRow.Appearance.BackColor = compilerResults.Errors[i].FileName.Contains(this.DocumentType + @"\" + this.DocumentName + ".cs") ? Color.LemonChiffon : Color.Coral;

							// Maps the row to a CodeError marked as a compiler error (Syntax
							// false), which is what the inline path uses to tell these rows apart.
							if (!row2Error.Contains(gridRow))
								row2Error.Add(gridRow, new CodeError(compilerResults.Errors[i].ErrorText, compilerResults.Errors[i].FileName, compilerResults.Errors[i].Line, compilerResults.Errors[i].Column, false));
						}
					}
					catch (Exception e)
					{						
						// A failure partway through keeps the rows added so far. Raising
						// alertShown tells Compile to skip its own message box, since a log alert
						// has already gone out.
						Trace.WriteLine("ERROR: Could not display compile errors: "+e.Message);
						LogEventArgs.ProcessEventArgs(new LogEventArgs("VeltaLia could not display all of the compile errors, please compile again.", LogLevel.Alert));
						alertShown = true;
					}

					// Opens the pane at 150 pixels, or less when the code pane is short so that 50
					// pixels of it remain. A 120-pixel pane gives 70.
					if (grdErrors.Rows.Count >= 1)
					{
						splMiddle.Show();
						splMiddle.MinSize = 25;
						splMiddle.SplitPosition = Math.Min(150, txtCode.Height - 50);
					}
					else
					{
						splMiddle.MinSize = 0;
						splMiddle.SplitPosition = 0;
						splMiddle.Hide();
					}
				}
				else
				{
					splMiddle.MinSize = 0;
					splMiddle.SplitPosition = 0;
					splMiddle.Hide();
				}

				// Redraws the underlines from whatever rows remain, including syntax rows kept
				// above.
				SetIndicators();
			}
		}

		/// <summary>
		/// Gets a hash table of documents to editor instances
		/// </summary>
		public static Hashtable Document2Instance
		{
			// Static and shared by every editor. Access to it is wrapped in lock on the table
			// itself.
			get { return document2Instance; }
		}

		/// <summary>
		/// Gets or sets the string that represents the name of this document
		/// </summary>
		public string DocumentName
		{
			get { return documentName; }
			set
			{
				documentName = value;
				// An '@' anywhere in the name marks a built-in file. Save is disabled, the next
				// edit warns again because noSaveWarned is reset here, and Save() returns without
				// writing.
				systemFile = documentName.IndexOf("@") >= 0;
				btnFileSave.Enabled = saveMenuItem.Enabled = !SystemFile;
				noSaveWarned = false;
				// Re-assigning Modified to itself refreshes the window title with the new name.
				Modified = Modified;
			}
		}

		/// <summary>
		/// Gets or sets the type of this document
		/// </summary>
		public string DocumentType
		{
			get { return documentType; }
			set 
			{ 
				documentType = value;
				// Refreshes the title so it shows the new type.
				Modified = Modified;
			}
		}

		/// <summary>
		/// Gets the display name of the document type
		/// </summary>
		private string DocumentTypeDisplay
		{
			get 
			{ 
				// Only MarketAnalyzer gets a different display label; every other type is shown as
				// stored.
				if(DocumentType == "MarketAnalyzer")
				    return "Market Analyzer Column";
                return DocumentType;
			}
		}
 
		/// <summary>
		/// Finds the given string and navigates to it
		/// </summary>
		/// <param name="text">The sting to search for</param>
		internal void GoTo(string text)
		{
			// Uses the shared options, so this text also becomes the F3 search. Only the first
			// result's line is used, and no match leaves the view where it was.
			findReplaceOptions.FindText = text;
			FindReplaceResultSet rs = txtCode.SelectedView.FindReplace.Find(findReplaceOptions);
			if (rs.Count > 0)
  				txtCode.SelectedView.GoToLine(txtCode.Document.OffsetToPosition(((FindReplaceResult)rs[0]).StartOffset).Line);
		}

		/// <summary>
		/// Navigates to the given line
		/// </summary>
		/// <param name="line">The line to navigate to</param>
		public void GoTo(int line)
		{
			// Moves to the given line in the current view.
			txtCode.SelectedView.GoToLine(line);
		}

		/// <summary>
		/// Gets or sets a value indicating whether inline syntax checking is enabled
		/// </summary>
		static private bool InlineSyntaxChecking
		{
			get
			{
				// Cached in three states: -1 for not yet read, 1 for on, 0 for off. It is
				// double-checked under a lock on the type so the config is read once across all
				// editors. If the read throws, the option defaults to on and that default is
				// written back.
				if (inlineSyntaxChecking == -1)
				{
					lock(typeof(Editor))
					{
						if (inlineSyntaxChecking == -1)
						{
							try
							{
								inlineSyntaxChecking = (bool)new ConfigDeserializer(new string[] {"Options", "InlineSyntaxChecking"}, typeof(bool)).Deserialize() ? 1 : 0;
							}
							catch
							{
								inlineSyntaxChecking = 1;
								new ConfigSerializer(new string[] {"Options", "InlineSyntaxChecking"}, inlineSyntaxChecking == 1).Serialize();
							}
						}
					}
				}
				return inlineSyntaxChecking == 1;
			}
			set
			{
				// Only updates the cache. Persisting is left to the caller, as OnMenuClick does.
				inlineSyntaxChecking = value ? 1 : 0;
			}
		}

        private bool IsNSDocumentedError(string errCode, string errMsg)
        {
            // Only these three codes can qualify. Double quotes are turned into single quotes so
            // that both quoting styles match the type names below.
            if (errCode != "CS0019" && errCode != "CS0029" && errCode != "CS1503")
                return false;
            string errorMessage = errMsg.Replace('"', '\'');
            return errorMessage.IndexOf("'VeltaLia.Data.IDataSeries'") > -1 || errorMessage.IndexOf("'VeltaLia.Data.DataSeries'") > -1; 
        }
        /// <summary>
		/// Gets or sets a valuie indicating whether the document has been modified
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool Modified
		{
			// Backed by the document's own flag, which edits set and the undo handler or Save
			// clear.
			get { return txtCode.Document.Modified; }
			set 
			{ 
				txtCode.Document.Modified = value;
				// Title is "<type> - <name>" with any '@' removed and a '*' when modified. For
				// example, the Indicator '@Foo' after an edit reads "Indicator - Foo*".
				this.Text = DocumentTypeDisplay + " - " + DocumentName.Replace("@", "") + (value ? "*" : string.Empty);
			}
		}
        /// <summary>
        /// Derives the help topic from the active row's Code cell. An empty cell (inline syntax
        /// rows) gives the general page. Otherwise the text before the first space is used, so
        /// "CS0103 - click for info" gives CS0103.htm when listed in documentedErrors and NoDoc.htm
        /// when not.
        /// </summary>
        private void OnAfterErrorRowChange(object sender, System.EventArgs e)
        {
            if (grdErrors.ActiveRow == null)
                return;

            string code = (string)grdErrors.ActiveRow.Cells["Code"].Value;
            if (code.Length == 0)
                helpKeyWord = "Compile_Error_Codes.htm";
            else
            {
                code = code.Remove(code.IndexOf(" "));	// grab just the Error Number
                if (Array.IndexOf(documentedErrors, code) >= 0)	// see if we have documentation for this key
                    helpKeyWord = code + ".htm";
                else
                    helpKeyWord = "NoDoc.htm";
            }
        }

		/// <summary>
		///	Initialize the error grid layout
		/// </summary>
		private void OnAfterInitializeLayout(object sender, System.EventArgs e)
		{
		    // Centres text in normal and edit cells, overriding the designer's header-left layout
		    // for cells.
		    grdErrors.DisplayLayout.Override.CellAppearance.TextHAlign = Infragistics.Win.HAlign.Center;
			grdErrors.DisplayLayout.Override.EditCellAppearance.TextHAlign = Infragistics.Win.HAlign.Center;

			// Keeps the Code cell's button visible at all times, so OnCellClickButton can be
			// reached without entering edit mode.
			grdErrors.DisplayLayout.Bands[0].Columns["Code"].ButtonDisplayStyle = Infragistics.Win.UltraWinGrid.ButtonDisplayStyle.Always;
		}

		/// <summary>
		/// Invoked when the form is closing
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">closing event arguments</param>
		private void OnClosing(object sender, CancelEventArgs e)
		{
			// Only editable, modified documents ask to save. Cancel keeps the window open. On Yes
			// with SimulateClose, the window hides, the recursion check is skipped and the save
			// still runs.
			if(!SystemFile && Modified)
			{
                DialogResult dlgResult = MessageBox.Show("Save changes to " + DocumentTypeDisplay.ToLower() + " '" + DocumentName + "'?", "Save " + DocumentName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				if(dlgResult == DialogResult.Cancel)
				{
					e.Cancel = true;
					return;
				}
				else if (dlgResult == DialogResult.Yes)
				{
					if (SimulateClose)
					{
						e.Cancel = true;
						Hide();
					}
					else if (!Check4RecursiveProperties())
					{
						e.Cancel = true;
						return;
					}
					// Reached only after Yes and a passed (or skipped) recursion check.
					Save();
				}
			}
			else if (SimulateClose)
			{
				e.Cancel = true;
				Hide();
			}

			// Runs whether the window closes or only hides: the hot-key handler is detached, the
			// size is stored and the editor leaves document2Instance.
			HotKeyManager.Updated -= new EventHandler(OnHotKeysUpdated);

			try
			{
				if (Globals.UIFile[Globals.ProductName] == null)
					Globals.UIFile.AppendChild(Globals.UIFile.CreateElement(Globals.ProductName));
				if (Globals.UIFile[Globals.ProductName]["Editor"] == null)
					Globals.UIFile[Globals.ProductName].AppendChild(Globals.UIFile.CreateElement("Editor"));
				if (Globals.UIFile[Globals.ProductName]["Editor"]["Size"] == null)
					Globals.UIFile[Globals.ProductName]["Editor"].AppendChild(Globals.UIFile.CreateElement("Size"));

				// Creates the product, Editor and Size elements on first use so the write below
				// always has a target.
				XmlElement node = Globals.UIFile[Globals.ProductName]["Editor"]["Size"];
				
				// no point in saving settings if the user maximized the size of the form
				node.InnerText = WindowState != FormWindowState.Normal ? string.Empty : this.Size.Width.ToString(CultureInfo.InvariantCulture) + ";" + this.Size.Height.ToString(CultureInfo.InvariantCulture);
                
				// Any failure while writing UI.xml is swallowed, so closing is never blocked by
				// it.
				Globals.UIFile.Save(Core.UserDataDir + "UI.xml");
			}
			catch
			{
				;
			}

			// Removes only the key built from the current type and name.
			lock(document2Instance)
				if(document2Instance.Contains(DocumentType + "/" + DocumentName))
					document2Instance.Remove(DocumentType + "/" + DocumentName);
		}

		/// <summary>
		/// Sets the help topic from the active row's Line cell. An empty cell gives the general
		/// page, a value listed in documentedErrors gives ".htm", and anything else gives
		/// NoDoc.htm.
		/// </summary>
		private void OnCellChange(object sender, CellEventArgs e)
		{
            if (grdErrors.ActiveRow == null)
                return;

			string code = (string) grdErrors.ActiveRow.Cells["Line"].Value;

			if (code.Length == 0)
				helpKeyWord = "Compile_Error_Codes.htm";
			else
			{
				if (Array.IndexOf(documentedErrors, code) >= 0)	// see if we have documentation for this key
					helpKeyWord = ".htm";
				else
					helpKeyWord = "NoDoc.htm";
			}
		}

        /// <summary>
        /// Picks the topic from the clicked Code cell the same way OnAfterErrorRowChange does. It
        /// then sends F1, which raises HelpRequested and so opens that topic through
        /// OnHelpRequested.
        /// </summary>
        private void OnCellClickButton(object sender, Infragistics.Win.UltraWinGrid.CellEventArgs e)
        {
            if (e.Cell.Row == null)
                return;
            string code = e.Cell.Value.ToString();

			// Empty cells skip the trim and, not being listed, fall through to NoDoc.htm.
			if (code != string.Empty)
				code = code.Remove(code.IndexOf(" "));	// grab just the Error Number
			if (Array.IndexOf(documentedErrors, code) >= 0)	// see if we have documentation for this key
				helpKeyWord = code + ".htm";
			else
				helpKeyWord = "NoDoc.htm";
            SendKeys.Send("{F1}");
        }

		private void OnContextMenuRequested(object sender, ContextMenuRequestEventArgs e)
		{
			// The insert items and their separator are shown only for editable strategies. The
			// indexes follow the constructor's add order.
			this.txtCode.ContextMenuStrip.Items[6].Visible = this.DocumentType == "Strategy" && !this.ReadOnly;		// insert action
			this.txtCode.ContextMenuStrip.Items[7].Visible = this.DocumentType == "Strategy" && !this.ReadOnly;		// insert condition
			this.txtCode.ContextMenuStrip.Items[8].Visible = this.DocumentType == "Strategy" && !this.ReadOnly;		// separator
		}
		
		private void OnDocumentAutomaticOutliningComplete(object sender, DocumentModificationEventArgs e)
		{
			// Read through AutomaticOutliningCompleted. The Code setter resets it to false.
			automaticOutliningCompleted = true;
		}
		
		private void OnDocumentSemanticParseDataChanged(object sender, EventArgs e)
		{
			// Replaces this editor's types in the shared resolver with the latest parse, keyed by
			// sourceKey, so completion sees the current declarations. A null parse leaves them
			// cleared.
			dotNetProjectResolver.SourceProjectContent.Clear(sourceKey);
			CompilationUnit compilationUnit = (CompilationUnit)txtCode.Document.SemanticParseData;
			if (compilationUnit != null) 
				dotNetProjectResolver.SourceProjectContent.AddRange(sourceKey, compilationUnit.Types);
		}

		/// <summary>
		///	Once someone types something the modified functionality kicks in
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">a set of event arguments</param>
		private void OnDocumentTextChanged(object sender, ActiproSoftware.SyntaxEditor.DocumentModificationEventArgs e)
		{
			// Warns once per system document, on its first edit.
			if(SystemFile && !noSaveWarned)
			{
				MessageBox.Show("Changes will be lost, since you can't save a system " + DocumentTypeDisplay.ToLower() + ".", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				noSaveWarned = true;
			}

			// Any edit marks the document modified and adds '*' to the title.
			Modified = true;			
			// Stop then Start restarts the one-second countdown, so the inline check runs only
			// after typing pauses.
			timer.Stop();
			timer.Start();
		}

		private void OnDocumentUndoRedoStateChanged(object sender, UndoRedoStateChangedEventArgs e)
		{
			if (e.EnabledStatesChanged)
			{
				// The undo and redo buttons follow the stack state only when its enabled states
				// change.
				btnEditUndo.Enabled = txtCode.Document.UndoRedo.CanUndo;
				btnEditRedo.Enabled = txtCode.Document.UndoRedo.CanRedo;
			}
			// Undoing back to an empty undo stack counts as unmodified and drops the '*' from the
			// title.
			if (txtCode.Document.UndoRedo.CanUndo == false)
				Modified = false;
		}

		private void OnErrorsDoubleClick(object sender, System.EventArgs e)
		{
			if (grdErrors.ActiveRow == null)
				return;
			// Rows without a mapped error, or whose file no longer exists, do nothing.
			CodeError error = (CodeError)row2Error[grdErrors.ActiveRow];
			if (error != null && File.Exists(error.File))
			{
				// The type is the name of the file's parent folder. For example,
				// "...\Custom\Strategy\Foo.cs" gives type Strategy and name Foo. If that is the
				// current document, only the caret moves.
				string directory = Path.GetDirectoryName(error.File);
				// no need to open a new window if we're already look at the document
				if (DocumentName != Path.GetFileNameWithoutExtension(error.File) || DocumentType != directory.Substring(Path.GetDirectoryName(directory).Length + 1))
				{
					try
					{
						string documentName = new FileInfo(error.File).Name.Replace(".cs", string.Empty);
						string documentType = directory.Substring(Path.GetDirectoryName(directory).Length + 1);
						
						// editor already opened?
						lock(Document2Instance)
							if (Document2Instance.Contains(documentType + "/" + documentName))
							{
								(Document2Instance[documentType + "/" + documentName] as Editor).Focus();
								(Document2Instance[documentType + "/" + documentName] as Editor).SetError(error, true);
								return;
							}
						
						// Otherwise a new editor loads the file. Code is set before the name and
						// type, and Modified is cleared last, because loading text marks the
						// document modified.
						Editor e2 = new Editor();
						StreamReader reader = new StreamReader(error.File);
						e2.Code = reader.ReadToEnd();
						e2.DocumentName = documentName;
						e2.DocumentType = documentType;
						e2.Modified = false;
						e2.Show();
						reader.Close();
						// SetError runs after Show, so the new editor has loaded and registered.
						// With focus true it moves the caret to the error and selects the word
						// there.
						e2.SetError(error, true);
					}
					catch (Exception x)
					{
						MessageBox.Show("Unable to open file '" + error.File + "' for reading: " + x.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
				else
					SetError(error, true);
			}
		}

		private void OnHelpRequested(object sender, HelpEventArgs e)
		{
			// Opens whichever topic was last chosen and marks the event handled so no other help
			// runs.
			Help.ShowHelp(Globals.DummyHelpForm, Globals.HelpNameSpace, helpKeyWord);
			e.Handled = true;
		}

		/// <summary>
		/// Rebinds context-menu shortcuts from the user's hot-key table. OnLoad calls it once, and
		/// HotKeyManager.Updated calls it after each change.
		/// </summary>
		private void OnHotKeysUpdated(object sender, EventArgs e)
		{
			compileMenuItem.ShortcutKeys = (Keys)HotKeyManager.NinjaScriptEditorHotKeys.Compile;
			gotoLineMenuItem.ShortcutKeys = (Keys)HotKeyManager.NinjaScriptEditorHotKeys.GoToLine;
			inlineSyntaxCheckItem.ShortcutKeys = (Keys)HotKeyManager.NinjaScriptEditorHotKeys.InlineSyntaxChecking;
			insertSnippetMenuItem.ShortcutKeys = (Keys)HotKeyManager.NinjaScriptEditorHotKeys.InsertCodeSnippet;
		}

		/// <summary>
		/// Form-level shortcuts. KeyPreview is on, so these run before the code pane handles the
		/// key.
		/// </summary>
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// check alt+backspace first
			if (e.KeyCode == Keys.Back && (ModifierKeys & Keys.Alt) != 0)
			{
				// Alt+Backspace undoes one step and is marked handled.
				txtCode.Document.UndoRedo.Undo();
				e.Handled = true;
			}
			else if (e.KeyCode == Keys.F2)
				txtCode.IntelliPrompt.CodeSnippets.ShowInsertSnippetPopup(txtCode.Caret.Offset, "Insert Snippet:", codeSnippetFolder, CodeSnippetTypes.Expansion);
			else if (e.KeyCode == Keys.F3 && findReplaceOptions.FindText != null)
				txtCode.SelectedView.FindReplace.Find(findReplaceOptions);
			else if (e.KeyCode == Keys.F4)
			{
				// F4 saves, unless the recursion check stops it.
				if (!Check4RecursiveProperties())
					return;
				Save();
			}
			else if (e.KeyCode == Keys.F5)
			{
				// F5 runs both pre-checks, warns when debug mode is on, and then compiles.
				if (!Check4RecursiveProperties())
					return;
				if (!Check4CustomDllAssemblyReferenced())
					return;
            	
				if (Compiler.DebugMode)
				{
					MessageBox.Show("Enabling \"Debug Mode\" should only be used by advanced programmers that intend to debug their NinjaScript code in Visual Studio. Compiling NinjaScript objects with this mode enabled will results in a run time performance penalty.\r\n\r\nPLEASE MAKE SURE YOU DISABLE THIS MODE ONCE YOU ARE COMPLETE WITH YOUR DEBUG AND RECOMPILE YOUR NINJASCRIPT OBJECTS.", "Debug Mode", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}

				Compile();
			}
			else if (e.KeyCode == Keys.G && ((e.KeyData & Keys.Modifiers) == Keys.Control))
				new GoToLineForm(txtCode).ShowDialog();
			else if (e.KeyCode == Keys.F && ((e.KeyData & Keys.Modifiers) == Keys.Control)){
				// One find dialog per editor is created on the first Ctrl+F and reused afterwards.
				if (findReplaceForm == null)
					findReplaceForm = new FindReplaceForm(txtCode, findReplaceOptions);
				
				findReplaceForm.Show();
				findReplaceForm.Focus();
			}
			
			// check ctrl combos then
			if ((ModifierKeys & Keys.Control) == Keys.Control)
			{
				// The chord is tracked separately from the branches above: Ctrl+K arms it, and a
				// following Ctrl+C or Ctrl+U comments or uncomments the selected lines. Handled
				// keeps those keys from reaching the code pane.
				if (e.KeyCode == Keys.K)
					pressedControlK = true;		// A silly set up for our 2 keystroke combination
				else if (e.KeyCode == Keys.C && pressedControlK)
				{
					txtCode.SelectedView.CommentLines("//");
					e.Handled = true;
				}
				else if (e.KeyCode == Keys.U && pressedControlK)
				{
					txtCode.SelectedView.UncommentLines("//");
					e.Handled = true;
				}
				else if ((ModifierKeys & Keys.Shift) == Keys.Shift && e.KeyCode == Keys.S)
				{
					// Ctrl+Shift+S saves after the recursion check and disarms the chord.
					pressedControlK = false;
					if (!Check4RecursiveProperties())
						return;
					Save();
				}
				else
					pressedControlK = false;	// Only do the above on an immediate KeyDown after a CTRL+K
			}
			else
				pressedControlK = false;
		}

		/// <summary>
		/// Keeps the accessor and operator methods behind properties, events and operators out of
		/// the member list; the script sees those through their own names.
		/// </summary>
		private void OnSyntaxEditorIntelliPromptMemberListPreFilter(object sender, ActiproSoftware.SyntaxEditor.Addons.DotNet.IntelliPromptMemberListPreFilterEventArgs e)
		{
			// Names are collected first and removed afterwards, because e.Items cannot change
			// while its keys are being enumerated. For example, get_Value and op_Addition are
			// removed while Value stays.
			ArrayList hidden = new ArrayList();
			foreach (string name in e.Items.Keys)
				if (name.StartsWith("get_") || name.StartsWith("set_") || name.StartsWith("add_") || name.StartsWith("remove_") || name.StartsWith("op_"))
					hidden.Add(name);
			foreach (string name in hidden)
				e.Items.Remove(name);
		}

		private void OnLoad(object sender, EventArgs e)
		{
            grdErrors.WorkspaceOptions = new Gui.WorkspaceOptions("Grid-DE326D5E-DC74-4231-993E-A4902CDF08DE");
			
			// Each editor gets its own language object carrying the member-list filter. It is
			// attached to the document only after the shared resolver exists.
			CSharpSyntaxLanguage syntaxLanguage = new CSharpSyntaxLanguage();
			syntaxLanguage.SyntaxEditorIntelliPromptMemberListPreFilter += this.OnSyntaxEditorIntelliPromptMemberListPreFilter;
			
			// Registers under "Type/Name" unless another editor already holds that key.
			lock(document2Instance)
				if(!document2Instance.Contains(DocumentType + "/" + DocumentName))
					document2Instance.Add(DocumentType + "/" + DocumentName, this);
			
			try
			{
				// A saved font is optional. A missing element or an unparsable string leaves the
				// default font.
				txtCode.Font = SerializableFont.FromString(Globals.UIFile[Globals.ProductName]["EditorFont"].InnerText);
			}
			catch
			{
				;
			}

			// The lock on the type means only one editor at a time can reach the build below, and
			// later editors find the field already set.
			lock(typeof(Editor))
			{
				try
				{
					// GetType on the static field throws NullReferenceException only while the
					// field is still null, which sends the first editor into the build in the
					// catch block.
					dotNetProjectResolver.GetType();
				}
				catch (NullReferenceException)
				{
					bool wasInitialized = false;
					// The progress window is shown only when the cache folder is empty, i.e. when
					// the full build is slow; a fresh user folder gets it here.
					Directory.CreateDirectory(Core.UserDataDir + "cache");
					if (Directory.GetFiles(Core.UserDataDir + "cache").Length == 0)
					{
						Globals.Progress.Initialize(0, false, this);
						Globals.Progress.Message = "Building intellisense cache...";
						// DoEvents lets the progress window paint before the long build starts on
						// the UI thread.
						System.Windows.Forms.Application.DoEvents();
						wasInitialized = true;
					}
                	
					Cursor currentCursor = Cursor.Current;
					Cursor.Current = Cursors.WaitCursor;
					dotNetProjectResolver = new DotNetProjectResolver();
					// The cache folder created above is where the resolver stores its reflection
					// data between runs.
					dotNetProjectResolver.CachePath = Core.UserDataDir + @"cache\";
					
					// Paths that exist are added as files, and other entries are added as system
					// assembly names. A reference that fails is logged and skipped.
					foreach (string s in Compiler.References)
					{
						try
						{
							if (File.Exists(s))
								dotNetProjectResolver.AddExternalReference(s);
							else
								dotNetProjectResolver.AddExternalReferenceForSystemAssembly(s);
						}
						catch(Exception x)
						{
							Trace.WriteLine("Code.Editor.OnLoad: Failed to reference '"+s+"': "+x.ToString());
						}
					}
					dotNetProjectResolver.AddExternalReferenceForMSCorLib();
					
					// The assembly's full name is used only in the failure log message.
					String name = "VeltaLia.Custom, Version=" + Globals.Assemblies["VeltaLia.Custom"].GetName().Version.ToString() + ", Culture=neutral, PublicKeyToken=null";
					try
					{
						// Assembly.LoadFrom keeps the loaded file open, so a uniquely named copy
						// in Tmp is loaded and the backup file itself stays free.
						string tmp = Core.UserDataDir + @"bin\Custom\Tmp\" + Guid.NewGuid().ToString("N");
						File.Copy(Core.InstallDir + @"bin\Custom\Backup\VeltaLia.Custom.dll", tmp);
						dotNetProjectResolver.AddExternalReference(Assembly.LoadFrom(tmp));
					}
					catch(Exception x)
					{
						Trace.WriteLine("Code.Editor.OnLoad: Failed to reference '"+name+"': "+x.ToString());
					}

					// enable the semantic parsing service
					SemanticParserService.Start();
					
					// Source files in the Indicator folder, then those at the top level of
					// bin\Custom, are parsed so their types appear in completion. Each failure is
					// logged per file.
					foreach (string sourceFile in Directory.GetFiles(Core.UserDataDir + @"bin\Custom\Indicator", "*.cs"))
					{
						try
						{
							dotNetProjectResolver.SourceProjectContent.LoadForFile(syntaxLanguage, sourceFile);
						}
						catch (Exception x)
						{
							Trace.WriteLine("Code.Editor.OnLoad: Failed to reference '" + sourceFile + "': " + x.ToString());
						}
					}
					
					foreach (string sourceFile in Directory.GetFiles(Core.UserDataDir + @"bin\Custom", "*.cs"))
					{
						try
						{
							dotNetProjectResolver.SourceProjectContent.LoadForFile(syntaxLanguage, sourceFile);
						}
						catch (Exception x)
						{
							Trace.WriteLine("Code.Editor.OnLoad: Failed to reference '" + sourceFile + "': " + x.ToString());
						}
					}
					// Restores the cursor saved before the build and closes the progress window
					// only if this method opened it.
					Cursor.Current = currentCursor;
					
					if (wasInitialized)
						Globals.Progress.Terminate();
				}
			}

			// Assigning the language raises DocumentSyntaxLanguageLoaded, whose handler,
			// OnSyntaxLoaded, needs the resolver built above.
			txtCode.Document.Language = syntaxLanguage;
			txtCode.Document.Outlining.Mode = OutliningMode.Automatic;
				
			try
			{			
				// Restores the "width;height" saved by OnClosing. An empty value or any parse
				// error keeps the designer size.
				if (Globals.UIFile[Globals.ProductName]["Editor"]["Size"].InnerText.Length > 0)
				{
					string[] sizeComps = Globals.UIFile[Globals.ProductName]["Editor"]["Size"].InnerText.Split(';');
					Size = new Size(Convert.ToInt32(sizeComps[0], CultureInfo.InvariantCulture), Convert.ToInt32(sizeComps[1], CultureInfo.InvariantCulture));
				}
			}
			catch
			{
				;
			}
			
			// Subscribes for later hot-key changes and applies the current table right away.
			HotKeyManager.Updated += new EventHandler(this.OnHotKeysUpdated);
			this.OnHotKeysUpdated(this, new EventArgs());
			
			txtCode.Select();

			// timed delay, since big strategies could cause the editor to lag while collapsing
			timer.Interval = 1000;
			// The tick handler is attached here, after the editor is set up, and runs OnTimerTick
			// each time the countdown expires.
			timer.Tick += new EventHandler(OnTimerTick);
		}

		/// <summary>
		/// Invoked when the user has clicked a menu item
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event arguments</param>
		private void OnMenuClick(object sender, EventArgs e)
		{
			// The compile menu item runs both pre-checks and warns when debug mode is on before
			// compiling.
			if (sender == compileMenuItem)
			{
				if (!Check4RecursiveProperties())
					return;
				if (!Check4CustomDllAssemblyReferenced())
					return;
			    
				if (Compiler.DebugMode)
				{
					MessageBox.Show("Enabling \"Debug Mode\" should only be used by advanced programmers that intend to debug their NinjaScript code in Visual Studio. Compiling NinjaScript objects with this mode enabled will results in a run time performance penalty.\r\n\r\nPLEASE MAKE SURE YOU DISABLE THIS MODE ONCE YOU ARE COMPLETE  WITH YOUR DEBUG AND RECOMPILE YOUR NINJASCRIPT OBJECTS.", "Debug Mode", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}

				Compile();
			}
			else if (sender == copyMenuItem)
				txtCode.SelectedView.CopyToClipboard();
			else if (sender == cutMenuItem)
				txtCode.SelectedView.CutToClipboard();
			else if (sender == debugModeMenuItem)
			{
				// Flips the check mark and Compiler.DebugMode together and persists the result
				// under Options/DebugMode.
				Compiler.DebugMode = debugModeMenuItem.Checked = !debugModeMenuItem.Checked;
				new ConfigSerializer(new string[] {"Options", "DebugMode"}, Compiler.DebugMode).Serialize();
			}
			else if (sender == deleteMenuItem)
				txtCode.SelectedView.Delete();
			else if (sender == fontMenuItem)
			{
				FontDialog dialog = new FontDialog();
				dialog.Font = txtCode.Font;
				dialog.ShowApply = false;
				dialog.ShowColor = false;
				if(dialog.ShowDialog() == DialogResult.OK)
				{
					txtCode.Font = dialog.Font;
					
					// Creates the product and EditorFont elements on first use and saves UI.xml
					// immediately. OnLoad reads this element for each new editor.
					if(Globals.UIFile[Globals.ProductName] == null)
						Globals.UIFile.AppendChild(Globals.UIFile.CreateElement(Globals.ProductName));
					if(Globals.UIFile[Globals.ProductName]["EditorFont"] == null)
						Globals.UIFile[Globals.ProductName].AppendChild(Globals.UIFile.CreateElement("EditorFont"));
					
					Globals.UIFile[Globals.ProductName]["EditorFont"].InnerText = SerializableFont.ToString(dialog.Font);
					Globals.UIFile.Save(Core.UserDataDir + "UI.xml");
				}
			}
			else if (sender == gotoLineMenuItem)
				new GoToLineForm(txtCode).ShowDialog();
			else if (sender == insertSnippetMenuItem)
				txtCode.IntelliPrompt.CodeSnippets.ShowInsertSnippetPopup(txtCode.Caret.Offset, "Insert Snippet:", codeSnippetFolder, CodeSnippetTypes.Expansion);
			else if (sender == inlineSyntaxCheckItem)
			{
				// Flips the option in the check mark and the shared cache and persists it. The
				// next tick or compile follows the new setting.
				inlineSyntaxCheckItem.Checked = InlineSyntaxChecking = !inlineSyntaxCheckItem.Checked;
				new ConfigSerializer(new string[] {"Options", "InlineSyntaxChecking"}, InlineSyntaxChecking).Serialize();
			}
			else if (sender == insertActionMenuItem)
			{
				StrategyWizardActionForm actionForm = new StrategyWizardActionForm();
				// The caret offset is captured before the dialog, so the insertion happens where
				// the caret was when the menu opened.
				int offset = txtCode.Document.PositionToOffset(txtCode.Caret.DocumentPosition);
				actionForm.EnabledStandardActions = true;
				actionForm.EnabledStopTargets = true;
				if(actionForm.ShowDialog() != DialogResult.OK)
					return;
	
				txtCode.Document.InsertText(DocumentModificationType.UserTyping, offset, actionForm.Action.GetCode());
				// Moves the caret past the inserted text, counted without carriage returns, plus
				// one. If the code were "x = 1;\r\n", that is 7 characters, so the caret lands at
				// offset + 8.
				txtCode.Caret.Offset = offset + actionForm.Action.GetCode().Replace("\r", string.Empty).Length + 1;
			}
			else if (sender == insertConditionMenuItem)
			{
				StrategyWizardConditionForm conditionForm = new StrategyWizardConditionForm();
				int offset = txtCode.Document.PositionToOffset(txtCode.Caret.DocumentPosition);
				conditionForm.PlotOnChartEnabled = false;
				if(conditionForm.ShowDialog() != DialogResult.OK)
					return;
	
				txtCode.Document.InsertText(DocumentModificationType.UserTyping, offset, conditionForm.Condition.GetCode(false));
				// Conditions move the caret to the end of the inserted text with no extra
				// character.
				txtCode.Caret.Offset = offset + conditionForm.Condition.GetCode(false).Replace("\r", string.Empty).Length;
			}
			else if (sender == pasteMenuItem)
				txtCode.SelectedView.PasteFromClipboard();
			else if (sender == reDoMenuItem)
			{
				txtCode.Document.UndoRedo.Redo();
			}
			else if (sender == referencesMenuItem)
			{
				ReferencesForm form = new ReferencesForm();
				form.ShowDialog();
			}
			else if (sender == saveMenuItem)
			{
				if (!Check4RecursiveProperties())
					return;
				Save();
			}
			else if (sender == saveAsMenuItem)
			{
				// Save As renames this editor in place. DocumentName changes before Save, so the
				// text goes to the new file and the old file stays on disk.
				OpenFileForm form = new OpenFileForm();
				form.DocumentType = DocumentType;
				form.OpenFile = false;
				form.Restricted = true;
				form.Text = "Save As...";
				
				if(form.ShowDialog() == DialogResult.OK)
				{
					string oldName = DocumentName;
					
					DocumentName = new FileInfo(form.FileName).Name.Replace(".cs", "");
					Save();
					// RenameNinjaScript rewrites the old name to the new one in the saved file,
					// and also regenerates wrapper code for indicators. The file is then read
					// back, so the editor shows the rewritten text.
					RenameNinjaScript(oldName, DocumentName, DocumentType);
					
					StreamReader reader = new StreamReader(Core.UserDataDir + @"\bin\Custom\" + DocumentType + @"\" + DocumentName + @".cs");
					Code = reader.ReadToEnd();
					reader.Close();
					Modified = false;
					
					// The registry entry moves from the old key to the new one.
					lock(document2Instance)
					{
						if(document2Instance.Contains(DocumentType + "/" + oldName))
							document2Instance.Remove(DocumentType + "/" + oldName);
						document2Instance.Add(DocumentType + "/" + DocumentName, this);
					}
					
					MessageBox.Show("Your " + DocumentTypeDisplay.ToLower() + " was saved as a new file. Please replace any instances of the old file name with the new file name within your NinjaScript code.", "Save As...", MessageBoxButtons.OK);
				}
			}
			else if (sender == selectAllMenuItem)
				txtCode.SelectedView.Selection.SelectAll();
			else if (sender == unDoMenuItem)
				txtCode.Document.UndoRedo.Undo();
		}

		/// <summary>
		/// Item 1 of the redo list, the most recent redo step, redoes one step.
		/// </summary>
		private void OnRedoName1MenuItem(object sender, System.EventArgs e)
		{
			for (int count = 0; count < 1; count++)
				txtCode.Document.UndoRedo.Redo();
		}

		/// <summary>
		/// Item 2 redoes two steps, covering the second listed name and the one above it.
		/// </summary>
		private void OnRedoName2MenuItem(object sender, System.EventArgs e)
		{
			for (int count = 0; count < 2; count++)
				txtCode.Document.UndoRedo.Redo();
		}

		private void OnRedoName3MenuItem(object sender, System.EventArgs e)
		{
			for (int count = 0; count < 3; count++)
				txtCode.Document.UndoRedo.Redo();
		}

		private void OnRedoName4MenuItem(object sender, System.EventArgs e)
		{
			for (int count = 0; count < 4; count++)
				txtCode.Document.UndoRedo.Redo();
		}

		private void OnRedoName5MenuItem(object sender, System.EventArgs e)
		{
			for (int count = 0; count < 5; count++)
				txtCode.Document.UndoRedo.Redo();
		}

		/// <summary>
		/// Names are read from the top of the stack down, so item 1 shows GetName(count - 1). With
		/// 3 entries, items 1 to 3 show indices 2, 1 and 0, and items 4 and 5 are hidden. An empty
		/// stack shows a single disabled "(No Actions)" item.
		/// </summary>
		private void OnRedoNamesPopup(object sender, System.EventArgs e)
		{
			int redoCount = txtCode.Document.UndoRedo.RedoStack.Count;

			if (redoCount == 0)
			{
				redoName1MenuItem.Visible = true;
				redoName1MenuItem.Enabled = false;
				redoName1MenuItem.Text = "(No Actions)";
				redoName2MenuItem.Visible = false;
				redoName3MenuItem.Visible = false;
				redoName4MenuItem.Visible = false;
				redoName5MenuItem.Visible = false;
			}
			else
			{
				redoName1MenuItem.Visible = redoCount >= 1;
				redoName1MenuItem.Enabled = true;
				redoName2MenuItem.Visible = redoCount >= 2;
				redoName3MenuItem.Visible = redoCount >= 3;
				redoName4MenuItem.Visible = redoCount >= 4;
				redoName5MenuItem.Visible = redoCount >= 5;

				if (redoCount >= 1)
					redoName1MenuItem.Text = txtCode.Document.UndoRedo.RedoStack.GetName(redoCount - 1);
				if (redoCount >= 2)
					redoName2MenuItem.Text = txtCode.Document.UndoRedo.RedoStack.GetName(redoCount - 2);
				if (redoCount >= 3)
					redoName3MenuItem.Text = txtCode.Document.UndoRedo.RedoStack.GetName(redoCount - 3);
				if (redoCount >= 4)
					redoName4MenuItem.Text = txtCode.Document.UndoRedo.RedoStack.GetName(redoCount - 4);
				if (redoCount >= 5)
					redoName5MenuItem.Text = txtCode.Document.UndoRedo.RedoStack.GetName(redoCount - 5);
			}
		}

		/// <summary>
		/// One of the smart indenting tricks is happening
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event arguments</param>
		private void OnSmartIndent(object sender, ActiproSoftware.SyntaxEditor.SmartIndentEventArgs e)
		{
			// Walks tokens backwards from the selection start, skipping whitespace. If the first
			// other token is '{', the new line is indented one level more than the control's
			// suggestion; any other token leaves it unchanged. At the start of the document
			// nothing changes.
			TextStream stream = txtCode.Document.GetTextStream(txtCode.SelectedView.Selection.FirstOffset);
			bool isDone = false;

  			while (stream.Offset > 0) 
			{
				stream.GoToPreviousToken();
  				switch (stream.Token.Key) 
				{
					case "WhitespaceToken":
  						break;
					case "OpenCurlyBraceToken":
  						e.IndentAmount += 1;
  						isDone = true;
  						break;
  					default:
  						isDone = true;
  						break;
  				}
  				if (isDone)
  					break;
  			}
		}

		/// <summary>
		/// This happens a short while after it seems like the file's actually loaded
		/// </summary>
		private void OnSyntaxLoaded(object sender, SyntaxLanguageEventArgs e)
		{
			// Clears before adding, so the shared resolver holds only one snippet folder even
			// though every editor runs this. The resolver then becomes the document's language
			// data for completion.
			dotNetProjectResolver.CodeSnippetFolders.Clear();
			dotNetProjectResolver.CodeSnippetFolders.Add(codeSnippetFolder);
			txtCode.Document.LanguageData = dotNetProjectResolver;
		}

		/// <summary>
		/// Updates the graphical and textual presentation of error information
		/// once we realize we have errors
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event arguments</param>
		private void OnTimerTick(object sender, System.EventArgs e)
		{
			// Stops itself so the check runs once per pause in typing. OnDocumentTextChanged
			// starts it again.
			timer.Stop();

			try
			{
    			// Removes the previous inline syntax rows (Syntax true) and their underlines,
    			// keeping compiler rows.
    			ArrayList deletable = new ArrayList();
				foreach (UltraGridRow row in grdErrors.Rows)
					if (row.Index >= 0 && row2Error[row] != null
						&& (row2Error[row] as CodeError).Syntax)
						deletable.Add(row);
    			foreach (UltraGridRow row in deletable)
				{
					if ((row2Error[row] as CodeError).SpanIndicator != null
						&& this.txtCode.Document.SpanIndicatorLayers["Syntax error"] != null)
						this.txtCode.Document.SpanIndicatorLayers["Syntax error"].Remove((row2Error[row] as CodeError).SpanIndicator);
					this.grdErrors.Rows[row.Index].Delete(false);
					row2Error.Remove(row);
				}
				CodeError firstError = null;

				if (InlineSyntaxChecking)
				{
                    // Only an ICompilationUnit parse carries syntax errors. If the parse is not
                    // there yet the list stays null and no rows are added.
                    IList syntaxErrors = null;
                    if (txtCode.Document.SemanticParseData is ICompilationUnit)
                        syntaxErrors = (txtCode.Document.SemanticParseData as ICompilationUnit).SyntaxErrors;

					if (syntaxErrors != null && syntaxErrors.Count > 0)
					{
						for (int i = 0; i < Math.Min(maxErrors, syntaxErrors.Count); i++)
						{
							SyntaxError error = (SyntaxError)syntaxErrors[i];
                            // Document positions are zero-based, and the grid shows them
                            // one-based.
                            DocumentPosition pos = txtCode.Document.OffsetToPosition(error.TextRange.StartOffset);
                            Infragistics.Win.UltraWinDataSource.UltraDataRow row = grdErrors.DataTable.Rows.Add(true); 
							// The file column names the normal file if it exists, otherwise the
							// '@' system file, otherwise it stays empty. An empty file makes
							// double-click and SetError ignore the row.
							if (File.Exists(Core.UserDataDir + @"bin\Custom\" + DocumentType + @"\" + DocumentName + ".cs"))
								row.SetCellValue("NinjaScript File", DocumentType + @"\" + DocumentName + ".cs");
							else if (File.Exists(Core.UserDataDir + @"bin\Custom\" + DocumentType + @"\@" + DocumentName + ".cs"))
								row.SetCellValue("NinjaScript File", DocumentType + @"\@" + DocumentName + ".cs");
							else
								row.SetCellValue("NinjaScript File", string.Empty);
							row.SetCellValue("Error", error.Message);
							row.SetCellValue("Code", string.Empty);
							row.SetCellValue("Line", pos.Line + 1);
							row.SetCellValue("Column", pos.Character + 1);

							// Commits the new row to the grid before it is looked up by list
							// index.
							this.grdErrors.UpdateData();
							UltraGridRow gridRow = this.grdErrors.Rows.GetRowWithListIndex(row.Index);
							gridRow.Appearance.BackColor = System.Drawing.Color.LemonChiffon;

							// Mapped with Syntax true, which is how the compile-results setter and
							// the next tick tell these rows apart from compiler rows.
							row2Error.Add(gridRow, 
								new CodeError(error.Message, 
								(string)gridRow.Cells["NinjaScript File"].Value == string.Empty ? string.Empty : Core.UserDataDir + @"bin\Custom\" + gridRow.Cells["NinjaScript File"].Value, 
								pos.Line + 1, pos.Character, true));

							if (firstError == null)
								firstError = (CodeError)row2Error[gridRow];
						}
					}
				}

				// Showing the pane and navigating happen only when the pane was hidden, so a user
				// already viewing errors is not moved on every pause.
				if (firstError != null && !splMiddle.Visible)
				{
					splMiddle.Show();
					splMiddle.MinSize = 25;
					splMiddle.SplitPosition = Math.Min(150, txtCode.Height - 50);
					SetIndicators();
					
					// An error without a file still shows the pane and underlines but does not
					// navigate.
					if (firstError.File == string.Empty)
						return;
					
					string directory = Path.GetDirectoryName(firstError.File);
					// Same routing as OnErrorsDoubleClick, except focus is false, so the caret is
					// not moved to the error.
					if (DocumentName != Path.GetFileNameWithoutExtension(firstError.File) || DocumentType != directory.Substring(Path.GetDirectoryName(directory).Length + 1))
					{
						try
						{
							string documentName = new FileInfo(firstError.File).Name.Replace(".cs", string.Empty);
							string documentType = directory.Substring(Path.GetDirectoryName(directory).Length + 1);
							
							lock(Document2Instance)
								if (Document2Instance.Contains(documentType + "/" + documentName))
								{
									(Document2Instance[documentType + "/" + documentName] as Editor).Focus();
									(Document2Instance[documentType + "/" + documentName] as Editor).SetError(firstError, false);
									return;
								}
							
							Editor e2 = new Editor();
							StreamReader reader = new StreamReader(firstError.File);
							e2.Code = reader.ReadToEnd();
							e2.DocumentName = documentName;
							e2.DocumentType = documentType;
							e2.Modified = false;
							e2.Show();
							reader.Close();
							e2.SetError(firstError, false);
						}
						catch (Exception x)
						{
							MessageBox.Show("Unable to open file '" + firstError.File + "' for reading: " + x.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}
					else
						SetError(firstError, false);
				}
                // if no errors, remove error window
				else if (firstError == null && splMiddle.Visible && row2Error.Count == 0)
				{
                    // Hide() the splitter so that the SplitPosition is actually saved
					splMiddle.Hide();
					// Collapses the pane only when no rows of either kind remain.
					splMiddle.MinSize = 0;
					splMiddle.SplitPosition = 0;
				}
			}
			catch
			{
				// Any failure restarts the timer, so the check is retried a second later.
				this.timer.Start();
			}
		}

		/// <summary>
		/// A toolbar button was pressed
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event arguments</param>
		private void OnToolbarClick(object sender, System.EventArgs e)
		{
			// Dispatches by sender reference. Toolbar save and compile run the recursion check
			// first.
			if (sender == btnFileSave)
			{
				if (!Check4RecursiveProperties())
					return;
				Save();
			}
			else if (sender == btnFilePrint)
				txtCode.Print(true);
			else if (sender == btnFilePrintPreview)
				txtCode.PrintPreview();
			else if (sender == btnEditCut)
				txtCode.SelectedView.CutToClipboard();
			else if (sender == btnEditCopy)
				txtCode.SelectedView.CopyToClipboard();
			else if (sender == btnEditDelete)
				txtCode.SelectedView.Delete();
			else if (sender == btnEditPaste)
				txtCode.SelectedView.PasteFromClipboard();
			else if (sender == btnEditUndo)
				txtCode.Document.UndoRedo.Undo();
			else if (sender == btnEditRedo)
				txtCode.Document.UndoRedo.Redo();
			else if (sender == btnOutputWindow)
				Globals.OutputWindow.Show();
			else if (sender == btnSearchFindReplace)
			{
				// The toolbar opens a new find dialog on each click, sharing its options with
				// Ctrl+F and F3.
				FindReplaceForm findReplaceForm = new FindReplaceForm(txtCode, findReplaceOptions);
				findReplaceForm.Show();
			}
			else if (sender == btnEditOutdent)
				txtCode.SelectedView.Outdent();
			else if (sender == btnEditIndent)
				txtCode.SelectedView.Indent();
			else if (sender == btnEditCommentSelection)
				txtCode.SelectedView.CommentLines("//");
			else if (sender == btnEditUncommentSelection)
				txtCode.SelectedView.UncommentLines("//");
			else if (sender == btnCompile)
			{
				if (!Check4RecursiveProperties())
					return;
			    
				if (Compiler.DebugMode)
				{
					MessageBox.Show("Enabling \"Debug Mode\" should only be used by advanced programmers that intend to debug their NinjaScript code in Visual Studio. Compiling NinjaScript objects with this mode enabled will results in a run time performance penalty.\r\n\r\nPLEASE MAKE SURE YOU DISABLE THIS MODE ONCE YOU ARE COMPLETE  WITH YOUR DEBUG AND RECOMPILE YOUR NINJASCRIPT OBJECTS.", "Debug Mode", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}

				Compile();
			}
		}

		private void OnTxtCodeGotFocus(object sender, System.EventArgs e)
		{
			// Focusing the code pane resets F1 to the editor help page.
			helpKeyWord = "Editor.htm";
		}

		/// <summary>
		/// Item 1 of the undo list, the most recent step, undoes one step.
		/// </summary>
		private void OnUndoName1MenuItem(object sender, System.EventArgs e)
		{
			for (int count = 0; count < 1; count++)
				txtCode.Document.UndoRedo.Undo();
		}

		/// <summary>
		/// Item 2 undoes two steps, covering the second listed name and the one above it.
		/// </summary>
		private void OnUndoName2MenuItem(object sender, System.EventArgs e)
		{
			for (int count = 0; count < 2; count++)
				txtCode.Document.UndoRedo.Undo();
		}

		private void OnUndoName3MenuItem(object sender, System.EventArgs e)
		{
			for (int count = 0; count < 3; count++)
				txtCode.Document.UndoRedo.Undo();
		}

		private void OnUndoName4MenuItem(object sender, System.EventArgs e)
		{
			for (int count = 0; count < 4; count++)
				txtCode.Document.UndoRedo.Undo();
		}

		private void OnUndoName5MenuItem(object sender, System.EventArgs e)
		{
			for (int count = 0; count < 5; count++)
				txtCode.Document.UndoRedo.Undo();
		}

		/// <summary>
		/// Mirrors OnRedoNamesPopup on the undo stack. Item 1 shows the most recent entry,
		/// GetName(count - 1), and an empty stack shows one disabled "(No Actions)" item.
		/// </summary>
		private void OnUndoNamesPopup(object sender, System.EventArgs e)
		{
			int undoCount = txtCode.Document.UndoRedo.UndoStack.Count;

			if (undoCount == 0)
			{
				undoName1MenuItem.Visible = true;
				undoName1MenuItem.Enabled = false;
				undoName1MenuItem.Text = "(No Actions)";
				undoName2MenuItem.Visible = false;
				undoName3MenuItem.Visible = false;
				undoName4MenuItem.Visible = false;
				undoName5MenuItem.Visible = false;
			}
			else
			{
				undoName1MenuItem.Visible = undoCount >= 1;
				undoName1MenuItem.Enabled = true;
				undoName2MenuItem.Visible = undoCount >= 2;
				undoName3MenuItem.Visible = undoCount >= 3;
				undoName4MenuItem.Visible = undoCount >= 4;
				undoName5MenuItem.Visible = undoCount >= 5;

				if (undoCount >= 1)
					undoName1MenuItem.Text = txtCode.Document.UndoRedo.UndoStack.GetName(undoCount - 1);
				if (undoCount >= 2)
					undoName2MenuItem.Text = txtCode.Document.UndoRedo.UndoStack.GetName(undoCount - 2);
				if (undoCount >= 3)
					undoName3MenuItem.Text = txtCode.Document.UndoRedo.UndoStack.GetName(undoCount - 3);
				if (undoCount >= 4)
					undoName4MenuItem.Text = txtCode.Document.UndoRedo.UndoStack.GetName(undoCount - 4);
				if (undoCount >= 5)
					undoName5MenuItem.Text = txtCode.Document.UndoRedo.UndoStack.GetName(undoCount - 5);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the document is read only
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool ReadOnly
		{
			// Disables the editing buttons and the snippet item, but not save or compile, and
			// makes the document read-only. The strategy insert items are hidden the next time the
			// context menu opens.
			set
			{
				btnEditCommentSelection.Enabled = !value;
				btnEditCopy.Enabled = !value;
				btnEditCut.Enabled = !value;
				btnEditDelete.Enabled = !value;
				btnEditIndent.Enabled = !value;
				btnEditOutdent.Enabled = !value;
				btnEditPaste.Enabled = !value;
				btnEditRedo.Enabled = !value;
				btnEditUncommentSelection.Enabled = !value;
				btnEditUndo.Enabled = !value;
				insertSnippetMenuItem.Enabled = !value;

				txtCode.Document.ReadOnly = value;
			}
			get { return txtCode.Document.ReadOnly; }
		}

		/// <summary>
		/// Renames the given NinjaScript object
		/// </summary>
		/// <param name="oldName">Name of the old NinjaScript</param>
		/// <param name="newName">Name of the new NinjaScript</param>
		/// <param name="DocumentType">Type of the NinjaScript</param>
		internal static void RenameNinjaScript(string oldName, string newName, string DocumentType)
		{
			try
			{
				// Reads the file that was already saved under the new name.
				StreamReader reader = new StreamReader(Core.UserDataDir + @"\bin\Custom\" + DocumentType + @"\" + newName + @".cs");
				string code = reader.ReadToEnd();
				reader.Close();
				
                // The '@' is stripped so a system file's name matches how it appears in the code.
                oldName = oldName.Replace("@", "");
				
				// Replaces only standalone occurrences: the characters on either side must be
				// non-alphanumeric and are kept through $1 and $2. For example, with Foo renamed
				// to Bar, "class Foo :" becomes "class Bar :" while "FooX" is left alone.
				code = Regex.Replace(code, @"([^A-Za-z0-9])" + Regex.Escape(oldName) + @"([^A-Za-z0-9])", @"$1" + newName + @"$2");
				// Indicator code passes through GenerateWrapperCode with false, the same way Save
				// prepares it.
				if (DocumentType == "Indicator")
					code = GenerateWrapperCode(new ArrayList() { code }, false);
				
				StreamWriter writer = new StreamWriter(Core.UserDataDir + @"\bin\Custom\" + DocumentType + @"\" + newName + @".cs");
				writer.Write(code);
				writer.Close();
			}
			catch (Exception x)
			{
				// Any read or write failure is reported, and the file keeps whatever state it
				// reached.
				MessageBox.Show("Unable to open file '" + Core.UserDataDir + @"\bin\Custom\" + DocumentType + @"\" + newName + ".cs' for reading/writing: " + x.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Saves NinjaScript code
		/// </summary>
		private void Save()
		{
			// not allowed to save system indicators
			if (SystemFile)
				return;

			// Indicators are regenerated by GenerateWrapperCode before writing. The result goes
			// back through Code, which also clears the error grid and keeps the scroll position.
			if (DocumentType == "Indicator")
			{
				ArrayList allCode = new ArrayList();
				allCode.Add(txtCode.Text);
				Code = GenerateWrapperCode(allCode, false);
			}

			// hardcoded to the "Custom" namespace, so it will hardcode custom assemblies
			string path = Core.UserDataDir + @"bin\Custom\" + DocumentType + @"\" + DocumentName + ".cs";
			// Read after the regeneration above, so the file receives the regenerated text.
			string code = txtCode.Text;
			
			try
			{
				StreamWriter writer = new StreamWriter(path);
				writer.Write(code);
				writer.Close();
			}
			catch (Exception x)
			{
				// A write failure leaves the document marked modified.
				MessageBox.Show("Unable to write file '" + path + "': " + x.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// Clearing Modified also drops the '*' from the title.
			Modified = false;
			txtCode.Document.Modified = false;
		}
		
		/// <summary>
		/// Sets the error for the particular document
		/// </summary>
		internal void SetError(CodeError error, bool focus)
		{
			// Errors without a file, such as inline rows with no file on disk, are ignored.
			if (error.File.Length == 0)
				return;
			string directory = Path.GetDirectoryName(error.File);
			// For an error in another file, this editor switches to that file: it leaves the
			// registry under its old key, loads the file, takes the new name and type, and
			// registers again.
			if (DocumentName != Path.GetFileNameWithoutExtension(error.File) || DocumentType != directory.Substring(Path.GetDirectoryName(directory).Length + 1))
			{
				// remove this editor session because we need to set the appropriate file
				lock(document2Instance)
					if (document2Instance.Contains(DocumentType + "/" + DocumentName))
						document2Instance.Remove(DocumentType + "/" + DocumentName);
				
				try
				{
					StreamReader reader = new StreamReader(error.File);
					Code = reader.ReadToEnd();
					reader.Close();
					DocumentName = Path.GetFileNameWithoutExtension(error.File);
					DocumentType = directory.Substring(Path.GetDirectoryName(directory).Length + 1);
					Modified = false;
					
					// Only files directly in the Indicator, MarketAnalyzer or Strategy folders
					// stay editable. Anything else opened this way is read-only, and the
					// comparison ignores case.
					ReadOnly = Path.GetDirectoryName(error.File).ToLower() != (Core.UserDataDir + @"bin\Custom\Indicator").ToLower()
						&& Path.GetDirectoryName(error.File).ToLower() != (Core.UserDataDir + @"bin\Custom\MarketAnalyzer").ToLower()
                        && Path.GetDirectoryName(error.File).ToLower() != (Core.UserDataDir + @"bin\Custom\Strategy").ToLower();
				}
				catch (Exception x)
				{
					MessageBox.Show("Unable to read file '" + error.File + "': " + x.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				
				lock(document2Instance)
					if(!document2Instance.Contains(DocumentType + "/" + DocumentName))
						document2Instance.Add(DocumentType + "/" + DocumentName, this);
			}

			txtCode.Focus();
			if (focus && error.Line > 0)
			{
				txtCode.Caret.Offset = txtCode.Document.PositionToOffset(
					new ActiproSoftware.SyntaxEditor.DocumentPosition(error.Line - 1, error.Column - 1));
				txtCode.SelectedView.Selection.SelectWord();
			}
			txtCode.SelectedView.EnsureVisible(txtCode.Caret.Offset, true);
			// Underlines are redrawn for the file now shown.
			SetIndicators();
		}

		/// <summary>
		/// Sets indicators (red squiggly) underlined spans
		/// </summary>
		private void SetIndicators()
		{
			if (txtCode.Document == null)
				return;
			// get rid of syntax error indicators
			SpanIndicatorLayer layer = txtCode.Document.SpanIndicatorLayers["Syntax error"];
			if (layer != null)
				txtCode.Document.SpanIndicatorLayers.Remove(layer);
			
			// Sets nav error span indicators
			foreach (CodeError error in row2Error.Values)
			{
				if (error.File.Length > 0)
				{
					string directory = Path.GetDirectoryName(error.File);
					// Only errors belonging to this editor's file are drawn.
					if (DocumentName == Path.GetFileNameWithoutExtension(error.File) && DocumentType == directory.Substring(Path.GetDirectoryName(directory).Length + 1))
					{
						int startOffset = 0;
						// these can get slow for large files (1800 lines and 30 errors takes .5 seconds), but we can't move these to a timer because the indicator needs to
						// parse the code...since a file's size is fixed we may want to consider throttling whether or not to show the indicator based upon the size of the code
						try
						{
							// A position outside the text throws, and that error is skipped.
							startOffset = txtCode.Document.PositionToOffset(
								new ActiproSoftware.SyntaxEditor.DocumentPosition(error.Line - 1, error.Column - 1));
						}
						catch
						{
							continue;
						}

						if (startOffset <= txtCode.Text.Length - 1)
						{
							// The underline runs from the error start through the following
							// letters and digits, covering at least one character. An error at
							// "myVar;" underlines "myVar".
							int length = startOffset + 1;
							while (length < txtCode.Text.Length && (char.IsLetter(txtCode.Text[length]) || char.IsDigit(txtCode.Text[length])))
								length++;
							layer = txtCode.Document.SpanIndicatorLayers["Syntax error"];
							// The layer is created on first use with display priority 900.
							if (layer == null)
								txtCode.Document.SpanIndicatorLayers.Add(
									layer = new ActiproSoftware.SyntaxEditor.SpanIndicatorLayer("Syntax error"
									, 900));
							try
							{
								// The indicator is stored on the CodeError so the CompilerResults
								// setter and the tick handler can remove it one by one. A failed
								// add is ignored.
								layer.Add(error.SpanIndicator = new ActiproSoftware.SyntaxEditor.SyntaxErrorSpanIndicator(), startOffset, length - startOffset);
							}
							catch
							{
								;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets whether the dialog should close or hide when X is clicked. By default, the form closes.
		/// </summary>
		public bool SimulateClose
		{
			// Read by OnClosing to decide between hiding and closing.
			get { return simulateClose; }
			set { simulateClose = value; }
		}

		/// <summary>
		/// Returns TRUE if this is a system indicator
		/// </summary>
		public bool SystemFile
		{
			// Set only by the DocumentName setter.
			get { return systemFile; }
		}

		#region Variables
		/// <summary>
		/// Shared by all editors. It is built once by the first OnLoad and serves completion for
		/// every document.
		/// </summary>
		internal static DotNetProjectResolver				dotNetProjectResolver;
		private CodeSnippetFolder							codeSnippetFolder;
		/// <summary>
		/// Key is "Type/Name" and value is the Editor. Readers and writers lock the table itself.
		/// </summary>
		private static Hashtable							document2Instance							= new Hashtable();
		/// <summary>
		/// Starts as -1, meaning not yet read. The InlineSyntaxChecking getter loads it from the
		/// config.
		/// </summary>
		private static int inlineSyntaxChecking = -1;
		/// <summary>
		/// Raised by the CompilerResults setter when listing errors fails, so Compile skips its
		/// generic error box.
		/// </summary>
		private bool alertShown = false;
		private bool automaticOutliningCompleted = false;
		private CompilerResults                             compilerResults;
		/// <summary>
		/// Error codes that have their own help page, "CODE.htm". Codes not listed map to
		/// NoDoc.htm. NT0019 and NT0029 are among the codes IsNSDocumentedError produces.
		/// </summary>
		private static string[]								documentedErrors							= {
																											"CS0019",
																											"CS0021",
																											"CS0029",
																											"CS0103",
																											"CS0117",
																											"CS0118",
																											"CS0200",
																											"CS0201",
																											"CS0234",
																											"CS0246",
																											"CS0428",
																											"CS0443",
																											"CS0665",
																											"CS1002",
																											"CS1501",
																											"CS1502",
																											"CS1503",
																											"CS1513",
																											"NT0019",
																											"NT0029",
																											"NT0039"
																										};
		#endregion
    }
}

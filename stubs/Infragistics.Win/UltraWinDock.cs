// Stand-in for Infragistics.Win.UltraWinDock (UltraDockManager and its panes), which no registry serves. A pinned
// pane's window is shown in its docking area; an unpinned one sits behind a tab in the unpinned tab area of its
// side and flies out over the host when the tab is clicked or Flyout() is called. Only the members VeltaLia.Core calls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinDock
{
	public enum DockedLocation { Floating, DockedLeft, DockedRight, DockedTop, DockedBottom }
	public enum ChildPaneStyle { HorizontalSplit, VerticalSplit, TabGroup, SlidingGroup }
	public enum DockedState { Docked, Floating }

	public delegate void ControlPaneEventHandler(object sender, ControlPaneEventArgs e);

	public class ControlPaneEventArgs : EventArgs
	{
		public ControlPaneEventArgs(DockableControlPane pane) { Pane = pane; }
		public DockableControlPane Pane { get; private set; }
	}

	public class PaneSettings
	{
		public DefaultableBoolean AllowClose { get; set; }
		public DefaultableBoolean AllowPin { get; set; }
		public DefaultableBoolean AllowFloating { get; set; }
	}

	public abstract class DockablePaneBase
	{
		protected DockablePaneBase(Guid id) { Id = id; Settings = new PaneSettings(); }
		public Guid Id { get; private set; }
		public string Text { get { return text; } set { text = value; if (Manager != null) Manager.Arrange(); } }
		private string text;
		public Size Size { get; set; }
		public PaneSettings Settings { get; private set; }
		public DockAreaPane DockAreaPane { get; internal set; }
		internal UltraDockManager Manager { get { return DockAreaPane == null ? null : DockAreaPane.Manager; } }
	}

	public class DockablePanesCollection : IEnumerable
	{
		private readonly ArrayList list = new ArrayList();
		private readonly DockAreaPane owner;
		internal DockablePanesCollection(DockAreaPane owner) { this.owner = owner; }

		public int Count { get { return list.Count; } }
		public DockablePaneBase this[int index] { get { return (DockablePaneBase) list[index]; } }

		public void Add(DockablePaneBase pane) { pane.DockAreaPane = owner; list.Add(pane); }
		public void AddRange(DockablePaneBase[] panes) { foreach (DockablePaneBase p in panes) Add(p); }
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}

	/// <summary>The area of one side of the host that holds panes.</summary>
	public class DockAreaPane : DockablePaneBase
	{
		public DockAreaPane(DockedLocation location) : this(location, Guid.NewGuid()) { }

		public DockAreaPane(DockedLocation location, Guid id) : base(id)
		{
			DockedLocation = location;
			Panes = new DockablePanesCollection(this);
		}

		public DockedLocation DockedLocation { get; set; }
		/// <summary>
		/// Arrange never reads this style. All pinned windows of an area are set to fill the same
		/// docking area, so only the last one stays in view. The library splits them or puts them
		/// in tab groups according to this style.
		/// </summary>
		public ChildPaneStyle ChildPaneStyle { get; set; }
		public DockablePanesCollection Panes { get; private set; }
		internal UltraDockManager Owner { get; set; }
		internal new UltraDockManager Manager { get { return Owner; } }
	}

	/// <summary>A pane that shows one control.</summary>
	public class DockableControlPane : DockablePaneBase
	{
		private bool pinned = true;

		public DockableControlPane() : base(Guid.NewGuid()) { }
		/// <summary>
		/// This stub ignores the parent ids and indexes. The pane joins an area only when it is
		/// added to that area's Panes. The library uses these values to place the pane under its
		/// docked and floating parents.
		/// </summary>
		public DockableControlPane(Guid id, Guid floatingParentId, int floatingIndex, Guid dockedParentId, int dockedIndex) : base(id) { }

		public Control Control { get; set; }
		public Size FlyoutSize { get; set; }
		public Size MinimumSize { get; set; }
		public Rectangle OriginalControlBounds { get; set; }
		/// <summary>Panes stay docked here: floating windows are not offered.</summary>
		public DockedState DockedState { get { return DockedState.Docked; } }
		public bool IsFlyoutPaneDisplayed { get { return Manager != null && Manager.FlyoutPane == this; } }

		public bool Pinned
		{
			get { return pinned; }
			set { pinned = value; if (Manager != null) Manager.Arrange(); }
		}

		public void Flyout() { if (Manager != null) Manager.ShowFlyout(this); }
	}

	public class DockAreasCollection : IEnumerable
	{
		private readonly ArrayList list = new ArrayList();
		private readonly UltraDockManager manager;
		internal DockAreasCollection(UltraDockManager manager) { this.manager = manager; }

		public int Count { get { return list.Count; } }
		public DockAreaPane this[int index] { get { return (DockAreaPane) list[index]; } }
		public void Add(DockAreaPane pane) { pane.Owner = manager; list.Add(pane); }
		public void AddRange(DockAreaPane[] panes) { foreach (DockAreaPane p in panes) Add(p); }
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}

	public class ControlPanesCollection : IEnumerable
	{
		private readonly UltraDockManager manager;
		internal ControlPanesCollection(UltraDockManager manager) { this.manager = manager; }

		private ArrayList All()
		{
			ArrayList all = new ArrayList();
			foreach (DockAreaPane area in manager.DockAreas)
				foreach (DockablePaneBase p in area.Panes) if (p is DockableControlPane) all.Add(p);
			return all;
		}

		public int Count { get { return All().Count; } }
		public DockableControlPane this[int index] { get { return (DockableControlPane) All()[index]; } }
		public DockableControlPane this[Control control] { get { foreach (DockableControlPane p in All()) if (p.Control == control) return p; return null; } }
		public IEnumerator GetEnumerator() { return All().GetEnumerator(); }
	}

	/// <summary>Base of the controls the dock manager places on its host.</summary>
	public class DockControlBase : Panel
	{
		public UltraDockManager Owner { get; set; }
	}

	/// <summary>Holds the windows of pinned panes on one side.</summary>
	public class WindowDockingArea : DockControlBase { }

	/// <summary>Holds the window of the pane that flies out.</summary>
	public class AutoHideControl : DockControlBase { }

	/// <summary>The window around a pane's control.</summary>
	public class DockableWindow : DockControlBase
	{
		internal DockableControlPane Pane { get; set; }
	}

	/// <summary>The strip of tabs of unpinned panes along one side; a click on a tab flies its pane out.</summary>
	public class UnpinnedTabArea : DockControlBase
	{
		private readonly ArrayList tabs = new ArrayList();
		private readonly ArrayList tabRects = new ArrayList();

		public UnpinnedTabArea()
		{
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
		}

		internal void SetPanes(ArrayList panes)
		{
			tabs.Clear();
			tabs.AddRange(panes);
			bool vertical = Dock == DockStyle.Left || Dock == DockStyle.Right;
			int thickness = panes.Count == 0 ? 0 : 22;
			if (vertical) Width = thickness; else Height = thickness;
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			tabRects.Clear();
			bool vertical = Dock == DockStyle.Left || Dock == DockStyle.Right;
			int offset = 4;
			foreach (DockableControlPane pane in tabs)
			{
				string text = pane.Text ?? string.Empty;
				Size size = TextRenderer.MeasureText(text, Font);
				Rectangle r = vertical ? new Rectangle(1, offset, Width - 2, size.Width + 12) : new Rectangle(offset, 1, size.Width + 12, Height - 2);
				tabRects.Add(r);
				e.Graphics.FillRectangle(SystemBrushes.ControlLight, r);
				e.Graphics.DrawRectangle(SystemPens.ControlDark, r);
				using (StringFormat f = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
				{
					if (vertical) f.FormatFlags = StringFormatFlags.DirectionVertical;
					e.Graphics.DrawString(text, Font, SystemBrushes.ControlText, r, f);
				}
				offset += (vertical ? r.Height : r.Width) + 4;
			}
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			for (int i = 0; i < tabRects.Count && i < tabs.Count; i++)
				if (((Rectangle) tabRects[i]).Contains(e.Location))
				{
					DockableControlPane pane = (DockableControlPane) tabs[i];
					if (pane.IsFlyoutPaneDisplayed) Owner.FlyIn(); else pane.Flyout();
				}
		}
	}

	public class UltraDockManager : Component, ISupportInitialize
	{
		private Control host;
		private bool initializing;

		public UltraDockManager() { DockAreas = new DockAreasCollection(this); ControlPanes = new ControlPanesCollection(this); }
		public UltraDockManager(IContainer container) : this() { if (container != null) container.Add(this); }

		public DockAreasCollection DockAreas { get; private set; }
		public ControlPanesCollection ControlPanes { get; private set; }
		public DockableControlPane FlyoutPane { get; private set; }
		public PaneSettings DefaultPaneSettings { get; } = new PaneSettings();

		/// <summary>Writes each control pane's text, pinned state and flyout size.</summary>
		public void SaveAsXML(System.IO.Stream stream)
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			System.Xml.XmlElement root = doc.CreateElement("DockManager");
			doc.AppendChild(root);
			foreach (DockableControlPane pane in ControlPanes)
			{
				System.Xml.XmlElement e = doc.CreateElement("Pane");
				e.SetAttribute("Id", pane.Id.ToString());
				e.SetAttribute("Text", pane.Text ?? string.Empty);
				e.SetAttribute("Pinned", pane.Pinned ? "true" : "false");
				e.SetAttribute("FlyoutWidth", pane.FlyoutSize.Width.ToString());
				e.SetAttribute("FlyoutHeight", pane.FlyoutSize.Height.ToString());
				root.AppendChild(e);
			}
			// Written as UTF-16 text, as the layout is kept as a string by its callers.
			System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(stream, new System.Text.UnicodeEncoding(false, false));
			doc.Save(writer);
			writer.Flush();
		}

		/// <summary>Restores what SaveAsXML wrote, for the panes that exist (matched by position).</summary>
		public void LoadFromXML(System.IO.Stream stream)
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.Load(stream);
			int i = 0;
			foreach (System.Xml.XmlElement e in doc.DocumentElement.GetElementsByTagName("Pane"))
			{
				if (i >= ControlPanes.Count) break;
				DockableControlPane pane = ControlPanes[i++];
				pane.Text = e.GetAttribute("Text");
				pane.FlyoutSize = new Size(int.Parse(e.GetAttribute("FlyoutWidth")), int.Parse(e.GetAttribute("FlyoutHeight")));
				pane.Pinned = e.GetAttribute("Pinned") == "true";
			}
			Arrange();
		}
		public event ControlPaneEventHandler AfterHideFlyout;
		public event ControlPaneEventHandler BeforeShowFlyout;

		public Control HostControl
		{
			get { return host; }
			set
			{
				if (host != null) host.Resize -= OnHostResize;
				host = value;
				if (host != null) host.Resize += OnHostResize;
				Arrange();
			}
		}

		void ISupportInitialize.BeginInit() { initializing = true; }
		void ISupportInitialize.EndInit() { initializing = false; Arrange(); }

		private T Find<T>(Func<T, bool> match) where T : DockControlBase
		{
			if (host == null) return null;
			foreach (Control c in host.Controls)
				if (c is T && ((T) c).Owner == this && match((T) c)) return (T) c;
			return null;
		}

		private static DockStyle Side(DockedLocation location)
		{
			switch (location)
			{
				case DockedLocation.DockedLeft:		return DockStyle.Left;
				case DockedLocation.DockedTop:		return DockStyle.Top;
				case DockedLocation.DockedBottom:	return DockStyle.Bottom;
				case DockedLocation.DockedRight:	return DockStyle.Right;
				default:							return DockStyle.None;
			}
		}

		/// <summary>The window holding a pane's control (made when the designer did not place it in one).</summary>
		private DockableWindow WindowOf(DockableControlPane pane)
		{
			if (pane.Control == null) return null;
			DockableWindow window = pane.Control.Parent as DockableWindow;
			if (window == null)
			{
				window = new DockableWindow { Owner = this };
				window.Controls.Add(pane.Control);
			}
			window.Pane = pane;
			pane.Control.Dock = DockStyle.Fill;
			return window;
		}

		/// <summary>Puts pinned panes' windows in the docking area of their side and unpinned panes behind tabs.</summary>
		internal void Arrange()
		{
			if (initializing || host == null) return;
			AutoHideControl flyout = Find<AutoHideControl>(c => true);
			foreach (DockAreaPane area in DockAreas)
			{
				DockStyle side = Side(area.DockedLocation);
				WindowDockingArea docking = Find<WindowDockingArea>(c => c.Dock == side);
				if (docking == null && side != DockStyle.None)
				{
					docking = new WindowDockingArea { Owner = this, Dock = side, Width = 200, Height = 200 };
					host.Controls.Add(docking);
				}
				// Tab areas are only looked up here and never created. Tabs therefore appear only
				// when the host already holds an UnpinnedTabArea on this side, whereas the library
				// adds the tab areas itself.
				UnpinnedTabArea tabs = Find<UnpinnedTabArea>(c => c.Dock == side);
				ArrayList unpinned = new ArrayList();
				bool anyPinned = false;
				foreach (DockablePaneBase p in area.Panes)
				{
					DockableControlPane pane = p as DockableControlPane;
					DockableWindow window = pane == null ? null : WindowOf(pane);
					if (window == null) continue;
					if (pane.Pinned)
					{
						anyPinned = true;
						if (FlyoutPane == pane) FlyoutPane = null;
						if (window.Parent != docking) { if (window.Parent != null) window.Parent.Controls.Remove(window); docking.Controls.Add(window); }
						window.Dock = DockStyle.Fill;
						window.Visible = true;
					}
					else
					{
						unpinned.Add(pane);
						if (flyout == null) { flyout = new AutoHideControl { Owner = this, Visible = false }; host.Controls.Add(flyout); }
						if (window.Parent != flyout) { if (window.Parent != null) window.Parent.Controls.Remove(window); flyout.Controls.Add(window); }
						window.Dock = DockStyle.Fill;
						window.Visible = FlyoutPane == pane;
					}
				}
				if (docking != null) docking.Visible = anyPinned;
				if (tabs != null) tabs.SetPanes(unpinned);
			}
			if (flyout != null && FlyoutPane == null) flyout.Visible = false;
		}

		internal void ShowFlyout(DockableControlPane pane)
		{
			if (host == null || pane.Pinned) return;
			if (FlyoutPane != null && FlyoutPane != pane) FlyIn();
			if (BeforeShowFlyout != null) BeforeShowFlyout(this, new ControlPaneEventArgs(pane));
			FlyoutPane = pane;
			Arrange();
			AutoHideControl flyout = Find<AutoHideControl>(c => true);
			if (flyout == null) return;
			PlaceFlyout(flyout, pane);
			flyout.Visible = true;
			flyout.BringToFront();
		}

		private void PlaceFlyout(AutoHideControl flyout, DockableControlPane pane)
		{
			DockStyle side = Side(pane.DockAreaPane.DockedLocation);
			UnpinnedTabArea tabs = Find<UnpinnedTabArea>(c => c.Dock == side);
			Rectangle client = host.ClientRectangle;
			int width = Math.Max(pane.FlyoutSize.Width, pane.MinimumSize.Width) > 0 ? Math.Max(pane.FlyoutSize.Width, pane.MinimumSize.Width) : 200;
			int height = Math.Max(pane.FlyoutSize.Height, pane.MinimumSize.Height) > 0 ? Math.Max(pane.FlyoutSize.Height, pane.MinimumSize.Height) : 200;
			int tab = tabs == null ? 0 : (side == DockStyle.Left || side == DockStyle.Right ? tabs.Width : tabs.Height);
			int top = tabs != null && (side == DockStyle.Left || side == DockStyle.Right) ? tabs.Top : client.Top;
			int h = tabs != null && (side == DockStyle.Left || side == DockStyle.Right) ? tabs.Height : client.Height;
			switch (side)
			{
				case DockStyle.Left:	flyout.Bounds = new Rectangle(client.Left + tab, top, width, h); break;
				case DockStyle.Top:		flyout.Bounds = new Rectangle(client.Left, client.Top + tab, client.Width, height); break;
				case DockStyle.Bottom:	flyout.Bounds = new Rectangle(client.Left, client.Bottom - tab - height, client.Width, height); break;
				default:				flyout.Bounds = new Rectangle(client.Right - tab - width, top, width, h); break;
			}
		}

		/// <summary>Hides the pane that flew out.</summary>
		public void FlyIn()
		{
			DockableControlPane pane = FlyoutPane;
			if (pane == null) return;
			FlyoutPane = null;
			Arrange();
			if (AfterHideFlyout != null) AfterHideFlyout(this, new ControlPaneEventArgs(pane));
		}

		private void OnHostResize(object sender, EventArgs e)
		{
			AutoHideControl flyout = Find<AutoHideControl>(c => true);
			if (FlyoutPane != null && flyout != null) PlaceFlyout(flyout, FlyoutPane);
		}
	}
}

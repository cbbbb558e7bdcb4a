// Stand-in for UtilityLibrary.Wizards (WizardForm and its pages), which no registry serves: a control that shows
// one page at a time with a header, steps through its pages with Back/Next by the step the handlers choose, and
// raises Next, Back, Finish, Cancel and PageShown. Only the members VeltaLia.Core calls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace UtilityLibrary.Wizards
{
	/// <summary>One page of a wizard; its controls are the page's content.</summary>
	public class WizardPageBase : Panel
	{
		private string title = string.Empty, description = string.Empty;

		public WizardPageBase() { Visible = false; }

		public int Index { get; set; }
		public WizardForm WizardPageParent { get; set; }
		public bool FinishPage { get; set; }
		public bool WelcomePage { get; set; }

		public string Title { get { return title; } set { title = value ?? string.Empty; OnHeaderChanged(); } }
		public string Description { get { return description; } set { description = value ?? string.Empty; OnHeaderChanged(); } }

		/// <summary>Welcome and final pages draw their own header; other pages are shown under the wizard's.</summary>
		internal virtual bool FullPage { get { return WelcomePage; } }

		protected void OnHeaderChanged()
		{
			Invalidate();
			if (WizardPageParent != null) WizardPageParent.RefreshHeader(this);
		}
	}

	/// <summary>A page with a picture on the left and a large title, description and second description.</summary>
	public class WizardWelcomePage : WizardPageBase
	{
		private string description2 = string.Empty;

		public WizardWelcomePage()
		{
			WelcomePage = true;
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
		}

		public string Description2 { get { return description2; } set { description2 = value ?? string.Empty; Invalidate(); } }
		public Image HeaderImage { get; set; }
		public ImageList ImageList { get; set; }
		public int ImageIndex { get; set; } = -1;
		internal override bool FullPage { get { return true; } }

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			int left = 16;
			Image image = HeaderImage ?? (ImageList != null && ImageIndex >= 0 && ImageIndex < ImageList.Images.Count ? ImageList.Images[ImageIndex] : null);
			if (image != null)
			{
				g.DrawImage(image, 16, 16, image.Width, image.Height);
				left = 32 + image.Width;
			}
			int width = Math.Max(10, ClientSize.Width - left - 16);
			using (Font titleFont = new Font(Font.FontFamily, 14f, FontStyle.Bold))
			{
				Rectangle r = new Rectangle(left, 16, width, titleFont.Height * 2);
				TextRenderer.DrawText(g, Title, titleFont, r, ForeColor, TextFormatFlags.WordBreak);
				int y = r.Bottom + 8;
				Size size = TextRenderer.MeasureText(g, Description, Font, new Size(width, int.MaxValue), TextFormatFlags.WordBreak);
				TextRenderer.DrawText(g, Description, Font, new Rectangle(left, y, width, size.Height), ForeColor, TextFormatFlags.WordBreak);
				y += size.Height + 12;
				TextRenderer.DrawText(g, Description2, Font, new Rectangle(left, y, width, Math.Max(0, ClientSize.Height - y)), ForeColor, TextFormatFlags.WordBreak);
			}
		}
	}

	/// <summary>The last page; its Finish button ends the wizard.</summary>
	public class WizardFinalPage : WizardWelcomePage
	{
		public WizardFinalPage() { FinishPage = true; }
	}

	public class WizardPagesCollection : IEnumerable
	{
		private readonly ArrayList list = new ArrayList();
		private readonly WizardForm owner;
		internal WizardPagesCollection(WizardForm owner) { this.owner = owner; }

		public int Count { get { return list.Count; } }
		public WizardPageBase this[int index] { get { return (WizardPageBase) list[index]; } }

		public void Add(WizardPageBase page)
		{
			list.Add(page);
			owner.AttachPage(page);
		}

		public void AddRange(WizardPageBase[] pages) { foreach (WizardPageBase p in pages) Add(p); }
		public int IndexOf(WizardPageBase page) { return list.IndexOf(page); }
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}

	[DefaultEvent("Next")]
	public class WizardForm : UserControl
	{
		public delegate void WizardNextEventHandler(object sender, EventNextArgs e);
		public delegate void WizardCancelEventHandler(object sender, EventWizardCancelArgs e);

		/// <summary>The page being left (or shown) and the number of pages to move; 0 stays on the page.</summary>
		public class EventNextArgs : EventArgs
		{
			public EventNextArgs(WizardPageBase currentPage, int step)
			{
				CurrentPage = currentPage;
				Step = step;
			}

			public WizardPageBase CurrentPage { get; private set; }
			public int Step { get; set; }
		}

		public class EventWizardCancelArgs : CancelEventArgs
		{
			public EventWizardCancelArgs(WizardPageBase currentPage) { CurrentPage = currentPage; }
			public WizardPageBase CurrentPage { get; private set; }
		}

		private readonly Panel header = new Panel();
		private readonly Label headerTitle = new Label();
		private readonly Label headerDescription = new Label();
		private readonly Panel buttons = new Panel();
		private readonly Panel body = new Panel();
		private readonly Button btnBack = new Button(), btnNext = new Button(), btnFinish = new Button(), btnCancel = new Button();
		private int pageIndex = -1;

		public WizardForm()
		{
			Pages = new WizardPagesCollection(this);

			headerTitle.Font = new Font(Font, FontStyle.Bold);
			headerTitle.Dock = DockStyle.Top;
			headerTitle.Height = 20;
			headerTitle.Padding = new Padding(16, 4, 0, 0);
			headerDescription.Dock = DockStyle.Fill;
			headerDescription.Padding = new Padding(32, 2, 0, 0);
			header.Height = 64;
			header.Dock = DockStyle.Top;
			header.BackColor = SystemColors.Window;
			header.Controls.Add(headerDescription);
			header.Controls.Add(headerTitle);

			buttons.Height = 47;
			buttons.Dock = DockStyle.Bottom;
			foreach (Button b in new Button[] { btnCancel, btnFinish, btnNext, btnBack })
			{
				b.Size = new Size(75, 23);
				b.Anchor = AnchorStyles.Top | AnchorStyles.Right;
				buttons.Controls.Add(b);
			}
			btnBack.Text = "< &Back";
			btnNext.Text = "&Next >";
			btnFinish.Text = "&Finish";
			btnCancel.Text = "Cancel";
			btnBack.Click += delegate { Back_(); };
			btnNext.Click += delegate { Next_(); };
			btnFinish.Click += delegate { Finish_(); };
			btnCancel.Click += delegate { Cancel_(); };
			buttons.Resize += delegate { LayoutButtons(); };

			body.Dock = DockStyle.Fill;
			Controls.Add(body);
			Controls.Add(header);
			Controls.Add(buttons);
			LayoutButtons();
		}

		public WizardPagesCollection Pages { get; private set; }
		public bool ShowCancelConfirm { get; set; } = true;
		public string CancelConfirmText { get; set; } = "Are you sure you want to cancel?";

		public event WizardNextEventHandler Next;
		public event WizardNextEventHandler Back;
		public event WizardNextEventHandler Finish;
		public event WizardNextEventHandler PageShown;
		public event WizardCancelEventHandler Cancel;

		/// <summary>The index of the page shown.</summary>
		public int PageIndex
		{
			get { return pageIndex; }
			set
			{
				if (Pages.Count == 0) { pageIndex = value; return; }
				int index = Math.Max(0, Math.Min(value, Pages.Count - 1));
				ShowPage(index);
			}
		}

		public WizardPageBase CurrentPage { get { return pageIndex >= 0 && pageIndex < Pages.Count ? Pages[pageIndex] : null; } }

		internal void AttachPage(WizardPageBase page)
		{
			if (page.WizardPageParent == null) page.WizardPageParent = this;
			page.Visible = false;
			body.Controls.Add(page);
		}

		internal void RefreshHeader(WizardPageBase page)
		{
			if (page != CurrentPage) return;
			headerTitle.Text = page.Title;
			headerDescription.Text = page.Description;
		}

		/// <summary>A wizard starts at its first page (the index the designer stored is where it was last viewed).</summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (Pages.Count > 0) ShowPage(0, false);
		}

		/// <summary>Shows the page at index, hides the others, sets the header and buttons; raises PageShown.</summary>
		private void ShowPage(int index, bool raise = true)
		{
			pageIndex = index;
			WizardPageBase page = Pages[index];
			foreach (WizardPageBase p in Pages) if (p != page) p.Visible = false;
			header.Visible = !page.FullPage;
			page.Dock = DockStyle.Fill;
			page.Visible = true;
			page.BringToFront();
			RefreshHeader(page);
			btnBack.Enabled = index > 0;
			btnNext.Enabled = index < Pages.Count - 1 && !page.FinishPage;
			btnFinish.Enabled = page.FinishPage || index == Pages.Count - 1;
			if (raise && PageShown != null) PageShown(this, new EventNextArgs(page, 0));
			if (btnNext.Enabled) btnNext.Focus(); else if (btnFinish.Enabled) btnFinish.Focus();
		}

		private void Next_()
		{
			WizardPageBase page = CurrentPage;
			if (page == null) return;
			EventNextArgs args = new EventNextArgs(page, 1);
			if (Next != null) Next(this, args);
			if (args.Step != 0) ShowPage(Math.Max(0, Math.Min(pageIndex + args.Step, Pages.Count - 1)));
		}

		private void Back_()
		{
			WizardPageBase page = CurrentPage;
			if (page == null) return;
			EventNextArgs args = new EventNextArgs(page, 1);
			if (Back != null) Back(this, args);
			if (args.Step != 0) ShowPage(Math.Max(0, Math.Min(pageIndex - args.Step, Pages.Count - 1)));
		}

		private void Finish_()
		{
			if (Finish != null) Finish(this, new EventNextArgs(CurrentPage, 0));
			// The wizard's form ends with OK, as a dialog's OK button would end it.
			Form form = FindForm();
			if (form != null)
				form.DialogResult = DialogResult.OK;
		}

		private void Cancel_()
		{
			if (ShowCancelConfirm && MessageBox.Show(this, CancelConfirmText, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			if (Cancel != null) Cancel(this, new EventWizardCancelArgs(CurrentPage));
		}

		private void LayoutButtons()
		{
			int y = (buttons.Height - 23) / 2, right = buttons.ClientSize.Width - 12;
			btnCancel.Location = new Point(right - 75, y);
			btnFinish.Location = new Point(right - 75 - 87, y);
			btnNext.Location = new Point(right - 75 - 87 - 87, y);
			btnBack.Location = new Point(right - 75 - 87 - 87 - 75, y);
		}
	}
}

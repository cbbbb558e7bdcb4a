// Stand-in for UtilityLibrary.WinControls.ColorComboBox, which no registry serves: an owner-drawn combo box of the
// known colours, each shown with a swatch; setting Text to a colour name selects it. Only the members
// VeltaLia.Core calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UtilityLibrary.WinControls
{
	public class ColorComboBox : ComboBox
	{
		private bool showTransparent = true;

		public ColorComboBox()
		{
			DrawMode = DrawMode.OwnerDrawFixed;
			DropDownStyle = ComboBoxStyle.DropDownList;
			FillColors();
		}

		/// <summary>Whether Transparent is offered.</summary>
		public bool ShowTransparentColor
		{
			get { return showTransparent; }
			set { showTransparent = value; FillColors(); }
		}

		/// <summary>Kept for the designer; the look does not change.</summary>
		public bool ToolBarUse { get; set; }

		public Color SelectedColor
		{
			get { return SelectedItem == null ? Color.Empty : Color.FromName((string) SelectedItem); }
			set { Text = value.IsKnownColor ? value.ToKnownColor().ToString() : value.Name; }
		}

		private void FillColors()
		{
			string selected = SelectedItem as string;
			BeginUpdate();
			Items.Clear();
			foreach (KnownColor k in Enum.GetValues(typeof(KnownColor)))
			{
				Color c = Color.FromKnownColor(k);
				if (c.IsSystemColor) continue;
				if (k == KnownColor.Transparent && !showTransparent) continue;
				Items.Add(k.ToString());
			}
			EndUpdate();
			if (selected != null && Items.Contains(selected)) SelectedItem = selected;
		}

		/// <summary>Selects the colour of that name (a drop-down list otherwise ignores text that is set).</summary>
		public override string Text
		{
			get { return base.Text; }
			set
			{
				int i = value == null ? -1 : FindStringExact(value);
				if (i >= 0) SelectedIndex = i;
				else base.Text = value;
			}
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			e.DrawBackground();
			if (e.Index >= 0)
			{
				string name = (string) Items[e.Index];
				Rectangle swatch = new Rectangle(e.Bounds.X + 2, e.Bounds.Y + 2, 22, e.Bounds.Height - 4);
				using (Brush b = new SolidBrush(Color.FromName(name))) e.Graphics.FillRectangle(b, swatch);
				e.Graphics.DrawRectangle(Pens.Black, swatch);
				TextRenderer.DrawText(e.Graphics, name, e.Font, new Rectangle(swatch.Right + 4, e.Bounds.Y, e.Bounds.Width - swatch.Width - 6, e.Bounds.Height), e.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
			}
			e.DrawFocusRectangle();
			base.OnDrawItem(e);
		}
	}
}

// Stand-in for Infragistics.Win.UltraWinGrid.ExcelExport (UltraGridExcelExporter) and the grid's print document,
// which no registry serves. The exporter writes the grid's shown rows and columns as an XML spreadsheet
// (SpreadsheetML 2003), which spreadsheet programs open. Only the members VeltaLia.Core calls.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Xml;

namespace Infragistics.Win.UltraWinGrid.ExcelExport
{
	public class UltraGridExcelExporter
	{
		/// <summary>Rows a worksheet holds (the old format's limit).</summary>
		public const int MaxRows = 65536;

		public FileLimitBehaviour FileLimitBehaviour { get; set; }

		public void Export(UltraGrid grid, string fileName)
		{
			// Only the first band's visible columns and its top-level rows are written, as plain
			// typed values. The real exporter also writes child bands and the grid's formatting
			// and appearances.
			ArrayList columns = grid.DisplayLayout.Bands.Count > 0 ? grid.DisplayLayout.Bands[0].VisibleColumns() : new ArrayList();
			ArrayList rows = new ArrayList();
			foreach (UltraGridRow row in grid.Rows) if (!row.Hidden && !row.IsFilteredOut) rows.Add(row);
			if (rows.Count + 1 > MaxRows)
			{
				if (FileLimitBehaviour == FileLimitBehaviour.ThrowException) throw new InvalidOperationException("The grid has more rows than a worksheet holds.");
				rows.RemoveRange(MaxRows - 1, rows.Count - (MaxRows - 1));
			}
			XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
			const string ss = "urn:schemas-microsoft-com:office:spreadsheet";
			using (XmlWriter w = XmlWriter.Create(fileName, settings))
			{
				w.WriteStartDocument();
				w.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
				w.WriteStartElement("Workbook", ss);
				w.WriteAttributeString("xmlns", "ss", null, ss);
				w.WriteStartElement("Worksheet", ss);
				w.WriteAttributeString("Name", ss, "Sheet1");
				w.WriteStartElement("Table", ss);
				foreach (UltraGridColumn c in columns)
				{
					w.WriteStartElement("Column", ss);
					w.WriteAttributeString("Width", ss, (c.Width * 0.75).ToString(System.Globalization.CultureInfo.InvariantCulture));
					w.WriteEndElement();
				}
				w.WriteStartElement("Row", ss);
				foreach (UltraGridColumn c in columns) WriteCell(w, ss, c.Header.Caption);
				w.WriteEndElement();
				foreach (UltraGridRow row in rows)
				{
					w.WriteStartElement("Row", ss);
					foreach (UltraGridColumn c in columns) WriteCell(w, ss, row.Cells[c].Value);
					w.WriteEndElement();
				}
				w.WriteEndElement();
				w.WriteEndElement();
				w.WriteEndElement();
				w.WriteEndDocument();
			}
		}

		private static void WriteCell(XmlWriter w, string ss, object value)
		{
			w.WriteStartElement("Cell", ss);
			w.WriteStartElement("Data", ss);
			string type = "String", text;
			if (value == null || value is DBNull) text = string.Empty;
			else if (value is DateTime) { type = "DateTime"; text = ((DateTime) value).ToString("yyyy-MM-ddTHH:mm:ss.fff"); }
			else if (value is bool) { type = "Boolean"; text = (bool) value ? "1" : "0"; }
			else if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong || value is float || value is double || value is decimal)
			{ type = "Number"; text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture); }
			else text = value.ToString();
			w.WriteAttributeString("Type", ss, type);
			w.WriteString(text);
			w.WriteEndElement();
			w.WriteEndElement();
		}
	}
}

namespace Infragistics.Win.UltraWinGrid
{
	/// <summary>A page header or footer: left, centre and right text ("[Page #]" becomes the page number).</summary>
	public class PageSection
	{
		public string TextLeft { get; set; }
		public string TextCenter { get; set; }
		public string TextRight { get; set; }
		public Appearance Appearance { get; } = new Appearance();
		public int Height { get; set; }

		internal int Draw(Graphics g, Rectangle bounds, int page, Font baseFont, bool top)
		{
			if (string.IsNullOrEmpty(TextLeft) && string.IsNullOrEmpty(TextCenter) && string.IsNullOrEmpty(TextRight)) return 0;
			using (Font font = Appearance.HasFont ? Appearance.FontData.Apply(baseFont) : (Font) baseFont.Clone())
			{
				int height = Height > 0 ? Height : font.Height + 6;
				Rectangle r = new Rectangle(bounds.X, top ? bounds.Y : bounds.Bottom - height, bounds.Width, height);
				Color color = Appearance.ForeColor.IsEmpty ? Color.Black : Appearance.ForeColor;
				DrawText(g, TextLeft, font, color, r, StringAlignment.Near, page);
				DrawText(g, TextCenter, font, color, r, StringAlignment.Center, page);
				DrawText(g, TextRight, font, color, r, StringAlignment.Far, page);
				return height;
			}
		}

		private static void DrawText(Graphics g, string text, Font font, Color color, Rectangle r, StringAlignment align, int page)
		{
			if (string.IsNullOrEmpty(text)) return;
			using (StringFormat f = new StringFormat { Alignment = align, LineAlignment = StringAlignment.Center })
			using (Brush b = new SolidBrush(color))
				g.DrawString(text.Replace("[Page #]", page.ToString()), font, b, r, f);
		}
	}

	/// <summary>Prints a grid's shown rows with a header and footer on each page, scaling the columns to the page
	/// width when FitWidthToPages is 1.</summary>
	public class UltraGridPrintDocument : PrintDocument
	{
		private int nextRow, page;
		private ArrayList rows, columns;

		public UltraGrid Grid { get; set; }
		/// <summary>
		/// Only the value 1 has an effect in this stub: the columns shrink to the margin width. Any
		/// other value prints the columns at full width, so columns past the right margin are cut
		/// off. The real document instead spreads the grid over that many pages wide.
		/// </summary>
		public int FitWidthToPages { get; set; }
		public PageSection Header { get; } = new PageSection();
		public PageSection Footer { get; } = new PageSection();

		protected override void OnBeginPrint(PrintEventArgs e)
		{
			base.OnBeginPrint(e);
			nextRow = 0;
			page = 0;
			rows = new ArrayList();
			// Like the exporter, this prints only the first band's rows and columns and leaves
			// child rows out, unlike the real grid's printing.
			columns = Grid.DisplayLayout.Bands.Count > 0 ? Grid.DisplayLayout.Bands[0].VisibleColumns() : new ArrayList();
			foreach (UltraGridRow row in Grid.Rows) if (!row.Hidden && !row.IsFilteredOut) rows.Add(row);
		}

		protected override void OnPrintPage(PrintPageEventArgs e)
		{
			base.OnPrintPage(e);
			page++;
			Graphics g = e.Graphics;
			Rectangle bounds = e.MarginBounds;
			Font font = Grid.Font;
			int top = bounds.Y + Header.Draw(g, bounds, page, font, true);
			int bottom = bounds.Bottom - Footer.Draw(g, bounds, page, font, false);
			int total = 0;
			foreach (UltraGridColumn c in columns) total += c.Width;
			float scale = FitWidthToPages == 1 && total > bounds.Width ? bounds.Width / (float) total : 1f;
			int rowHeight = font.Height + 4;
			int y = top;
			DrawRow(g, bounds.X, y, rowHeight, scale, null, font, true);
			y += rowHeight;
			while (nextRow < rows.Count && y + rowHeight <= bottom)
			{
				DrawRow(g, bounds.X, y, rowHeight, scale, (UltraGridRow) rows[nextRow++], font, false);
				y += rowHeight;
			}
			e.HasMorePages = nextRow < rows.Count;
		}

		private void DrawRow(Graphics g, int x, int y, int height, float scale, UltraGridRow row, Font font, bool header)
		{
			using (StringFormat f = new StringFormat { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap })
			using (Font bold = new Font(font, FontStyle.Bold))
			{
				float left = x;
				foreach (UltraGridColumn c in columns)
				{
					RectangleF r = new RectangleF(left, y, c.Width * scale, height);
					string text = header ? c.Header.Caption : row.Cells[c].Text;
					g.DrawRectangle(Pens.Gray, r.X, r.Y, r.Width, r.Height);
					g.DrawString(text, header ? bold : font, Brushes.Black, RectangleF.Inflate(r, -2, 0), f);
					left += r.Width;
				}
			}
		}
	}
}

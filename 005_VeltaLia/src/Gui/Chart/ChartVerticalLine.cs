/*
 * Represents a vertical line as an extended line whose start and end share one bar or one time,
 * with both Y values at 0.0. It supplies a default blue pen, its display name and a single
 * bars-ago accessor mapped onto the start anchor.
 */
namespace VeltaLia.Gui.Chart
{
    using VeltaLia.Cbi;
    using VeltaLia.Gui;
    using System;
    using System.Drawing;
    using System.Xml.Serialization;

    public class ChartVerticalLine : ChartExtendedLine, IDrawObject, IVerticalLine
    {
        /// <summary>
        /// Disposes the pen already held from the base before replacing it with a blue one.
        /// </summary>
        public ChartVerticalLine()
        {
            this.drawTypeInt = DrawType.VerticalLine;
            this.Pen.Dispose();
            this.Pen = new Pen(Color.FromKnownColor(KnownColor.Blue));
            base.type = ChartLine.Type.VerticalLine;
        }

        public ChartVerticalLine(int panel, bool autoScale, Pen pen, int bar) : base(panel, autoScale, pen, bar, 0.0, bar, 0.0)
        {
            this.drawTypeInt = DrawType.VerticalLine;
            base.type = ChartLine.Type.VerticalLine;
        }

        public ChartVerticalLine(int panel, bool autoScale, Pen pen, DateTime time) : base(panel, autoScale, pen, time, 0.0, time, 0.0)
        {
            this.drawTypeInt = DrawType.VerticalLine;
            base.type = ChartLine.Type.VerticalLine;
        }

        /// <summary>
        /// The copy is rebuilt from Time alone, so it always has a time-based anchor, and it shares
        /// the script owner, lock state and tag.
        /// </summary>
        public override object Clone()
        {
            return new ChartVerticalLine(this.Panel, this.AutoScale, VeltaLia.Gui.Globals.Clone(this.Pen), this.Time) { AttachedTo = this.AttachedTo, drawnByScript=this.drawnByScript,Locked=this.Locked,Tag=this.Tag};
        }

        /// <summary>
        /// Forwards to StartBarsAgo, since the start and end anchors share one bar.
        /// </summary>
        [XmlIgnore]
        public int BarsAgo
        {
            get
            {
                return this.StartBarsAgo;
            }
            set
            {
                this.StartBarsAgo = value;
            }
        }

        internal override string Name
        {
            get
            {
                return "Vertical Line";
            }
        }

        public override string ToString()
        {
            return string.Format("Name='{0}' Time='{1}' StartBar='{2}'", this.Name, this.Time, this.StartBar);
        }
    }
}

/*
 * Supplies strategy-side pieces used by the property grid and by order simulation. Two
 * TypeConverters feed pick lists: one offers the display texts of all bars on the current chart,
 * and the other maps fill-type classes to and from their display names and lists a fresh instance
 * of each. Bracket holds per-entry quantity, stop, target and break-even settings, clamps numbers
 * to zero or more and remembers the first nonzero stop and target. BracketCollection stores
 * brackets and prints them. FillType is the base for fill simulation: it reads next-bar prices and
 * slippage from its assigned strategy and is run through an internal wrapper that switches the
 * bars context and logs failures.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using System.Timers;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.Design;
#endregion

namespace VeltaLia.Strategy
{
    #region BarsDisplayTextConverter
    /// <summary>
    /// Offers the display text of every bars series on every panel of the chart held in
    /// ListEditorControl.currentChartControl as the grid's choices. It reads that static reference
    /// on each call, so the reference must point at a chart before the list opens.
    /// </summary>
    internal class BarsDisplayTextConverter : TypeConverter
    {
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // With no descriptor context, returning null tells the grid that no standard values
            // exist.
            if (context == null)
                return null;

            ArrayList types = new ArrayList();
            // No de-duplication is done, so the same display text from two series appears twice in
            // the list.
            foreach (VeltaLia.Gui.Chart.ChartPanel panel in VeltaLia.Gui.Design.ListEditorControl.currentChartControl.Panels)
                foreach (VeltaLia.Data.Bars bars in panel.barsArray)
                    types.Add(bars.DisplayText);
            return new StandardValuesCollection(types);
        }

        /// <summary>
        /// Exclusive means the user can only pick from the list and cannot type free text.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        { return true; }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        { return true; }
    }
    #endregion

    #region Bracket

    /// <summary>
    /// An atm strategy bracket controls parameters used for an order entry when used within an atm strategy 
    /// instance
    /// </summary>
    public class Bracket : ICloneable
    {
            #region Properties
            public double AutoBreakEvenPlus
            {
                get { return autoBreakEvenPlus; }
                set { autoBreakEvenPlus = value; }
            }

            public double AutoBreakEvenProfitTrigger
            {
                get { return autoBreakEvenProfitTrigger; }
                set { autoBreakEvenProfitTrigger = value; }
            }

            public AutoTrailStepCollection AutoTrailSteps
            {
            get { return autoTrailSteps; }
            }

            /// <summary>
            /// XmlIgnore keeps the owning strategy out of XML, and Clone leaves this link null on
            /// the copy.
            /// </summary>
            [XmlIgnore]
            public AtmStrategy AtmStrategy
            {
                get { return strategy; }
                set { strategy = value; }
            }

            /// <summary>
            /// The StopLoss setter fills this on first nonzero use. It can also be set directly,
            /// and setting it back to 0 lets the next StopLoss value replace it.
            /// </summary>
            [XmlIgnore]
            public double OriginalStopLoss
            {
                get { return originalStopLoss; }
                set { originalStopLoss = value; }
            }

            [XmlIgnore]
            public double OriginalTarget
            {
                get { return originalTarget; }
                set { originalTarget = value; }
            }

            /// <summary>
            /// Quantity and VolumeTrigger clamp negatives to 0, so setting -3 stores 0.
            /// </summary>
            public int Quantity
            {
            get { return quantity; }
            set { quantity = Math.Max(0, value); }
            }

            public double StopLoss
            {
                get { return stopLoss; }
                set 
                {
                    // Negative stops clamp to 0, and the first nonzero value is also copied to
                    // OriginalStopLoss. For example, setting 8 on a new bracket stores 8 in both,
                    // and a later 12 changes only StopLoss. Setting -5 first stores 0 and leaves
                    // the original unset until a positive value arrives.
                    stopLoss = Math.Max(0, value);
                    if (OriginalStopLoss == 0)
                            OriginalStopLoss = stopLoss;
                }
            }

            public string StopStrategyName
            {
                get { return stopStrategyName; }
                set { stopStrategyName = value; }
            }

            public double Target
            {
                get { return target; }
                set 
                {
                    // Works like StopLoss: the target clamps at 0, and its first nonzero value
                    // becomes OriginalTarget while that is still 0.
                    target = Math.Max(0, value);
                    if (OriginalTarget == 0)
                            OriginalTarget = target;
                }
            }

            public int VolumeTrigger
            {
                get { return volumeTrigger; }
                set { volumeTrigger = Math.Max(0, value); }
            }
            #endregion

            #region Variables
            private double					autoBreakEvenPlus;
            private double					autoBreakEvenProfitTrigger;
            private double					originalStopLoss;
            private double					originalTarget;
            private AutoTrailStepCollection autoTrailSteps				= new AutoTrailStepCollection();
            private int						quantity;
            private AtmStrategy				strategy;
            private double					stopLoss;
            private string					stopStrategyName			= string.Empty;									
            private double					target;
            private int						volumeTrigger;
            #endregion

            #region Constructor
            public Bracket()
            {}

            /// <summary>
            /// Goes through the setters, so negative inputs clamp to 0, and a nonzero stop and
            /// target also seed their original values.
            /// </summary>
            public Bracket(int quantity, double stopLoss, double target)
            {
                Quantity = quantity;
                StopLoss = stopLoss;
                Target = target;
            }
            #endregion

            #region ICloneable
            public object Clone()
            {
                Bracket clone = new Bracket();
                clone.AutoBreakEvenPlus = AutoBreakEvenPlus;
                clone.AutoBreakEvenProfitTrigger = AutoBreakEvenProfitTrigger;
                // Originals are copied before StopLoss and Target so those setters see a nonzero
                // original and leave it alone. If the source's original is 0, the clone's original
                // takes the current stop or target instead.
                clone.OriginalStopLoss = OriginalStopLoss;
                clone.OriginalTarget = OriginalTarget;
                clone.Quantity = Quantity;
                clone.StopLoss = StopLoss;
                clone.StopStrategyName = StopStrategyName;
                clone.Target = Target;
                clone.VolumeTrigger = VolumeTrigger;
                // Each step is cloned into the copy's own collection, so editing the clone's trail
                // steps does not touch the source.
                foreach (AutoTrailStep step in AutoTrailSteps)
                    clone.AutoTrailSteps.Add((AutoTrailStep)step.Clone());
                return clone;
            }
            #endregion
        }
    #endregion
    #region BracketCollection
    /// <summary>
    /// Used internally with an AtmStrategy instance for managing a set of brackets
    /// </summary>
    public class BracketCollection : NTCollection
    {
        #region Methods
        public void Add(Bracket bracket)
        {
            this.List.Add(bracket);
        }

        /// <summary>
        /// Contains and IndexOf go through the IList view of the base collection. Bracket does not
        /// override Equals, so matching is by reference, and a clone of a stored bracket is not
        /// found.
        /// </summary>
        public bool Contains(Bracket value)
        {
            return ((IList)this).Contains(value);
        }

        public void CopyTo(Bracket[] array, int index)
        {
            ((ICollection)this).CopyTo(array, index);
        }

        public int IndexOf(Bracket value)
        {
            return ((IList)this).IndexOf(value);
        }

        public void Remove(Bracket bracket)
        {
            this.List.Remove(bracket);
        }

        public override string ToString()
        {
                // Each bracket's fields get its index as a suffix and are separated by spaces. For
                // example, two brackets give "AutoBreakEvenPlus0=0 … VolumeTrigger0=0
                // AutoBreakEvenPlus1=0 …". An empty collection yields an empty string, and
                // originals and trail steps are not printed.
                string s = "";
                for (int i = 0; i < Count; i++)
                {
                    s += 
                          (i == 0 ? string.Empty : " ") + 
                          "AutoBreakEvenPlus"			+ i + "=" + this[i].AutoBreakEvenPlus
                        + " AutoBreakEvenProfitTrigger" + i + "=" + this[i].AutoBreakEvenProfitTrigger
                        + " Quantity"					+ i + "=" + this[i].Quantity
                        + " StopLoss"					+ i + "=" + this[i].StopLoss
                        + " StopStrategyName"			+ i + "='" + this[i].StopStrategyName + "'"
                        + " Target"						+ i + "=" + this[i].Target
                        + " VolumeTrigger"				+ i + "=" + this[i].VolumeTrigger;
                }
                return s;
            }
        #endregion

        #region Properties
        public Bracket this[int index]
        {
            // Read-only indexer that casts the stored item, so an item of another type in the
            // underlying list throws InvalidCastException here.
            get { return (Bracket)List[index]; }
        }
        #endregion
    }
    #endregion
    #region Fill Type Abstract base type

    #region FillType abstract base type
    /// <summary>
    /// Strategy fill simulation types. All fill types must derive from this type. This is an advanced concept.
    /// </summary>
    /// <seealso cref="VeltaLia.Strategy.StrategyBase.BacktestFillStyle"/> 
    public abstract class FillType
    {
        #region Properties
        /// <summary>
        /// Gets or sets the fill price (for filling open market orders).
        /// </summary>
        /// <value><c>double</c></value>
        public double FillPrice
        {
            // Every property here reads or writes the assigned strategy, so Strategy must be set
            // before any of them is used.
            get { return strategy.fillPrice; }
            set { strategy.fillPrice = value; }
        }

        /// <summary>
        /// Gets the next bar's closing value.
        /// </summary>
        /// <value><c>double</c></value>
        protected double NextClose
        {
            get { return strategy.NextClose; }
        }

        /// <summary>
        /// Gets the next bar's high value.
        /// </summary>
        /// <value><c>double</c></value>
        protected double NextHigh
        {
            get { return strategy.NextHigh; }
        }

        /// <summary>
        /// Gets the next bar's low value.
        /// </summary>
        /// <value><c>double</c></value>
        protected double NextLow
        {
            get { return strategy.NextLow; }
        }

        /// <summary>
        /// Gets the next bar's opening value.
        /// </summary>
        /// <value><c>double</c></value>
        protected double NextOpen
        {
            get { return strategy.NextOpen; }
        }

        /// <summary>
        /// Gets the simulated slippage value  based on the strategy's Slippage property.
        /// </summary>
        /// <value><c>double</c></value>
        public double SlippagePoints
        {
            // Slippage in ticks times tick size gives a price distance; for example, 2 ticks at a
            // tick size of 0.25 yields 0.5.
            get { return strategy.Slippage * strategy.TickSize; }
        }

        /// <summary>
        /// Gets or sets the strategy object to which the fill type is associated with.
        /// </summary>
        /// <value><c>StrategyBase</c></value>
        public StrategyBase Strategy
        {
            get { return strategy; }
            set { this.strategy = value; }
        }
        #endregion

        #region Variables
        private StrategyBase strategy;
        #endregion

        #region Public Methods
        /// <summary>
        /// This is the routine you will need to implement for all fill type classes. This is an advanced concept.
        /// </summary>
        /// <param name="order">The order for which to calculate the fill type</param>
        public abstract void Fill(Order order);
        #endregion

        #region Internal Methods
        /// <summary>
        /// The strategy parameter shadows the field. The context switch and the error flag apply to
        /// the passed object, while the properties used inside Fill(order) read the field.
        /// </summary>
        internal void Fill(StrategyBase strategy, Order order)
        {
            // Temporarily set the barsInProgress series context to the active Order's series
            int barsInProgress = strategy.barsInProgress;
            // Code run inside Fill(order) that reads barsInProgress on this strategy sees the
            // order's target series instead of the one being processed.
            strategy.barsInProgress = order.targetBarsInProgress;
            try { Fill(order); }
            catch (Exception ex)
            {
                strategy.hadException = true;
                strategy.LogAndPrint("Error on calling 'Fill' method for fill type class '" + GetType().Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy);
            }
            // Revert to the original barsInProgress context
            strategy.barsInProgress = barsInProgress;
        }
        #endregion

        #region Internal Comparer
        #region Comparer private class
        internal class Comparer : IComparer
        {
            /// <summary>
            /// Orders by class name through String.CompareTo, which is culture-sensitive; an
            /// argument that is not a FillType throws InvalidCastException on the cast.
            /// </summary>
            public int Compare(Object x, Object y)
            { return ((FillType)x).GetType().Name.CompareTo(((FillType)y).GetType().Name); }
        }
        #endregion
        #endregion
    }
    #endregion

    #region FillTypeConverter
    /// <summary>
    /// Lets the grid show a fill type as text and turn chosen text back into a new FillType
    /// instance. It matches on DisplayNameAttribute.Name when the type has one and on the class
    /// name otherwise.
    /// </summary>
    internal class FillTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            else
                return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
        {
            // Reports support for any FillType subclass as a target type, while ConvertTo returns
            // a name string for FillType values whatever destType is.
            if (destType.IsSubclassOf(typeof(FillType)))
                return true;
            else
                return base.CanConvertTo(context, destType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // The first matching type wins, and each match creates a new instance, which needs
                // a parameterless constructor. A type with a display name is matched only by that
                // name, so its class name is not accepted.
                foreach (Type type in Globals.Assemblies.GetTypes(typeof(FillType)))
                {
                    if (type.GetCustomAttributes(typeof(VeltaLia.Gui.Design.DisplayNameAttribute), false).Length > 0)
                    {
                        if (((VeltaLia.Gui.Design.DisplayNameAttribute)(type.GetCustomAttributes(typeof(VeltaLia.Gui.Design.DisplayNameAttribute), false)[0])).Name == (string)value)
                            return type.Assembly.CreateInstance(type.FullName);
                    }
                    else if (type.Name == (string)value)
                        return type.Assembly.CreateInstance(type.FullName);
                }
            }
            // Unmatched strings and non-string values go to the base TypeConverter, which throws
            // NotSupportedException for them.
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
        {
            // A null value, or one that is not a FillType subclass, falls through to the base
            // conversion.
            if (value != null && value.GetType().IsSubclassOf(typeof(FillType)))
            {
                if (value.GetType().GetCustomAttributes(typeof(VeltaLia.Gui.Design.DisplayNameAttribute), false).Length > 0)
                    return ((VeltaLia.Gui.Design.DisplayNameAttribute)(value.GetType().GetCustomAttributes(typeof(VeltaLia.Gui.Design.DisplayNameAttribute), false)[0])).Name;
                else
                    return value.GetType().Name;
            }
            return base.ConvertTo(context, culture, value, destType);
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (context == null) return null;
            // Every call creates a fresh instance of each fill type, so the listed values are
            // never the object already assigned to a strategy, and an exception from any
            // constructor propagates out of this method.
            ArrayList types = new ArrayList();
            // Sort the fill types by type name to show up in the property grid
            foreach (Type type in Globals.Assemblies.GetTypes(typeof(FillType)))
                types.Add(type.Assembly.CreateInstance(type.FullName));
            // The sort uses class names, not the display names that ConvertTo shows, so a type
            // with a display name is placed by its class name.
            types.Sort(new FillType.Comparer());
            return new StandardValuesCollection(types);
        }

        /// <summary>
        /// Exclusive, so only the offered fill types can be chosen in the grid.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        { return true; }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        { return true; }
    }
    #endregion
    #endregion
}

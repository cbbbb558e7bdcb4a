#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Commission settings of the program.
	/// </summary>
	public static class Commission
	{
		private static int applyCommissionToProfitLoss = -1;	// -1 unknown, 0 false, 1 true

		/// <summary>
		/// Whether profit and loss figures are net of commission (Config.xml
		/// Options/ApplyCommissionToProfitLoss, on by default).
		/// </summary>
		public static bool ApplyCommissionToProfitLoss
		{
			get
			{
				if (applyCommissionToProfitLoss == -1)
					try
					{
						applyCommissionToProfitLoss = (bool) new ConfigDeserializer(new string[] { "Options", "ApplyCommissionToProfitLoss" }, typeof(bool)).Deserialize() ? 1 : 0;
					}
					catch
					{
						applyCommissionToProfitLoss = 1;
					}
				return applyCommissionToProfitLoss == 1;
			}
			set { applyCommissionToProfitLoss = value ? 1 : 0; }
		}
	}

	/// <summary>
	/// One commission level: from the given number of units per execution on, a fixed amount
	/// per execution plus an amount per unit.
	/// </summary>
	public class CommissionItem
	{
		private double	perExecution;
		private double	perUnit;
		private int		units;

		public double PerExecution	{ get { return perExecution; }	set { perExecution = value; } }
		public double PerUnit		{ get { return perUnit; }		set { perUnit = value; } }
		public int Units			{ get { return units; }			set { units = Math.Max(0, value); } }

		public override string ToString()
		{
			return "From " + units + " units: " + perExecution + " + " + perUnit + " per unit";
		}
	}

	/// <summary>
	/// Commission levels; the level with the most units not above the quantity applies.
	/// </summary>
	public class CommissionItemCollection : NTCollection
	{
		public void Add(CommissionItem item)
		{
			List.Add(item);
		}

		public double GetCommission(int units)
		{
			CommissionItem level = null;
			foreach (CommissionItem item in List)
				if (item.Units <= units && (level == null || item.Units > level.Units))
					level = item;
			return level == null ? 0 : level.PerExecution + level.PerUnit * units;
		}

		public CommissionItem this[int index]
		{
			get { return (CommissionItem) List[index]; }
		}
	}

	/// <summary>
	/// Commission of one provider: its levels and minimum, or the global table of the
	/// instrument type (UseGlobals).
	/// </summary>
	[TypeConverter(typeof(Gui.ProviderCommissionConverter))]
	public class ProviderCommission : ICloneable
	{
		private CommissionItemCollection	commissionItems	= new CommissionItemCollection();
		private double						min;
		private Provider					provider		= Provider.Unknown;
		private bool						useGlobals		= true;

		public ProviderCommission()
		{}

		public ProviderCommission(Provider provider)
		{
			this.provider = provider;
		}

		public CommissionItemCollection CommissionItems	{ get { return commissionItems; }	set { commissionItems = value; } }
		public double Min								{ get { return min; }				set { min = Math.Max(0, value); } }
		public Provider Provider						{ get { return provider; }			set { provider = value; } }
		public bool UseGlobals							{ get { return useGlobals; }		set { useGlobals = value; } }

		public object Clone()
		{
			ProviderCommission clone = new ProviderCommission(provider);
			clone.min			= min;
			clone.useGlobals	= useGlobals;
			foreach (CommissionItem item in commissionItems)
				clone.commissionItems.Add(item);
			return clone;
		}

		public override string ToString()
		{
			return useGlobals ? "Global" : (commissionItems.Count == 0 ? "No commission" : commissionItems.Count + " levels") + (min > 0 ? ", min " + min : string.Empty);
		}
	}

	/// <summary>
	/// Commissions of an instrument (type) by provider; a provider without an entry gets a new
	/// one.
	/// </summary>
	public class InstrumentTypeCommission : ICloneable
	{
		private ProviderCommission[] providerCommissions = new ProviderCommission[0];

		public ProviderCommission[] ProviderCommissions
		{
			get { return providerCommissions; }
			set { providerCommissions = value; }
		}

		public ProviderCommission this[Provider provider]
		{
			get
			{
				lock (this)
				{
					foreach (ProviderCommission providerCommission in providerCommissions)
						if (providerCommission.Provider == provider)
							return providerCommission;

					ProviderCommission[] newProviderCommissions = new ProviderCommission[providerCommissions.Length + 1];
					providerCommissions.CopyTo(newProviderCommissions, 0);
					newProviderCommissions[providerCommissions.Length] = new ProviderCommission(provider);
					providerCommissions = newProviderCommissions;
					return newProviderCommissions[providerCommissions.Length - 1];
				}
			}
		}

		public object Clone()
		{
			InstrumentTypeCommission clone = new InstrumentTypeCommission();
			clone.providerCommissions = new ProviderCommission[providerCommissions.Length];
			for (int i = 0; i < providerCommissions.Length; i++)
				clone.providerCommissions[i] = (ProviderCommission) providerCommissions[i].Clone();
			return clone;
		}
	}

	/// <summary>
	/// The global commission table (Globals.Commission) by instrument type.
	/// </summary>
	public class InstrumentTypeCommissionDictionary
	{
		private Hashtable commissions = new Hashtable();

		public InstrumentTypeCommission this[InstrumentType instrumentType]
		{
			get
			{
				lock (commissions)
				{
					if (commissions[instrumentType] == null)
						commissions[instrumentType] = new InstrumentTypeCommission();
					return (InstrumentTypeCommission) commissions[instrumentType];
				}
			}
		}
	}
}

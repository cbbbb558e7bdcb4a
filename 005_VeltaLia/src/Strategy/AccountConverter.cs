/*
 * Lets a property grid show a strategy's account as a drop-down of account names. Name text is
 * turned into the matching Account from Globals.Accounts, and an Account is shown by its Name. The
 * choices offered are a snapshot of that collection.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Property grid choices for a strategy's account: the accounts of the connections, by name.
	/// </summary>
	internal class AccountConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// A string that names no known account, or a value that is not a string, falls through
			// to the base converter, which throws for values it cannot convert.
			Account account = value is string ? Globals.Accounts.FindByName((string) value) : null;
			return account != null ? account : base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is Account)
				return ((Account) value).Name;
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// Copies the accounts while holding the collection's lock, so the list handed to the
			// grid cannot change during the copy.
			lock (Globals.Accounts)
				return new StandardValuesCollection(new ArrayList(Globals.Accounts));
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			// Exclusive means only the listed accounts can be picked; free text is not accepted.
			return true;
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
	}
}

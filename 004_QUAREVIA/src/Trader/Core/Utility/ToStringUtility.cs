using System;
using System.Globalization;
using System.Text;
using System.Collections;

namespace QUAREVIA.Trader.Core.Utility
{
	/// <summary>
	/// Provides a universal way to localize the ToString() method call of our classes.
	/// </summary>
	public sealed class ToStringUtility
	{
		/// <summary>
		/// One builder serves the whole dump. Fields are appended in call order and closed by
		/// ToString.
		/// </summary>
		private readonly StringBuilder _builder = new StringBuilder();

		private static readonly String STRING_BEGIN = "<";
		private static readonly String STRING_END = ">";
		private static readonly String NAME_SEPARATOR = ":";
		private static readonly String FIELD_VALUE_SEPARATOR = "=";
		private static readonly String FIELD_SEPARATOR = ",";
		private static readonly String ARRAY_BEGINNING = "[";
		private static readonly String ARRAY_SEPARATOR = ",";
		private static readonly String ARRAY_ENDING = "]";
		private static readonly String DICTIONARY_BEGINNING = "{";
		private static readonly String DICTIONARY_ENDING = "}";
		private static readonly String ENTRY_SEPARATOR = ":";

		/// <summary>
		/// Initializes a new instance of <see cref="ToStringUtility"/>.
		/// </summary>
		/// <param name="type">Class type.</param>
		public ToStringUtility(Type type)
		{
			if (type == null)
			{
				// A null type gives the prefix "<unknown:".
				appendStart("unknown");
				return;
			}

			appendStart(type.Name);
		}

		/// <summary>
		/// Appends the string representation of the base class.
		/// </summary>
		/// <param name="val">The string that was created by the ToString() method of the base class.</param>
		/// <returns>ToStringUtility instance.</returns>
		public ToStringUtility AppendBase(String val)
		{
			// Wrapping the base text in a StringBuilder keeps it unquoted, because plain String
			// values get quotes.
			appendField("base", new StringBuilder(val));
			return this;
		}

		/// <summary>
		/// Appends the string representation the specified field.
		/// </summary>
		/// <param name="fieldname">Field name.</param>
		/// <param name="val">Field value.</param>
		/// <returns>ToStringUtility instance.</returns>
		public ToStringUtility Append(String fieldname, Object val)
		{
			appendField(fieldname, val);
			return this;
		}

		/// <summary>
		/// Returns the string representation of the current instance.
		/// </summary>
		/// <returns>The string representation of the current instance.</returns>
		public override String ToString()
		{
			return appendEnd().ToString();
		}

		/// <summary>
		/// Appends the strart of string representation.
		/// </summary>
		/// <param name="typeName">Name of the type.</param>
		private void appendStart(String typeName)
		{
			_builder.Append(STRING_BEGIN).Append(typeName).Append(NAME_SEPARATOR);
		}

		/// <summary>
		/// Appends the field of string representation.
		/// </summary>
		/// <param name="fieldname">Field name.</param>
		/// <param name="val">Value of field.</param>
		private void appendField(String fieldname, Object val)
		{
			// A null field name writes the value without a "name=" prefix.
			if (fieldname != null)
			{
				_builder.Append(fieldname).Append(FIELD_VALUE_SEPARATOR);
			}

			appendObject(val).Append(FIELD_SEPARATOR);
		}

		/// <summary>
		/// Appends the string representation of the objects value.
		/// </summary>
		/// <param name="obj">Object.</param>
		/// <returns>Returns StringBuilder object of string representation.</returns>
		private StringBuilder appendObject(Object obj)
		{
			if (obj == null)
			{
				return _builder.Append("null");
			}

			// String is IEnumerable, so this test must come before the enumerable branch or
			// strings would print as character lists.
			if (obj is String)
			{
				return _builder.Append('"').Append(obj).Append('"');
			}

			if (obj is Char)
			{
				return _builder.Append('\'').Append(obj).Append('\'');
			}

			if (obj is DateTime)
			{
				// Invariant culture keeps the output the same on every locale.
				return _builder.Append(((DateTime)obj).ToString(CultureInfo.InvariantCulture));
			}

			if (obj is Decimal)
			{
				return _builder.Append(((Decimal)obj).ToString(CultureInfo.InvariantCulture));
			}

			if (obj is Double)
			{
				return _builder.Append(((Double)obj).ToString(CultureInfo.InvariantCulture));
			}

			// IDictionary is also IEnumerable, so it must be tested first to get key:value output.
			if (obj is IDictionary)
			{
				return appendDictionary((IDictionary)obj);
			}

			if (obj is IEnumerable)
			{
				return appendEnumerable((IEnumerable)obj);
			}

			return _builder.Append(obj);
		}

		/// <summary>
		/// Appends a new line to the string representation for a dictionary.
		/// </summary>
		/// <param name="dictionary">The dictionary.</param>
		/// <returns>The string representation of the dictionary.</returns>
		private StringBuilder appendDictionary(IDictionary dictionary)
		{
			_builder.Append(DICTIONARY_BEGINNING);
			foreach (DictionaryEntry entry in dictionary)
			{
				// Each entry is written as key:value and followed by a separator; the last
				// separator is removed afterwards.
				appendDictionaryEntry(entry).Append(ARRAY_SEPARATOR);
			}

			// An empty dictionary gives "{}" because no separator was written.
			removeSeparator(ARRAY_SEPARATOR);
			return _builder.Append(DICTIONARY_ENDING);
		}

		/// <summary>
		/// Appends a new line to the string representation for a dictionary.
		/// </summary>
		/// <param name="entry">Entry.</param>
		/// <returns></returns>
		private StringBuilder appendDictionaryEntry(DictionaryEntry entry)
		{
			appendObject(entry.Key);
			_builder.Append(ENTRY_SEPARATOR);

			return appendObject(entry.Value);
		}

		/// <summary>
		/// Appends a new line to the string representation for an enumerable.
		/// </summary>
		/// <param name="enumerable">The enumerable.</param>
		/// <returns>The string representation of the enumerable.</returns>
		private StringBuilder appendEnumerable(IEnumerable enumerable)
		{
			_builder.Append(ARRAY_BEGINNING);
			foreach (var obj in enumerable)
			{
				appendObject(obj).Append(ARRAY_SEPARATOR);
			}

			// An empty sequence gives "[]". Otherwise only the last trailing comma is removed.
			removeSeparator(ARRAY_SEPARATOR);
			return _builder.Append(ARRAY_ENDING);
		}

		/// <summary>
		/// Appends the end of string representation.
		/// </summary>
		/// <returns>StringBuilder with string representation of the object.</returns>
		private StringBuilder appendEnd()
		{
			// With no fields only the name separator trails, e.g. "<Foo>". With fields, e.g.
			// Append("a",1).Append("s","x") gives "<Foo:a=1,s=\"x\">", because the first removal
			// finds "," and does nothing.
			removeSeparator(NAME_SEPARATOR);
			removeSeparator(FIELD_SEPARATOR);

			return _builder.Append(STRING_END);
		}

		/// <summary>
		/// Removes the last separator from the string representation.
		/// </summary>
		/// <param name="separator">The separator.</param>
		private void removeSeparator(String separator)
		{
			// ToString copies the whole buffer, so each call costs time in proportion to the text
			// built so far.
			if (_builder.ToString().EndsWith(separator))
			{
				Int32 len = separator.Length;
				_builder.Remove(_builder.Length - len, len);
			}
		}
	}
}

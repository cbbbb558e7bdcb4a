using System;
using System.Reflection;
using System.Text;

namespace QUAREVIA.Framework.Core.Utility
{
	/// <summary>
	/// Contains the miscellaneous methods used to work with objects.
	/// </summary>
	public static class ObjectUtil
	{
		/// <summary>
		/// Converts object to string.
		/// </summary>
		/// <typeparam name="T">Object type.</typeparam>
		/// <param name="obj">Object to convert.</param>
		/// <returns> Formatted string.</returns>
		public static string ToString<T>(T obj) where T: class
		{
			if (null == obj)
			{
				return string.Empty;
			}
			// Uses the static type T, not the runtime type, so properties declared only on a
			// derived class are left out. A public indexer would throw on GetValue with no index.
			Type t = typeof(T);
			PropertyInfo[] props = t.GetProperties(BindingFlags.Public | BindingFlags.Instance);
			StringBuilder sb = new StringBuilder();
			foreach (var prop in props)
			{
				var propValue = prop.GetValue(obj, null);
				// Example: "[Id:5;Name:;]" when Name is null.
				sb.AppendFormat("{0}:{1};", prop.Name, propValue);
			}
			return string.Format("[{0}]", sb);
		}
		/// <summary>
		/// Checks if obj1 equals to obj2.
		/// </summary>
		/// <typeparam name="T">Object type.</typeparam>
		/// <param name="obj1">Object 1.</param>
		/// <param name="obj2">Object 2.</param>
		/// <param name="mode">The object equality mode.</param>
		/// <returns>True if equal , else false.</returns>
		public static bool AreEqual<T>(T obj1, T obj2, ObjectEqualityMode mode) where T: class
		{
			// Two nulls are equal; one null against a non-null is not.
			if (null == obj1 && null == obj2)
			{
				return true;
			}

			if (null == obj1 || null == obj2)
			{
				return false;
			}
			Type t = typeof(T);
			BindingFlags bindingFlags = getBindingFlags(mode);
			PropertyInfo[] props = t.GetProperties(bindingFlags);

			foreach (var prop in props)
			{
				var val1 = prop.GetValue(obj1, null);
				var val2 = prop.GetValue(obj2, null);

				// Uses each value's own Equals, so property types without an override compare by
				// reference.
				if (!object.Equals(val1, val2))
				{
					return false;
				}
			}

			return true;
		}

		private static BindingFlags getBindingFlags(ObjectEqualityMode mode)
		{
			switch (mode)
			{
				case ObjectEqualityMode.ByPublicProperties:
					return BindingFlags.Public | BindingFlags.Instance;
				default:
					return BindingFlags.Default;
			}
		}
	}
}

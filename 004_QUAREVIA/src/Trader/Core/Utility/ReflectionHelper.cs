using System;
using System.Reflection;
using System.Collections;
using System.Text;

namespace QUAREVIA.Trader.Core.Utility
{
	/// <summary>
	/// Help methods for reflections.
	/// </summary>
	public static class ReflectionHelper
	{
		#region utility method of object dump

		/// <summary>
		/// Returns a string containing changes of old and new objects value.
		/// </summary>
		/// <param name="objOld">Basic object.</param>
		/// <param name="objNew">Object to be checked.</param>
		/// <returns>
		/// String which indent to property name and value and column to property type.
		/// Each possible type format:
		/// Value types format: <c>member name = [member value]</c>
		/// </returns>
		public static String CheckChangedProperties(Object objOld, Object objNew)
		{
			return CheckChangedProperties(objOld, objNew, null);
		}
		
		/// <summary>
		/// Returns a string containing changes of old and new objects value.
		/// </summary>
		/// <param name="objOld">Basic object.</param>
		/// <param name="objNew">Object to be checked.</param>
		/// <param name="uncomparableFields">List of field that should be ignored in comparison.</param>
		/// <returns>
		/// String which indent to property name and value and column to property type.
		/// Each possible type format:
		/// Value types format: <c>member name = [member value]</c>
		/// </returns>
		public static String CheckChangedProperties(Object objOld, Object objNew, String[] uncomparableFields)
		{
			// Either null argument is reported under the name "objOld".
			if (objOld == null || objNew == null)
			{
				throw new ArgumentNullException("objOld", "Comparable objects could not be null");
			}

			// Types must match exactly, so a derived instance is rejected against its base type.
			if (!objOld.GetType().Equals(objNew.GetType()))
			{
				throw new ArgumentException(String.Format("Object New and object Old have different types: {0} and {1}", objOld.GetType().Name, objNew.GetType().Name));
			}

			Hashtable objNewHash = fillObjectPropertiesAndFieldsHashtable(objNew);
			Hashtable objOldHash = fillObjectPropertiesAndFieldsHashtable(objOld);

			if (uncomparableFields != null)
			{
				foreach (String fieldName in uncomparableFields)
				{
					// A name is removed only when the new object has it. Both objects have the
					// same type, so both tables hold the same keys.
					if (objNewHash.ContainsKey(fieldName))
					{
						objNewHash.Remove(fieldName);
						objOldHash.Remove(fieldName);
					}
				}
			}

			// Equal types give equal member sets, so this differs only if the ignore list changed
			// one table and not the other.
			if (objNewHash.Keys.Count != objOldHash.Keys.Count)
			{
				return "Objects have different sets of fields";
			}

			StringBuilder builder = new StringBuilder();
			foreach (Object key in objOldHash.Keys)
			{
				if (!objNewHash.ContainsKey(key))
				{
					builder.AppendFormat("New instance doesn't have the property {0}",key);
				}
				else if (!Object.Equals(objNewHash[key], objOldHash[key]))
				{
					// Object.Equals is used, so reference types without an Equals override compare
					// by reference and show here even with equal contents.
					builder.AppendFormat("Field name = {0}; Old value = {1}; New value = {2}\n", key, objOldHash[key], objNewHash[key]);
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Returns hashtable with property and field names and values of an object. 
		/// </summary>
		/// <param name="obj">Specified object.</param>
		/// <returns>Hashtable with field and property names and values of the object.</returns>
		private static Hashtable fillObjectPropertiesAndFieldsHashtable(Object obj)
		{
			Type type = obj.GetType();
			BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;
			// Only public instance members are read; statics and non-public state are ignored.
			FieldInfo[] fieldInfos = type.GetFields(bindingFlags);
			PropertyInfo[] propertyInfos = type.GetProperties(bindingFlags);
			
			Hashtable hash = new Hashtable();
			foreach (FieldInfo fieldInfo in fieldInfos)
			{
				// Properties are written after fields, so a property with the same name overwrites
				// the field's entry.
				hash[fieldInfo.Name] = fieldInfo.GetValue(obj);
			}
			
			foreach (PropertyInfo propertyInfo in propertyInfos)
			{
				// Indexers are skipped because they need arguments. Getters of other properties
				// run, and any exception they throw propagates.
				if (propertyInfo.CanRead && propertyInfo.GetIndexParameters().Length == 0)
				{
					hash[propertyInfo.Name] = propertyInfo.GetValue(obj, null);
				}
			}
			
			return hash;
		}
		#endregion
	}
}

using System;
using System.Text;
using System.Reflection;
using System.Collections;

namespace QUAREVIA.Framework.Core.Utility
{
  /// <summary>
  /// This utility is used to produce a string representation of an object.
  /// </summary>
  public static class DumpToStringUtil
  {

	  public static string DumpPublicMembers(object o)
		{
		  // A null argument is rejected up front, because the catch handler below also calls
		  // o.GetType().
		  if (o == null)
			  throw new ArgumentNullException("o");
		  try
		  {
				StringBuilder dump = new StringBuilder();
				dump.Append(o.GetType().Name + ": ");
				// Only public instance fields are listed; properties and static members are not
				// included.
				FieldInfo[] fields = o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
				foreach (FieldInfo pi in fields)
					dump.AppendFormat("{0}:{1}, ", pi.Name, pi.GetValue(o));
				return dump.ToString();
			}
		  catch (Exception e)
		  {
				// A failing field read becomes a message string instead of an exception, so a dump
				// can be logged without breaking the caller.
				return String.Format("Unable to dump members for {0} : {1}", o.GetType(), e.Message);
		  }
	  }

	  /// <summary>
	  /// Returns the names of the delegates separated with semicolon.
	  /// </summary>
	  public static string DumpDelegates(MulticastDelegate dlgt)
	  {
		  StringBuilder delegates = new StringBuilder();
		  // A null dlgt is not checked, so GetInvocationList throws on a delegate with no
		  // subscribers.
		  foreach (Delegate d in dlgt.GetInvocationList())
		  {
			  // The ";" separator is written only before the second and later entries, so there is
			  // none at the start.
			  delegates.AppendFormat("{0}{1}.{2}",
			  delegates.Length > 0 ? ";" : "", d.Target, d.Method);
		  }
		  return delegates.ToString();
	  }

	/// <summary>
	/// Returns the string containing description of each item received from <paramref name="collection"/> enumerator,
	/// separated with ", " symbols.
	/// </summary>
	public static string DumpItems(IEnumerable collection)
	{
		return DumpItems(collection, "{0}", ", ");
	}

	/// <summary>
	/// Returns the string containing description of each item received from <paramref name="collection"/> enumerator,
	/// separated with <paramref name="separator"/> symbols.
	/// </summary>
	public static string DumpItems(IEnumerable collection, string separator)
	{
		return DumpItems(collection, "{0}", separator);
	}

	/// <summary>
	/// Returns the string containing description of each item received from <paramref name="collection"/> enumerator,
	/// formated using the <paramref name="format"/> string argument and separated with <paramref name="separator"/> symbols.
	/// </summary>
	public static string DumpItems(IEnumerable collection, string format, string separator)
	{
		StringBuilder buffer = new StringBuilder();
		foreach (object item in collection)
		{
			// The separator is written only once the buffer already has text, so an item that
			// formats to an empty string adds no separator before the next one.
			if (buffer.Length > 0)
				buffer.Append(separator);

			// Each item goes to String.Format as argument 0, so the format must refer only to {0}.
			buffer.AppendFormat(format, item);
		}

		return buffer.ToString();
	}
  }
}

using System;
using System.Collections;
using VeltaLia.Cbi;

namespace VeltaLia.Strategy
{
    /// <summary>
    /// collection of Parameter objects
    /// </summary>
    public class ParameterCollection : NTCollection, ICloneable
    {	
    	/// <summary>
		/// add a parameter
		/// </summary>
		public void Add(Parameter parameter)
		{	
			List.Add(parameter);
		}

    	/// <summary>
    	/// Each parameter is replaced by its own Clone(), so edits to the copy's items do not touch
    	/// this collection's items.
    	/// </summary>
    	public object Clone()
    	{        
			ParameterCollection paraCol = new ParameterCollection();
			foreach (Parameter para in this)
				paraCol.Add((Parameter) para.Clone()); 
			return paraCol;
    	}
    	
    	/// <summary>
		/// true if the parameter exists in the collection
		/// </summary>
		public bool Contains(Parameter value)
		{
			return List.Contains(value);
		}

    	/// <summary>
		/// Determines whether two objects are equal
		/// </summary>
		public override bool Equals(object obj) 
		{
			// Equality is positional: the same count and, index by index, the same Name and equal
			// ValueSerializable. The same parameters in another order are not equal.
			if (!(obj is ParameterCollection))
				return false;
			if ((obj as ParameterCollection).Count != this.Count)
				return false;
				
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i].Name != (obj as ParameterCollection)[i].Name || !this[i].ValueSerializable.Equals((obj as ParameterCollection)[i].ValueSerializable))
					return false; 
			}
			return true; 
		}
		
		/// <summary>
		/// copy to an array
		/// </summary>
		public void CopyTo(Parameter[] array, int index)
		{
			((ICollection) this).CopyTo(array, index);
		}
		
		/// <summary>
		/// Returns parameter with that name
		/// </summary>
		public Parameter Find(string parameterName)
		{
			// Returns the first parameter whose name matches exactly, case-sensitive, or null when
			// none does.
			foreach (Parameter parameter in this)
				if (parameter.Name == parameterName)
					return parameter; 
			
			return null; 
		}

    	/// <summary>
		/// Serves as a hash function for a particular type. GetHashCode is suitable for use in hashing algorithms and data structures like a hash table.
		/// </summary>
		public override int GetHashCode() 
		{
			// Stays the base hash, not one derived from the names and values that Equals compares.
			return base.GetHashCode();
		}
		
		/// <summary>
		/// index id for the parameter in the parameters collection
		/// </summary>
		public int IndexOf(Parameter value)
		{
			return List.IndexOf(value);
		}
		
		/// <summary>
		/// removes a parameter
		/// </summary>
		public void Remove(Parameter value)
		{
			List.Remove(value);
		}

		/// <summary>
		/// accessing a parameter using indexer
		/// </summary>
		public Parameter this[int index]
		{
			get
			{
				// The indexer is read-only. Items are added only through Add.
				return ((Parameter) List[index]);
			}
		}
    }
}

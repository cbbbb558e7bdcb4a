#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
#endregion

namespace VeltaLia.Gui.Design
{
	/// <summary>
	/// A property grid row for one element of a collection (a strategy's optimizer parameter): the
	/// collection is got from the component through getCollection, and the row reads and replaces
	/// its element at Index.
	/// </summary>
	public class CollectionItemPropertyDescriptor : DynamicPropertyDescriptor
	{
		private int index;

		public CollectionItemPropertyDescriptor(string name, GetTrueObjectDelegate getCollection, IList collection, int index, Attribute[] attributes)
			: base(new ItemPropertyDescriptor(name, collection, index, attributes), getCollection, attributes)
		{
			this.index = index;
		}

		/// <summary>
		/// The element's position in the collection.
		/// </summary>
		public int Index
		{
			get { return index; }
		}

		private class ItemPropertyDescriptor : PropertyDescriptor
		{
			private IList	collection;
			private int		index;

			public ItemPropertyDescriptor(string name, IList collection, int index, Attribute[] attributes) : base(name, attributes)
			{
				this.collection	= collection;
				this.index		= index;
			}

			public override Type ComponentType	{ get { return collection.GetType(); } }
			public override bool IsReadOnly		{ get { return false; } }
			public override Type PropertyType	{ get { return collection[index].GetType(); } }

			public override bool CanResetValue(object component)	{ return false; }

			public override object GetValue(object component)
			{
				return ((IList) component)[index];
			}

			public override void ResetValue(object component)
			{}

			public override void SetValue(object component, object value)
			{
				((IList) component)[index] = value;
				OnValueChanged(component, EventArgs.Empty);
			}

			public override bool ShouldSerializeValue(object component)	{ return true; }
		}
	}
}

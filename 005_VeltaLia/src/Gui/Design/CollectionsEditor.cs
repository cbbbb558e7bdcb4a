#region Using declarations
using System;
using System.ComponentModel.Design;
#endregion

namespace VeltaLia.Gui.Design
{
	/// <summary>
	/// Edits a collection property (roll overs, splits, dividends, a column's conditions) in
	/// the collection dialog: items are added, removed, reordered and edited in its grid.
	/// </summary>
	public class CollectionsEditor : CollectionEditor
	{
		public CollectionsEditor(Type type) : base(type)
		{
		}
	}
}

// Stand-in for Infragistics.Shared (the keyed base of grid columns), which no registry serves.
namespace Infragistics.Shared
{
	public abstract class KeyedSubObjectBase
	{
		public abstract string Key { get; }
	}
}

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// The draw objects' types as the drawing methods of indicators and strategies hand them
	/// out: each marker is an IMarker, each line kind an ILine.
	/// </summary>
	public interface IArrowDown : IMarker {}

	public interface IArrowUp : IMarker {}

	public interface IDiamond : IMarker {}

	public interface IDot : IMarker {}

	public interface ISquare : IMarker {}

	public interface ITriangleDown : IMarker {}

	public interface ITriangleUp : IMarker {}

	public interface IArc : ILine {}

	public interface IArrowLine : ILine {}

	public interface IExtendedLine : ILine {}
}

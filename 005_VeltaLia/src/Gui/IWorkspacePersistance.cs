using System.Xml;

namespace VeltaLia.Gui
{
	/// <summary>
	/// The IWorkspacePersistance interface is used to enable saving and restoring of 
	/// additional features in a workspace.
	/// </summary>
	public interface IWorkspacePersistance
	{
		/// <summary>
		/// Workspace options for identifier, name and creation time.
		/// </summary>
		WorkspaceOptions WorkspaceOptions { get; set; }

		/// <summary>
		/// Calling the Restore() method will restore the previously saved workspace 
		/// when the application is launched.
		/// </summary>
		void Restore(XmlDocument document, XmlElement element);

		/// <summary>
		/// Calling the Save() method will automatically save a workspace when the application is closed.
		/// </summary>
		void Save(XmlDocument document, XmlElement element);
	}
}

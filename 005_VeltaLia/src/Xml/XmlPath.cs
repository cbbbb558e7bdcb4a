#region Using declarations
using System;
using System.Xml;
#endregion

namespace VeltaLia.Xml
{
	/// <summary>
	/// Walks a path of element names below a root element, as the serializers address the
	/// places of their objects in a document.
	/// </summary>
	public static class XmlPath
	{
		/// <summary>
		/// The element at the end of the path, created with its parents when missing.
		/// </summary>
		public static XmlElement Create(XmlElement root, string[] path)
		{
			XmlElement element = root;
			foreach (string name in path)
			{
				if (element[name] == null)
					element.AppendChild(root.OwnerDocument.CreateElement(name));
				element = element[name];
			}
			return element;
		}

		/// <summary>
		/// The element at the end of the path; null when any part of it is missing.
		/// </summary>
		public static XmlElement Find(XmlElement root, string[] path)
		{
			XmlElement element = root;
			foreach (string name in path)
			{
				if (element == null)
					return null;
				element = element[name];
			}
			return element;
		}

		/// <summary>
		/// The document's element named after the product, created when missing.
		/// </summary>
		public static XmlElement ProductRoot(XmlDocument document)
		{
			if (document[Cbi.Core.ProductName] == null)
				document.AppendChild(document.CreateElement(Cbi.Core.ProductName));
			return document[Cbi.Core.ProductName];
		}
	}
}

#region Using declarations
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using VeltaLia.Xml;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// XmlSerializers by type and root element name. An XmlSerializer built with a root override
	/// is a new generated assembly each time, so each is built once and kept.
	/// </summary>
	public class XmlSerializerDictionary
	{
		private static XmlSerializerDictionary	serializers	= new XmlSerializerDictionary();
		private Hashtable						cache		= new Hashtable();
		private ArrayList						used		= new ArrayList();

		public static XmlSerializerDictionary Serializers
		{
			get { return serializers; }
		}

		/// <summary>
		/// The types serialized so far, in the order of first use.
		/// </summary>
		public ICollection Used
		{
			get { lock (cache) return (ArrayList) used.Clone(); }
		}

		public XmlSerializer Get(Type type, string rootName)
		{
			string key = type.AssemblyQualifiedName + "|" + rootName;
			lock (cache)
			{
				XmlSerializer serializer = (XmlSerializer) cache[key];
				if (serializer == null)
				{
					cache[key] = serializer = new XmlSerializer(type, new XmlRootAttribute(rootName));
					used.Add(type);
				}
				return serializer;
			}
		}
	}

	/// <summary>
	/// Writes an object into a document as the element at the end of a path below Root (by
	/// default the document's element named after the product), replacing what was there.
	/// </summary>
	public class Serializer
	{
		private XmlDocument	document;
		private object		obj;
		private string[]	path;
		private XmlElement	root;

		public Serializer(XmlDocument document, string[] path, object obj)
		{
			this.document	= document;
			this.obj		= obj;
			this.path		= path;
		}

		public XmlElement Root
		{
			get { return root; }
			set { root = value; }
		}

		public void Serialize()
		{
			string[]	parentPath	= new string[path.Length - 1];
			Array.Copy(path, parentPath, parentPath.Length);
			string		name		= path[path.Length - 1];
			XmlElement	parent		= XmlPath.Create(root != null ? root : XmlPath.ProductRoot(document), parentPath);

			XmlSerializerNamespaces	namespaces	= new XmlSerializerNamespaces();
			namespaces.Add(string.Empty, string.Empty);
			StringWriter			writer		= new StringWriter(Globals.CurrentCulture);
			XmlSerializerDictionary.Serializers.Get(obj.GetType(), name).Serialize(writer, obj, namespaces);

			XmlDocument serialized = new XmlDocument();
			serialized.LoadXml(writer.ToString());
			XmlNode node = document.ImportNode(serialized.DocumentElement, true);

			if (parent[name] != null)
				parent.ReplaceChild(node, parent[name]);
			else
				parent.AppendChild(node);
		}
	}

	/// <summary>
	/// Reads back an object that Serializer wrote at a path below Root (by default the
	/// document's element named after the product). Throws when nothing is there.
	/// </summary>
	public class Deserializer
	{
		private XmlDocument	document;
		private string[]	path;
		private XmlElement	root;
		private Type		type;

		public Deserializer(XmlDocument document, string[] path, Type type)
		{
			this.document	= document;
			this.path		= path;
			this.type		= type;
		}

		public XmlElement Root
		{
			get { return root; }
			set { root = value; }
		}

		public object Deserialize()
		{
			XmlElement element = XmlPath.Find(root != null ? root : document[Globals.ProductName], path);
			if (element == null)
				throw new ArgumentException("Cbi.Deserializer: no element '" + string.Join("/", path) + "'");
			if (type == null)
				throw new ArgumentNullException("type", "Cbi.Deserializer: no type for '" + string.Join("/", path) + "'");
			// the element's own name: an empty path reads Root itself
			return XmlSerializerDictionary.Serializers.Get(type, element.Name).Deserialize(new XmlNodeReader(element));
		}
	}

	/// <summary>
	/// Serializer into Config.xml of the user data folder, which it saves.
	/// </summary>
	public class ConfigSerializer
	{
		private object		obj;
		private string[]	path;

		public ConfigSerializer(string[] path, object obj)
		{
			this.obj	= obj;
			this.path	= path;
		}

		public void Serialize()
		{
			lock (Core.ConfigFile)
			{
				new Serializer(Core.ConfigFile, path, obj).Serialize();
				Directory.CreateDirectory(Core.UserDataDir);
				Core.ConfigFile.Save(Core.UserDataDir + "Config.xml");
			}
		}
	}

	/// <summary>
	/// Deserializer from Config.xml of the user data folder.
	/// </summary>
	public class ConfigDeserializer
	{
		private string[]	path;
		private Type		type;

		public ConfigDeserializer(string[] path, Type type)
		{
			this.path	= path;
			this.type	= type;
		}

		public object Deserialize()
		{
			lock (Core.ConfigFile)
				return new Deserializer(Core.ConfigFile, path, type).Deserialize();
		}
	}
}

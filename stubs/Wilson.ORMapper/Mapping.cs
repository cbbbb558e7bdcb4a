// Stand-in for Wilson.ORMapper's mapping reader: the mapping XML names, for each entity type, its table, its
// key and which member maps to which column; relations name the related type and the column or link table.
//   <mappings>
//     <entity type="Ns.Type" table="t" keyMember="Id" keyField="id">   (no keyMember: the key is a generated guid)
//       <attribute member="Id" field="id" />
//       <relation relationship="ManyToOne" member="Parent" field="parent" type="Ns.Parent" />
//       <relation relationship="OneToMany" member="Children" field="parent" type="Ns.Child" sort="col" />
//       <relation relationship="ManyToMany" member="Others" type="Ns.Other" table="link" field="thisid" dest="otherid" />
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Wilson.ORMapper
{
	internal class AttributeMap
	{
		internal string Member;
		internal string Field;
		internal Type MemberType;
	}

	internal class RelationMap
	{
		internal string Kind;
		internal string Member;
		internal string Field;
		internal string TypeName;
		internal string Table;
		internal string Dest;
		internal string Sort;
		internal Type Type;
	}

	internal class EntityMap
	{
		internal Type Type;
		internal string Table;
		internal string KeyMember;
		internal string KeyField;
		internal ArrayList Attributes = new ArrayList();
		internal ArrayList Relations = new ArrayList();
	}

	internal class Mappings
	{
		private Hashtable byName = new Hashtable();
		private Hashtable byType = new Hashtable();

		internal Mappings(Stream stream)
		{
			if (stream == null)
				throw new ORMapperException("Mapping resource not found");
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);
			foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName("entity"))
			{
				EntityMap map = new EntityMap();
				map.Type = FindType(e.GetAttribute("type"));
				map.Table = e.GetAttribute("table");
				map.KeyMember = e.GetAttribute("keyMember");
				map.KeyField = e.GetAttribute("keyField");
				foreach (XmlElement a in e.GetElementsByTagName("attribute"))
				{
					AttributeMap attribute = new AttributeMap();
					attribute.Member = a.GetAttribute("member");
					attribute.Field = a.GetAttribute("field");
					attribute.MemberType = MemberType(map.Type, attribute.Member);
					map.Attributes.Add(attribute);
					if (attribute.Member == map.KeyMember && map.KeyField.Length == 0)
						map.KeyField = attribute.Field;
				}
				foreach (XmlElement r in e.GetElementsByTagName("relation"))
				{
					RelationMap relation = new RelationMap();
					relation.Kind = r.GetAttribute("relationship");
					relation.Member = r.GetAttribute("member");
					relation.Field = r.GetAttribute("field");
					relation.TypeName = r.GetAttribute("type");
					relation.Table = r.GetAttribute("table");
					relation.Dest = r.GetAttribute("dest");
					relation.Sort = r.GetAttribute("sort");
					relation.Type = FindType(relation.TypeName);
					map.Relations.Add(relation);
				}
				byName[e.GetAttribute("type")] = map;
				byType[map.Type] = map;
			}
		}

		internal EntityMap this[Type type]
		{
			get
			{
				for (Type t = type; t != null; t = t.BaseType)
					if (byType.Contains(t))
						return (EntityMap) byType[t];
				throw new ORMapperException("No mapping for type '" + type + "'");
			}
		}

		internal bool Contains(Type type)
		{
			for (Type t = type; t != null; t = t.BaseType)
				if (byType.Contains(t))
					return true;
			return false;
		}

		internal static Type FindType(string name)
		{
			Type type = Type.GetType(name);
			if (type != null)
				return type;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = assembly.GetType(name);
				if (type != null)
					return type;
			}
			throw new ORMapperException("Mapped type '" + name + "' not found");
		}

		/// <summary>The field or property the member names, looked up as written, then without regard to
		/// case; null when the class has none.</summary>
		internal static MemberInfo FindMember(Type type, string member)
		{
			foreach (bool ignoreCase in new bool[] { false, true })
				for (Type t = type; t != null; t = t.BaseType)
				{
					BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | (ignoreCase ? BindingFlags.IgnoreCase : 0);
					FieldInfo field = t.GetField(member, flags);
					if (field != null)
						return field;
					foreach (PropertyInfo property in t.GetProperties(flags))
						if (string.Compare(property.Name, member, ignoreCase) == 0 && property.GetIndexParameters().Length == 0)
							return property;
				}
			return null;
		}

		internal static Type MemberType(Type type, string member)
		{
			MemberInfo info = FindMember(type, member);
			if (info is FieldInfo)
				return ((FieldInfo) info).FieldType;
			return info is PropertyInfo ? ((PropertyInfo) info).PropertyType : null;
		}
	}
}

// Stand-in for Wilson.ORMapper's public types, which no registry serves: the interfaces entity classes
// implement, the query objects, the provider settings and the enums. Only the members VeltaLia.Core calls.
using System;
using System.Collections;
using System.Data;

namespace Wilson.ORMapper
{
	/// <summary>Member access by the mapping's member names, in place of reflection.</summary>
	public interface IObjectHelper
	{
		object this[string memberName] { get; set; }
	}

	/// <summary>Called by the ObjectSpace around each insert, update, delete and load.</summary>
	public interface IObjectNotification
	{
		void OnCreated(Transaction transaction);
		void OnCreating(Transaction transaction);
		void OnDeleted(Transaction transaction);
		void OnDeleting(Transaction transaction);
		void OnMaterialized(IDataRecord dataRecord);
		void OnPersistError(Transaction transaction, Exception exception);
		void OnUpdated(Transaction transaction);
		void OnUpdating(Transaction transaction);
	}

	/// <summary>Inserted and New are written with an insert, the others with an update.</summary>
	public enum InitialState
	{
		Inserted,
		New,
		Changed,
		Updated,
		Unchanged
	}

	/// <summary>SingleObject writes the row; References adds the many-to-many link rows; ObjectGraph
	/// adds pending parents and the tracked children of one-to-many relations.</summary>
	public enum PersistDepth
	{
		SingleObject,
		References,
		ObjectGraph
	}

	public enum Provider
	{
		MsSql,
		Access
	}

	/// <summary>An ADO.NET provider named by its assembly, connection and adapter types.</summary>
	public class CustomProvider
	{
		public string AssemblyName;
		public string ConnectionType;
		public string AdapterType;
		public string StartDelimiter = string.Empty;
		public string EndDelimiter = string.Empty;
		public string ParameterPrefix = "@";
		public string IdentityQuery;
		public string SelectPageQuery;

		public CustomProvider(string assemblyName, string connectionType, string adapterType)
		{
			AssemblyName = assemblyName;
			ConnectionType = connectionType;
			AdapterType = adapterType;
		}
	}

	/// <summary>Objects of one mapped type, chosen by a where clause and sorted by a sort clause.</summary>
	public class ObjectQuery
	{
		public Type ObjectType;
		public string WhereClause;
		public string SortClause;

		public ObjectQuery(Type objectType, string whereClause, string sortClause)
		{
			ObjectType = objectType;
			WhereClause = whereClause ?? string.Empty;
			SortClause = sortClause ?? string.Empty;
		}
	}

	/// <summary>Given SQL with named parameters; its rows are loaded as objects of the mapped type.</summary>
	public class SelectProcedure
	{
		public Type ObjectType;
		public string Sql;
		internal ArrayList names = new ArrayList();
		internal ArrayList values = new ArrayList();

		public SelectProcedure(Type objectType, string sql)
		{
			ObjectType = objectType;
			Sql = sql;
		}

		public void AddParameter(string name, object value)
		{
			names.Add(name);
			values.Add(value);
		}
	}

	/// <summary>A list the mapper fills for one-to-many and many-to-many members.</summary>
	public class ObjectList : ArrayList
	{
	}

	/// <summary>The objects a query returned.</summary>
	public class ObjectSet : CollectionBase
	{
		public object this[int index]
		{
			get { return InnerList[index]; }
		}

		internal void Add(object value)
		{
			InnerList.Add(value);
		}
	}

	public class ORMapperException : Exception
	{
		public ORMapperException(string message) : base(message) {}
	}
}

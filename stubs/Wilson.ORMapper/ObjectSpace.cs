// Stand-in for Wilson.ORMapper's ObjectSpace, which no registry serves: it loads rows as objects of the types
// the mapping XML names, tracks the objects it loaded or was given, and writes them back with insert, update
// and delete statements over the ADO.NET provider it is handed. Only the members VeltaLia.Core calls.
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Wilson.ORMapper
{
	public class ObjectSpace : IDisposable
	{
		internal class Entry
		{
			internal InitialState State;
			internal bool Deleted;
			internal object Key;
		}

		private string connectionString;
		private Type connectionType;
		private string startDelimiter = string.Empty;
		private string endDelimiter = string.Empty;
		private string parameterPrefix = "@";
		internal Mappings mappings;
		private object sync = new object();
		// Tracked objects by reference, and the latest tracked object of each type and key, which the
		// relations of later loads resolve to.
		private Hashtable tracked = new Hashtable(new ReferenceComparer());
		private Hashtable identity = new Hashtable();

		public ObjectSpace(Stream mappingStream, string connectionString, Provider provider)
		{
			connectionType = provider == Provider.MsSql ? typeof(System.Data.SqlClient.SqlConnection) : typeof(System.Data.OleDb.OleDbConnection);
			startDelimiter = "[";
			endDelimiter = "]";
			Init(mappingStream, connectionString);
		}

		public ObjectSpace(Stream mappingStream, string connectionString, CustomProvider provider)
		{
			Assembly assembly = null;
			try { assembly = Assembly.Load(provider.AssemblyName); }
			catch
			{
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
					if (a.GetName().Name == provider.AssemblyName)
						assembly = a;
				if (assembly == null)
					throw;
			}
			connectionType = assembly.GetType(provider.ConnectionType, true);
			startDelimiter = provider.StartDelimiter ?? string.Empty;
			endDelimiter = provider.EndDelimiter ?? string.Empty;
			parameterPrefix = provider.ParameterPrefix ?? "@";
			Init(mappingStream, connectionString);
		}

		private void Init(Stream mappingStream, string connectionString)
		{
			this.connectionString = connectionString;
			mappings = new Mappings(mappingStream);
			// Opening once here reports a database that can't be reached to the caller at once.
			using (IDbConnection connection = Open()) {}
		}

		#region SQL
		internal IDbConnection Open()
		{
			IDbConnection connection = (IDbConnection) Activator.CreateInstance(connectionType);
			connection.ConnectionString = connectionString;
			connection.Open();
			return connection;
		}

		internal string Name(string name) { return startDelimiter + name + endDelimiter; }

		internal string Parameter(int i) { return parameterPrefix + "p" + i; }

		private object Run(Transaction transaction, string sql, IList names, IList values, Func<IDbCommand, object> action)
		{
			IDbConnection connection = transaction != null ? transaction.connection : Open();
			try
			{
				using (IDbCommand command = connection.CreateCommand())
				{
					command.CommandText = sql;
					if (transaction != null)
						command.Transaction = transaction.transaction;
					for (int i = 0; names != null && i < names.Count; i++)
					{
						IDbDataParameter parameter = command.CreateParameter();
						parameter.ParameterName = (string) names[i];
						parameter.Value = ToDb(values[i]);
						command.Parameters.Add(parameter);
					}
					return action(command);
				}
			}
			finally
			{
				if (transaction == null)
					connection.Dispose();
			}
		}

		internal int Execute(Transaction transaction, string sql, IList names, IList values)
		{
			return (int) Run(transaction, sql, names, values, command => command.ExecuteNonQuery());
		}

		internal int Execute(Transaction transaction, string sql, params object[] values)
		{
			ArrayList names = new ArrayList();
			for (int i = 0; i < values.Length; i++)
				names.Add(Parameter(i));
			return Execute(transaction, sql, names, values);
		}

		internal DataTable Query(Transaction transaction, string sql, IList names, IList values)
		{
			return (DataTable) Run(transaction, sql, names, values, command =>
			{
				DataTable table = new DataTable();
				table.Locale = CultureInfo.InvariantCulture;
				using (IDataReader reader = command.ExecuteReader())
				{
					for (int i = 0; i < reader.FieldCount; i++)
					{
						string name = reader.GetName(i);
						while (table.Columns.Contains(name))
							name += "_";
						table.Columns.Add(name, reader.GetFieldType(i));
					}
					while (reader.Read())
					{
						object[] row = new object[reader.FieldCount];
						reader.GetValues(row);
						table.Rows.Add(row);
					}
				}
				return table;
			});
		}

		internal static object ToDb(object value)
		{
			if (value == null)
				return DBNull.Value;
			if (value is Enum)
				return Convert.ToInt32(value, CultureInfo.InvariantCulture);
			return value;
		}

		internal static object FromDb(object value, Type type)
		{
			if (value == null || value is DBNull)
				return null;
			if (type == null || type.IsInstanceOfType(value))
				return value;
			if (type.IsEnum)
				return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
			if (type == typeof(bool) && value is byte[])
				return ((byte[]) value).Length > 0 && ((byte[]) value)[0] != 0;
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
				return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			return value;
		}
		#endregion

		#region Member access
		internal static object GetValue(object obj, string member)
		{
			IObjectHelper helper = obj as IObjectHelper;
			if (helper != null)
				return helper[member];
			MemberInfo info = Mappings.FindMember(obj.GetType(), member);
			if (info is FieldInfo)
				return ((FieldInfo) info).GetValue(obj);
			if (info is PropertyInfo)
				return ((PropertyInfo) info).GetValue(obj, null);
			throw new ORMapperException("Member '" + member + "' not found in '" + obj.GetType() + "'");
		}

		internal static void SetValue(object obj, string member, object value, Type type)
		{
			try
			{
				IObjectHelper helper = obj as IObjectHelper;
				if (helper != null)
					helper[member] = value;
				else
				{
					MemberInfo info = Mappings.FindMember(obj.GetType(), member);
					if (info is FieldInfo)
						((FieldInfo) info).SetValue(obj, value);
					else if (info is PropertyInfo)
						((PropertyInfo) info).SetValue(obj, value, null);
				}
			}
			catch (Exception)
			{
				// A database null for a value-type member sets that type's default.
				if (value != null || type == null || !type.IsValueType)
					throw;
				SetValue(obj, member, Activator.CreateInstance(type), type);
			}
		}

		private string IdentityKey(EntityMap map, object key)
		{
			return map.Type.FullName + "|" + Convert.ToString(key, CultureInfo.InvariantCulture);
		}

		internal object KeyOf(object obj)
		{
			EntityMap map = mappings[obj.GetType()];
			if (map.KeyMember.Length > 0)
				return GetValue(obj, map.KeyMember);
			lock (sync)
			{
				Entry entry = (Entry) tracked[obj];
				return entry == null ? null : entry.Key;
			}
		}
		#endregion

		#region Loading
		internal static Hashtable Columns(DataTable table)
		{
			Hashtable columns = new Hashtable();
			foreach (DataColumn column in table.Columns)
				columns[column.ColumnName.ToLowerInvariant()] = column.Ordinal;
			return columns;
		}

		/// <summary>A new object from the current row: its attributes, its parents (the tracked one with
		/// that key, or loaded), its lists, then OnMaterialized. It is tracked as Unchanged.</summary>
		internal object Materialize(EntityMap map, IDataRecord record, Hashtable columns)
		{
			object key = null;
			if (map.KeyField.Length > 0 && columns.Contains(map.KeyField.ToLowerInvariant()))
				key = record.GetValue((int) columns[map.KeyField.ToLowerInvariant()]);
			if (key is DBNull)
				key = null;

			object obj = Activator.CreateInstance(map.Type, true);
			lock (sync)
			{
				Entry entry = new Entry();
				entry.State = InitialState.Unchanged;
				entry.Key = key;
				tracked[obj] = entry;
				if (key != null)
					identity[IdentityKey(map, key)] = obj;
			}

			foreach (AttributeMap attribute in map.Attributes)
				if (columns.Contains(attribute.Field.ToLowerInvariant()))
					SetValue(obj, attribute.Member, FromDb(record.GetValue((int) columns[attribute.Field.ToLowerInvariant()]), attribute.MemberType), attribute.MemberType);

			foreach (RelationMap relation in map.Relations)
			{
				if (relation.Kind == "ManyToOne")
				{
					if (!columns.Contains(relation.Field.ToLowerInvariant()))
						continue;
					object parentKey = record.GetValue((int) columns[relation.Field.ToLowerInvariant()]);
					SetValue(obj, relation.Member, parentKey is DBNull ? null : Resolve(relation.Type, parentKey), null);
				}
				else if (key != null)
				{
					ObjectList list = new ObjectList();
					if (relation.Kind == "OneToMany")
					{
						EntityMap child = mappings[relation.Type];
						string sql = "select * from " + Name(child.Table) + " where " + Name(relation.Field) + " = " + Parameter(0) + (relation.Sort.Length > 0 ? " order by " + relation.Sort : string.Empty);
						list.AddRange(Load(null, child, sql, new object[] { Parameter(0) }, new object[] { key }));
					}
					else
					{
						string sql = "select " + Name(relation.Dest) + " from " + Name(relation.Table) + " where " + Name(relation.Field) + " = " + Parameter(0);
						foreach (DataRow row in Query(null, sql, new object[] { Parameter(0) }, new object[] { key }).Rows)
						{
							object item = Resolve(relation.Type, row[0]);
							if (item != null)
								list.Add(item);
						}
					}
					SetValue(obj, relation.Member, list, null);
				}
			}

			IObjectNotification notification = obj as IObjectNotification;
			if (notification != null)
				notification.OnMaterialized(record);
			return obj;
		}

		private object Resolve(Type type, object key)
		{
			if (!mappings.Contains(type))
				return null;
			return GetObject(type, key);
		}

		internal ArrayList Load(Transaction transaction, EntityMap map, string sql, IList names, IList values)
		{
			DataTable table = Query(transaction, sql, names, values);
			Hashtable columns = Columns(table);
			ArrayList list = new ArrayList();
			using (DataTableReader reader = table.CreateDataReader())
				while (reader.Read())
					list.Add(Materialize(map, reader, columns));
			return list;
		}

		private string Select(ObjectQuery query, EntityMap map)
		{
			return "select * from " + Name(map.Table)
				+ (query.WhereClause.Length > 0 ? " where " + query.WhereClause : string.Empty)
				+ (query.SortClause.Length > 0 ? " order by " + query.SortClause : string.Empty);
		}

		private ObjectSet ToSet(ArrayList list)
		{
			ObjectSet set = new ObjectSet();
			foreach (object obj in list)
				set.Add(obj);
			return set;
		}
		#endregion

		#region Queries
		public int ExecuteCommand(string sql)
		{
			return Execute(null, sql, null, null);
		}

		public int ExecuteCommand(SelectProcedure procedure)
		{
			return Execute(null, procedure.Sql, procedure.names, procedure.values);
		}

		public object ExecuteScalar(string sql)
		{
			return Run(null, sql, null, null, command => command.ExecuteScalar());
		}

		public DataSet GetDataSet(string sql)
		{
			DataSet dataSet = new DataSet();
			dataSet.Tables.Add(Query(null, sql, null, null));
			return dataSet;
		}

		public DataSet GetDataSet(SelectProcedure procedure)
		{
			DataSet dataSet = new DataSet();
			dataSet.Tables.Add(Query(null, procedure.Sql, procedure.names, procedure.values));
			return dataSet;
		}

		/// <summary>The tracked object of that type and key, else the one the database holds, else null.</summary>
		public object GetObject(Type type, object key)
		{
			EntityMap map = mappings[type];
			lock (sync)
			{
				object obj = identity[IdentityKey(map, key)];
				if (obj != null)
					return obj;
			}
			ArrayList list = Load(null, map, "select * from " + Name(map.Table) + " where " + Name(map.KeyField) + " = " + Parameter(0), new object[] { Parameter(0) }, new object[] { key });
			return list.Count > 0 ? list[0] : null;
		}

		public ObjectSet GetObjectSet(Type type, string whereClause)
		{
			return GetObjectSet(new ObjectQuery(type, whereClause, string.Empty));
		}

		public ObjectSet GetObjectSet(ObjectQuery query)
		{
			EntityMap map = mappings[query.ObjectType];
			return ToSet(Load(null, map, Select(query, map), null, null));
		}

		public ObjectSet GetObjectSet(SelectProcedure procedure)
		{
			return ToSet(Load(null, mappings[procedure.ObjectType], procedure.Sql, procedure.names, procedure.values));
		}

		public ObjectReader GetObjectReader(ObjectQuery query)
		{
			EntityMap map = mappings[query.ObjectType];
			return new ObjectReader(this, map, Query(null, Select(query, map), null, null));
		}

		public ObjectReader GetObjectReader(SelectProcedure procedure)
		{
			return new ObjectReader(this, mappings[procedure.ObjectType], Query(null, procedure.Sql, procedure.names, procedure.values));
		}
		#endregion

		#region Tracking
		/// <summary>Tracks the object in the given state; list members still null get an empty list. Null is not tracked.</summary>
		public void StartTracking(object obj, InitialState state)
		{
			if (obj == null)
				return;
			EntityMap map = mappings[obj.GetType()];
			lock (sync)
			{
				Entry entry = (Entry) tracked[obj];
				if (entry == null)
				{
					entry = new Entry();
					tracked[obj] = entry;
				}
				entry.State = state;
				entry.Deleted = false;
				if (map.KeyMember.Length > 0)
					entry.Key = GetValue(obj, map.KeyMember);
				else if (entry.Key == null)
					entry.Key = Guid.NewGuid().ToString("N");
				if (entry.Key != null)
					identity[IdentityKey(map, entry.Key)] = obj;
			}
			foreach (RelationMap relation in map.Relations)
				if (relation.Kind != "ManyToOne" && GetValue(obj, relation.Member) == null)
					SetValue(obj, relation.Member, new ObjectList(), null);
		}

		public void EndTracking(object obj)
		{
			lock (sync)
			{
				Entry entry = (Entry) tracked[obj];
				tracked.Remove(obj);
				if (entry != null && entry.Key != null && mappings.Contains(obj.GetType()))
				{
					string key = IdentityKey(mappings[obj.GetType()], entry.Key);
					if (ReferenceEquals(identity[key], obj))
						identity.Remove(key);
				}
			}
		}

		public bool IsTracked(object obj)
		{
			lock (sync)
				return obj != null && tracked.Contains(obj);
		}

		public void MarkForDeletion(object obj)
		{
			lock (sync)
			{
				Entry entry = (Entry) tracked[obj];
				if (entry == null)
					throw NotTracked(obj);
				entry.Deleted = true;
			}
		}

		internal Entry GetEntry(object obj)
		{
			lock (sync)
				return (Entry) tracked[obj];
		}

		internal static ORMapperException NotTracked(object obj)
		{
			return new ORMapperException("Persist failed: entity object not being tracked: " + obj.GetType().FullName);
		}
		#endregion

		#region Persisting
		public void PersistChanges(object obj)
		{
			PersistChanges(obj, PersistDepth.SingleObject);
		}

		public void PersistChanges(object obj, PersistDepth depth)
		{
			using (Transaction transaction = BeginTransaction())
			{
				transaction.PersistChanges(obj, depth);
				transaction.Commit();
			}
		}

		public void PersistChanges(ICollection objects)
		{
			PersistChanges(objects, PersistDepth.SingleObject);
		}

		public void PersistChanges(ICollection objects, PersistDepth depth)
		{
			using (Transaction transaction = BeginTransaction())
			{
				transaction.PersistChanges(objects, depth);
				transaction.Commit();
			}
		}

		/// <summary>Writes one object as its tracked state asks, then, by depth, its links, pending
		/// parents and tracked children.</summary>
		internal void Persist(Transaction transaction, object obj, PersistDepth depth, Hashtable done)
		{
			if (obj == null || done.Contains(obj))
				return;
			done[obj] = true;
			EntityMap map = mappings[obj.GetType()];
			Entry entry = GetEntry(obj);
			if (entry == null)
				throw NotTracked(obj);

			if (depth == PersistDepth.ObjectGraph)
				foreach (RelationMap relation in map.Relations)
				{
					object parent = relation.Kind == "ManyToOne" ? GetValue(obj, relation.Member) : null;
					Entry parentEntry = parent == null ? null : GetEntry(parent);
					if (parentEntry != null && !parentEntry.Deleted && (parentEntry.State == InitialState.Inserted || parentEntry.State == InitialState.New))
						Persist(transaction, parent, depth, done);
				}

			IObjectNotification notification = obj as IObjectNotification;
			transaction.Remember(obj, entry);
			try
			{
				if (entry.Deleted)
				{
					if (notification != null)
						notification.OnDeleting(transaction);
					Execute(transaction, "delete from " + Name(map.Table) + " where " + Name(map.KeyField) + " = " + Parameter(0), KeyOf(obj));
					EndTracking(obj);
					if (notification != null)
						notification.OnDeleted(transaction);
					return;
				}
				bool insert = entry.State == InitialState.Inserted || entry.State == InitialState.New;
				if (notification != null)
				{
					if (insert)
						notification.OnCreating(transaction);
					else
						notification.OnUpdating(transaction);
				}
				Write(transaction, map, obj, entry, insert);
				entry.State = InitialState.Unchanged;
				if (notification != null)
				{
					if (insert)
						notification.OnCreated(transaction);
					else
						notification.OnUpdated(transaction);
				}
			}
			catch (Exception e)
			{
				if (notification != null)
					notification.OnPersistError(transaction, e);
				throw;
			}

			foreach (RelationMap relation in map.Relations)
			{
				if (relation.Kind == "ManyToMany" && depth != PersistDepth.SingleObject)
					WriteLinks(transaction, relation, entry.Key, GetValue(obj, relation.Member) as IEnumerable);
				else if (relation.Kind == "OneToMany" && depth == PersistDepth.ObjectGraph && GetValue(obj, relation.Member) is IEnumerable)
					foreach (object child in new ArrayList((ICollection) GetValue(obj, relation.Member)))
					{
						Entry childEntry = GetEntry(child);
						if (childEntry != null && (childEntry.Deleted || childEntry.State != InitialState.Unchanged))
							Persist(transaction, child, depth, done);
					}
			}
		}

		private void Write(Transaction transaction, EntityMap map, object obj, Entry entry, bool insert)
		{
			ArrayList fields = new ArrayList();
			ArrayList values = new ArrayList();
			if (map.KeyMember.Length > 0)
			{
				entry.Key = GetValue(obj, map.KeyMember);
				lock (sync)
					identity[IdentityKey(map, entry.Key)] = obj;
			}
			else if (insert)
			{
				fields.Add(map.KeyField);
				values.Add(entry.Key);
			}
			foreach (AttributeMap attribute in map.Attributes)
				if (insert || attribute.Member != map.KeyMember)
				{
					fields.Add(attribute.Field);
					values.Add(GetValue(obj, attribute.Member));
				}
			foreach (RelationMap relation in map.Relations)
				if (relation.Kind == "ManyToOne")
				{
					object parent = GetValue(obj, relation.Member);
					fields.Add(relation.Field);
					values.Add(parent == null ? null : KeyOf(parent));
				}

			string sql;
			if (insert)
			{
				string names = string.Empty, parameters = string.Empty;
				for (int i = 0; i < fields.Count; i++)
				{
					names += (i > 0 ? ", " : string.Empty) + Name((string) fields[i]);
					parameters += (i > 0 ? ", " : string.Empty) + Parameter(i);
				}
				sql = "insert into " + Name(map.Table) + " (" + names + ") values (" + parameters + ")";
			}
			else
			{
				sql = "update " + Name(map.Table) + " set ";
				for (int i = 0; i < fields.Count; i++)
					sql += (i > 0 ? ", " : string.Empty) + Name((string) fields[i]) + " = " + Parameter(i);
				sql += " where " + Name(map.KeyField) + " = " + Parameter(fields.Count);
				values.Add(entry.Key);
			}
			Execute(transaction, sql, values.ToArray());
		}

		private void WriteLinks(Transaction transaction, RelationMap relation, object key, IEnumerable items)
		{
			Execute(transaction, "delete from " + Name(relation.Table) + " where " + Name(relation.Field) + " = " + Parameter(0), key);
			Hashtable written = new Hashtable();
			foreach (object item in items == null ? new ArrayList() : items)
			{
				object itemKey = item == null ? null : KeyOf(item);
				if (itemKey == null || written.Contains(itemKey))
					continue;
				written[itemKey] = true;
				Execute(transaction, "insert into " + Name(relation.Table) + " (" + Name(relation.Field) + ", " + Name(relation.Dest) + ") values (" + Parameter(0) + ", " + Parameter(1) + ")", key, itemKey);
			}
		}
		#endregion

		public Transaction BeginTransaction()
		{
			return new Transaction(this, IsolationLevel.Unspecified);
		}

		public Transaction BeginTransaction(IsolationLevel isolationLevel)
		{
			return new Transaction(this, isolationLevel);
		}

		public void Dispose()
		{
			lock (sync)
			{
				tracked.Clear();
				identity.Clear();
			}
		}
	}

	/// <summary>Reads the rows of a query one object at a time.</summary>
	public class ObjectReader : IDisposable
	{
		private ObjectSpace space;
		private EntityMap map;
		private DataTableReader reader;
		private Hashtable columns;
		private object current;

		internal ObjectReader(ObjectSpace space, EntityMap map, DataTable table)
		{
			this.space = space;
			this.map = map;
			columns = ObjectSpace.Columns(table);
			reader = table.CreateDataReader();
		}

		public bool Read()
		{
			current = reader.Read() ? space.Materialize(map, reader, columns) : null;
			return current != null;
		}

		public object Current()
		{
			return current;
		}

		public void Close()
		{
			reader.Close();
		}

		public void Dispose()
		{
			Close();
		}
	}
}

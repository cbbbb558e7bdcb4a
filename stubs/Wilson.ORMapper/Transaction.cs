// Stand-in for Wilson.ORMapper's Transaction, which no registry serves: one connection and one database
// transaction through which objects are written; a rollback puts the tracked states back as they were.
using System;
using System.Collections;
using System.Data;

namespace Wilson.ORMapper
{
	public class Transaction : IDisposable
	{
		private ObjectSpace space;
		internal IDbConnection connection;
		internal IDbTransaction transaction;
		private ArrayList undo = new ArrayList();
		private bool finished;

		internal Transaction(ObjectSpace space, IsolationLevel isolationLevel)
		{
			this.space = space;
			connection = space.Open();
			transaction = isolationLevel == IsolationLevel.Unspecified ? connection.BeginTransaction() : connection.BeginTransaction(isolationLevel);
		}

		internal void Remember(object obj, ObjectSpace.Entry entry)
		{
			undo.Add(new object[] { obj, entry, entry.State, entry.Deleted });
		}

		public void PersistChanges(object obj)
		{
			PersistChanges(obj, PersistDepth.SingleObject);
		}

		public void PersistChanges(object obj, PersistDepth depth)
		{
			space.Persist(this, obj, depth, new Hashtable(new ReferenceComparer()));
		}

		public void PersistChanges(ICollection objects)
		{
			PersistChanges(objects, PersistDepth.SingleObject);
		}

		public void PersistChanges(ICollection objects, PersistDepth depth)
		{
			Hashtable done = new Hashtable(new ReferenceComparer());
			foreach (object obj in objects)
				space.Persist(this, obj, depth, done);
		}

		public int ExecuteDelete(Type type, string whereClause)
		{
			return space.Execute(this, "delete from " + space.Name(space.mappings[type].Table) + (whereClause.Length > 0 ? " where " + whereClause : string.Empty), null, null);
		}

		public DataSet GetDataSet(string sql)
		{
			DataSet dataSet = new DataSet();
			dataSet.Tables.Add(space.Query(this, sql, null, null));
			return dataSet;
		}

		public void Commit()
		{
			transaction.Commit();
			finished = true;
			undo.Clear();
		}

		public void Rollback()
		{
			if (finished)
				return;
			finished = true;
			for (int i = undo.Count - 1; i >= 0; i--)
			{
				object[] item = (object[]) undo[i];
				ObjectSpace.Entry entry = (ObjectSpace.Entry) item[1];
				entry.State = (InitialState) item[2];
				entry.Deleted = (bool) item[3];
				if (!space.IsTracked(item[0]))
					space.StartTracking(item[0], entry.State);
			}
			undo.Clear();
			transaction.Rollback();
		}

		public void Dispose()
		{
			try { Rollback(); }
			catch {}
			connection.Dispose();
		}
	}

	internal class ReferenceComparer : IEqualityComparer
	{
		public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
		public int GetHashCode(object obj) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj); }
	}
}

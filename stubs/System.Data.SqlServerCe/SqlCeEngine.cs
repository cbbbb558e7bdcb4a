// Stand-in for SQL Server Compact's SqlCeEngine, a database engine no registry serves: the engine is not
// here, so compacting reports that; the program's database runs on MariaDB through the MySql provider.
using System;

namespace System.Data.SqlServerCe
{
	public class SqlCeEngine : IDisposable
	{
		private string connectionString;

		public SqlCeEngine(string connectionString)
		{
			this.connectionString = connectionString;
		}

		public void Compact(string destinationConnectionString)
		{
			throw new NotSupportedException("SQL Server Compact is not available on this machine: " + connectionString);
		}

		public void Dispose()
		{
		}
	}
}

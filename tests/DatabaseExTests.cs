using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Ralrozo.Utility.DatabaseEx;
using Xunit;

namespace Ralrozo.Tests
{
	/// <summary>The library's calls: SqlExec on the SQL Server stand-in, OdbcExec on SQLite through
	/// unixODBC. Each exec class holds its own copy of the rules, so each rule runs on both.</summary>
	[Collection("stand-ins")]
	public class DatabaseExTests
	{
		readonly SqlServerStandIn m_oServer;
		static int s_iTable;

		public DatabaseExTests(SqlServerStandIn server)
		{
			m_oServer = server;
		}

		/// <summary>
		/// Every call names a new temporary file, so odbc tests share no data and each call yields
		/// a distinct connection string.
		/// </summary>
		static string OdbcConnectionString() => "Driver=SQLite3;Database=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db") + ";";

		string ConnectionString(string kind) => kind == "sql" ? m_oServer.ConnectionString("master") : OdbcConnectionString();

		/// <summary>An opened exec with a new table T (Id int, Name nvarchar) holding rows 1 to 5.</summary>
		IDatabaseExec Open(string kind, out string table)
		{
			IDatabaseExec exec = DBExecFactory.Create(ConnectionString(kind), kind);
			Assert.True(exec.Open());
			table = "T" + ++s_iTable;
			// Only failure is checked here, since ExecNoneQuery returns Int32.MinValue when a
			// statement fails.
			Assert.NotEqual(Int32.MinValue, exec.ExecNoneQuery("CREATE TABLE " + table + " (Id INT, Name NVARCHAR(20))"));
			for (int i = 1; i <= 5; i++)
				Assert.Equal(1, exec.ExecNoneQuery("INSERT INTO " + table + " VALUES (" + i + ", 'n" + i + "')"));
			return exec;
		}

		[Fact]
		public void ManagerKeepsOneExecPerConnectionStringOfTheConfiguredKind()
		{
			string connection = OdbcConnectionString();
			// The exec comes back already opened, and the same string gives the same instance. A
			// different string gives a new one.
			IDatabaseExec exec = DBManager.GetDBExec(connection);
			Assert.IsType<OdbcExec>(exec);
			Assert.True(exec.Opened);
			Assert.Same(exec, DBManager.GetDBExec(connection));
			Assert.NotSame(exec, DBManager.GetDBExec(OdbcConnectionString()));
		}

		[Fact]
		public void SystemExecFollowsConnConfig()
		{
			string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", "conn.config");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			string first = OdbcConnectionString(), second = OdbcConnectionString();
			// The trailing line break is expected to be trimmed, because the exec's string must
			// equal first exactly.
			File.WriteAllText(file, first + "\r\n");
			Assert.Equal(first, DBManager.SystemDatabaseExec.ConnectionString);
			Assert.Equal(first, DBManager.GetConfigConnectionString());
			File.WriteAllText(file, second);
			// Moving the write time forward makes the rewritten file's timestamp differ from the
			// first, so the new string must be picked up.
			File.SetLastWriteTime(file, DateTime.Now.AddMinutes(1));
			Assert.Equal(second, DBManager.SystemDatabaseExec.ConnectionString);
			File.Delete(file);
			// Once the file is gone, both calls throw FileNotFoundException, which is what the
			// example program catches.
			Assert.Throws<FileNotFoundException>(() => DBManager.SystemDatabaseExec);
			Assert.Throws<FileNotFoundException>(() => DBManager.GetConfigConnectionString(file));
		}

		[Theory, InlineData("sql"), InlineData("odbc")]
		public void TransactionsCommitRollBackAndRollBackOnAStoredError(string kind)
		{
			using (IDatabaseExec exec = Open(kind, out string table))
			{
				// The rule checked here: TransactionErrorCount is -1 outside a transaction and 0
				// after BeginTrans, and each failed statement adds 1. A commit with a stored error
				// fails and ends the transaction, so the count returns to -1 and a second commit
				// fails. Only row 6 survives.
				Assert.Equal(-1, exec.TransactionErrorCount);
				Assert.True(exec.BeginTrans());
				exec.ExecNoneQuery("INSERT INTO " + table + " VALUES (6, 'kept')");
				Assert.Equal(0, exec.TransactionErrorCount);
				Assert.True(exec.CommitTrans());
				Assert.True(exec.BeginTrans());
				exec.ExecNoneQuery("INSERT INTO " + table + " VALUES (7, 'rolled back')");
				Assert.True(exec.RollbackTrans());
				Assert.True(exec.BeginTrans());
				exec.ExecNoneQuery("INSERT INTO " + table + " VALUES (8, 'failed')");
				Assert.Equal(Int32.MinValue, exec.ExecNoneQuery("INSERT INTO NoSuchTable VALUES (1)"));
				Assert.Equal(1, exec.TransactionErrorCount);
				Assert.False(exec.CommitTrans());
				Assert.Equal(-1, exec.TransactionErrorCount);
				Assert.False(exec.CommitTrans());
				Assert.Equal(new[] { 6 }, exec.ExecDataTable("SELECT Id FROM " + table + " WHERE Id > 5").Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])));
			}
		}

		[Fact]
		public void AFailedCommitIsStoredAndEndsTheTransaction()
		{
			using (IDatabaseExec exec = DBExecFactory.Create(OdbcConnectionString(), "odbc"))
			{
				Assert.True(exec.Open());
				// The deferred foreign key lets the insert succeed, so the violation appears only
				// when the transaction is committed.
				exec.ExecNoneQuery("PRAGMA foreign_keys = ON");
				exec.ExecNoneQuery("CREATE TABLE P (Id INT PRIMARY KEY)");
				exec.ExecNoneQuery("CREATE TABLE C (PId INT REFERENCES P (Id) DEFERRABLE INITIALLY DEFERRED)");
				Assert.True(exec.BeginTrans());
				Assert.Equal(1, exec.ExecNoneQuery("INSERT INTO C VALUES (1)"));
				// The missing parent is found only at the commit.
				Assert.False(exec.CommitTrans());
				Assert.NotNull(exec.LastException);
				Assert.Equal(-1, exec.TransactionErrorCount);
			}
		}

		[Theory, InlineData("sql"), InlineData("odbc")]
		public void FailuresAreStoredRaisedAndSignalled(string kind)
		{
			using (IDatabaseExec exec = Open(kind, out string table))
			{
				List<Exception> raised = new List<Exception>();
				exec.DatabaseException += (sender, e) => { Assert.Same(exec, sender); raised.Add(e); };
				int before = exec.QueryTimes;
				const string bad = "SELECT * FROM NoSuchTable";
				// Seven failing calls follow. Each raises the event once and counts in QueryTimes.
				// ExecDataSet fails with null or false, ExecNoneQuery with Int32.MinValue, and
				// ExecSchema with an empty array.
				Assert.Null(exec.ExecDataTable(bad));
				Assert.False(exec.ExecResult);
				Assert.Null(exec.ExecDataSet(bad));
				Assert.False(exec.ExecDataSet(bad, new DataSet(), "X", 0, 1));
				Assert.Equal(Int32.MinValue, exec.ExecNoneQuery("DELETE FROM NoSuchTable"));
				Assert.Null(exec.ExecReader(bad));
				Assert.Null(exec.ExecScalar(bad));
				Assert.Empty(exec.ExecSchema(new DataSet(), SchemaType.Source, bad));
				Assert.Equal(7, raised.Count);
				Assert.Same(raised.Last(), exec.LastException);
				Assert.Equal(bad, exec.LastCommandText);
				Assert.Equal(before + 7, exec.QueryTimes);
				// A later success sets ExecResult back to true but leaves LastException holding
				// the last failure.
				Assert.Equal(5, Convert.ToInt32(exec.ExecScalar("SELECT count(*) FROM " + table)));
				Assert.True(exec.ExecResult);
				Assert.Same(raised.Last(), exec.LastException);
			}
		}

		[Theory, InlineData("sql"), InlineData("odbc")]
		public void OpenCloseAndTheReadOnlyConnectionString(string kind)
		{
			string connection = ConnectionString(kind);
			using (IDatabaseExec exec = DBExecFactory.Create(connection, kind))
			{
				// Close on an exec that was never opened returns false, and a second Open on an
				// open exec still returns true.
				Assert.False(exec.Close());
				Assert.True(exec.Open());
				Assert.True(exec.Open());
				// While the exec is open, setting ConnectionString throws and the string stays
				// unchanged. After Close it may be set again, and QueryTimes is reset to 0.
				Assert.Throws<DBConnectionStringPropertyReadOnlyException>(() => exec.ConnectionString = "Data Source=elsewhere");
				Assert.Equal(connection, exec.ConnectionString);
				exec.ExecScalar("SELECT 1");
				Assert.Equal(1, exec.QueryTimes);
				Assert.True(exec.Close());
				Assert.Equal(0, exec.QueryTimes);
				Assert.False(exec.Opened);
				exec.ConnectionString = kind == "sql" ? connection.Replace(SqlServerStandIn.Password, "wrong") : "Driver=NoSuchDriver;";
				// A failed Open stores its exception, and BeginTrans then returns false on the
				// unopened exec.
				Assert.False(exec.Open());
				Assert.NotNull(exec.LastException);
				Assert.False(exec.BeginTrans());
			}
		}

		[Theory, InlineData("sql"), InlineData("odbc")]
		public void AnExecBuiltWithoutAStringClosesTheConnectionItMade(string kind)
		{
			// Execs built with no connection string get it set afterwards. Close must still leave
			// their own connection closed.
			using (IDatabaseExec exec = kind == "sql" ? (IDatabaseExec)new SqlExec() : new OdbcExec())
			{
				exec.ConnectionString = ConnectionString(kind);
				Assert.True(exec.Open());
				Assert.True(exec.Close());
				Assert.Equal(ConnectionState.Closed, exec.Connection.State);
			}
		}

		[Theory, InlineData("sql"), InlineData("odbc")]
		public void ParametersSchemaAndPaging(string kind)
		{
			using (IDatabaseExec exec = Open(kind, out string table))
			{
				// Parameters are made from the exec's own connection so they have the provider's
				// type. The sql kind binds by @name, while ODBC binds the positional ? marks in
				// the order the parameters were added.
				IDbCommand factory = exec.Connection.CreateCommand();
				foreach (object value in new object[] { 9, "nine" })
				{
					IDbDataParameter parameter = factory.CreateParameter();
					parameter.ParameterName = value is int ? "@id" : "@name";
					parameter.Value = value;
					exec.Parameters.Add(parameter);
				}
				string marks = kind == "sql" ? "@id, @name" : "?, ?";
				Assert.Equal(1, exec.ExecNoneQuery("INSERT INTO " + table + " VALUES (" + marks + ")"));
				Assert.Equal("nine", exec.ExecScalar("SELECT Name FROM " + table + " WHERE Id = " + marks.Split(',')[0] + " AND Name = " + marks.Split(',')[1]));
				// The list is cleared so that later calls do not carry these parameters.
				exec.Parameters.Clear();

				// A caller may read the adapter before asking for a schema.
				Assert.NotNull(exec.DataAdapter);
				DataTable[] schema = exec.ExecSchema(new DataSet(), SchemaType.Source, "SELECT * FROM " + table);
				Assert.Equal(new[] { "Id", "Name" }, schema.Single().Columns.Cast<DataColumn>().Select(c => c.ColumnName));
				Assert.Equal(0, schema.Single().Rows.Count);

				DataSet page = new DataSet();
				// The start record is zero-based: start 1 with at most 2 records takes the second
				// and third rows, Ids 2 and 3.
				Assert.True(exec.ExecDataSet("SELECT Id FROM " + table + " ORDER BY Id", page, "Page", 1, 2));
				Assert.Equal(new[] { 2, 3 }, page.Tables["Page"].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])));
				Assert.True(exec.ExecDataSet("SELECT Name FROM " + table + " WHERE Id = 1", out DataSet named, "Named"));
				Assert.Equal("n1", named.Tables["Named"].Rows[0][0]);
				using (IDataReader reader = exec.ExecReader("SELECT Id FROM " + table + " ORDER BY Id DESC"))
				{
					Assert.True(reader.Read());
					// The row with Id 9 inserted above is now the highest, so it is read first in
					// descending order.
					Assert.Equal(9, Convert.ToInt32(reader[0]));
				}
			}
		}
	}
}

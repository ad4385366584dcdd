/*
 * Joins the command-line arguments into one SQL statement and runs it through the shared system
 * exec. A statement starting with select is printed as tab-separated rows, with NULL for database
 * nulls, and then a row count; any other statement prints its affected row count. It returns 1
 * when the connection file is missing or the statement failed, else 0.
 */
using System;
using System.Data;
using Ralrozo.Utility.DatabaseEx;

namespace Ralrozo.Utility.DatabaseEx.Example
{
	/// <summary>
	/// 示例：执行命令行给出的 SQL 语句。连接串取自程序目录下的 config\conn.config，
	/// 数据库类型取自 App.config 的 DatabaseType。
	/// </summary>
	class Program
	{
		static int Main( string[] args )
		{
			// With no arguments sql is empty, which does not start with select, so it goes to
			// ExecNoneQuery.
			string sql = String.Join( " ", args );
			IDatabaseExec exec;
			try
			{
				exec = DBManager.SystemDatabaseExec;
			}
			catch( System.IO.FileNotFoundException e )
			{
				Console.WriteLine( e.Message + " " + e.FileName );
				return 1;
			}
			// A statement that returns rows is read into a table; any other gets the affected
			// row count.
			if( sql.TrimStart().StartsWith( "select", StringComparison.OrdinalIgnoreCase ) )
			{
				DataTable table = exec.ExecDataTable( sql );
				// A failed query gives a null table; the failure is then reported below from
				// ExecResult and LastException.
				if( table != null )
				{
					string[] names = new string[ table.Columns.Count ];
					for( int i = 0; i < names.Length; i++ )
						names[ i ] = table.Columns[ i ].ColumnName;
					Console.WriteLine( String.Join( "\t", names ) );
					foreach( DataRow row in table.Rows )
						Console.WriteLine( String.Join( "\t", Array.ConvertAll( row.ItemArray, v => v == DBNull.Value ? "NULL" : v.ToString() ) ) );
					Console.WriteLine( "(" + table.Rows.Count + " rows)" );
				}
			}
			else
			{
				int count = exec.ExecNoneQuery( sql );
				if( exec.ExecResult )
					Console.WriteLine( "(" + count + " rows affected)" );
			}
			exec.Close();
			if( !exec.ExecResult )
			{
				Console.WriteLine( exec.LastException.Message );
				return 1;
			}
			return 0;
		}
	}
}

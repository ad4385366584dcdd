/*
 * Maps a connection-type name to one of four IDatabaseExec implementations, each built from the
 * same connection string. The private constructor leaves the static Create as the only entry
 * point.
 */
using System;

namespace Ralrozo.Utility.DatabaseEx
{
	/// <summary>
	/// 数据库操作类工厂
	/// </summary>
	/// <see cref="IDatabaseExec"/>
	public class DBExecFactory
	{
		private DBExecFactory()
		{
		}

		/// <summary>
		/// 数据库操作类工厂
		/// </summary>
		/// <param name="connectionString">连接字符串</param>
		/// <param name="connectionType">连接类型</param>
		/// <returns>创建好的数据库操作类</returns>
		public static IDatabaseExec Create( string connectionString, string connectionType )
		{
            if (connectionString == null)
                throw new ArgumentNullException("connectionString", "数据库连接串不能为 null。");

			if (connectionType == null)
				throw new ArgumentNullException("connectionType", "数据库连接类型不能为 null。");

			// Matching ignores case, so "SQL Server" and "sqlserver" both reach SqlExec. Any other
			// name, including an empty string, leaves the switch and reaches the throw below.
			switch( connectionType.ToLower() )
			{
				case "odbc":
					return new OdbcExec( connectionString );
				case "oledb":
					return new OleDbExec( connectionString );
				case "oracle":
					return new OracleExec( connectionString );
				case "sql":
                case "sqlserver":
                case "sql server":
					return new SqlExec( connectionString );
			}

            throw new ArgumentException("不能创建连接类型为 " + connectionType + " 的数据库操作对象！", "connectionType");

		}

	}
}

/*
 * Keeps one IDatabaseExec per connection string in a shared Hashtable and tries to open it on each
 * request. The implementation type comes from the DatabaseType app setting, not from the caller.
 * SystemDatabaseExec reads the connection string from config\conn.config under the application
 * base directory. It rereads the file only when its write time is later than the one last seen,
 * then goes through GetDBExec.
 */
using System;
using System.IO;
using System.Collections;
using System.Configuration;

namespace Ralrozo.Utility.DatabaseEx
{
	/// <summary>
	/// 数据库连接管理类
	/// </summary>
	public class DBManager
	{
		/// <summary>
		/// Keyed by the exact connection string. No shown code removes an entry, so each distinct
		/// string keeps its object for the life of the process.
		/// </summary>
		static private Hashtable DBs;
		static private DateTime m_oConfigFileLastWriteTime = DateTime.MinValue;
		static private string m_sConnectionString = null;

		static DBManager()
		{
			DBs = new Hashtable();
		}

		private DBManager()
		{
		}
        
		/// <summary>
		/// 根据数据库连接串取得连接管理对象
        /// 并且，如果当前的数据库处于关闭状态，将打开数据库
        /// 如果打开不成功，将输出错误信息
		/// </summary>
		/// <param name="connectionString">数据库连接串</param>
		/// <returns>Ralrozo.Utility.DatabaseEx.IDatabaseExec 对象</returns>
		public static IDatabaseExec GetDBExec( string connectionString )
		{
			// Locking on the type makes lookup, creation, caching and Open one step, so two
			// threads cannot both create an object for the same string.
			lock( typeof(DBManager) )
			{
				IDatabaseExec dbExec = DBs[ connectionString ] as IDatabaseExec;
				if( dbExec == null )
				{
					string databaseType = System.Configuration.ConfigurationSettings.AppSettings[ "DatabaseType" ];
					// A missing setting, or any value the switch does not recognise, yields
					// SqlExec.
					if( databaseType == null )
						databaseType = "SqlServer";
					switch( databaseType.ToLower() )
					{
						case "odbc":
							dbExec = new OdbcExec( connectionString );
							break;
						case "oledb":
							dbExec = new OleDbExec( connectionString );
							break;
						case "oracle":
							dbExec = new OracleExec( connectionString );
							break;
						default:
							dbExec = new SqlExec( connectionString );
							break;
					}
					DBs[ connectionString ] = dbExec;
				}
                //显示错误信息
                if (!dbExec.Open())
                    System.Console.WriteLine("    打开数据库失败，详细信息：\r\n" + dbExec.LastException.ToString());
                return dbExec;
			}

		}


        /// <summary>
        /// 数据库连接的属性
        /// </summary>
        public static IDatabaseExec SystemDatabaseExec
        {
            get
            {
                //取数据库连接串
                //取建立连接的字符串
                string connFile = System.AppDomain.CurrentDomain.BaseDirectory + @"\config\conn.config";
                if (!File.Exists(connFile))
                    throw new FileNotFoundException("未找到数据库配置文件！", connFile);

                DateTime currentWriteTime = File.GetLastWriteTime(connFile);
                // Reloads when nothing is cached yet or the file was written after the last read.
                // For example, saving the file again at a later time replaces the trimmed cached
                // string on the next get.
                if (m_sConnectionString == null || m_oConfigFileLastWriteTime < currentWriteTime)
                {
                    StreamReader connReader = new StreamReader(connFile);
                    m_sConnectionString = connReader.ReadToEnd().Trim();
                    connReader.Close();
                    m_oConfigFileLastWriteTime = currentWriteTime;
                }
                return DBManager.GetDBExec(m_sConnectionString);
            }
        }
        /// <summary>
        /// 获取数据库配置文件 
        /// </summary>
        /// <param name="path">配置文件名</param>
        public static string GetConfigConnectionString(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("未找到数据库配置文件！", path);
            
                // Unlike SystemDatabaseExec, this rereads and trims the file on every call and
                // caches nothing.
                string connectionString;
                StreamReader connReader = new StreamReader(path);
                connectionString = connReader.ReadToEnd().Trim();
                connReader.Close();
                return connectionString;           
        }

        public static string GetConfigConnectionString()
        {
            // Uses the same path as SystemDatabaseExec, but the result is neither cached nor
            // passed to GetDBExec.
            string connFile = System.AppDomain.CurrentDomain.BaseDirectory + @"\config\conn.config";
            return GetConfigConnectionString(connFile);
        }
	}



}

using System;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;

namespace Ralrozo.Utility.DatabaseEx
{
 	/// <summary>
	/// 基于Microsoft.Data.Odbc的数据库存取类
	/// </summary>
	public sealed class OdbcExec : IDatabaseExec, IDisposable
	{
		///ADO变量部分
		//连接
		private System.Data.Odbc.OdbcConnection m_oConn;
		//数据集
		private OdbcDataAdapter m_oAdpt=null;
		//命令
		private OdbcCommand m_oCmd ;
		//事务
		private OdbcTransaction m_oTrans=null; 
		///状态变量
		//是否自动开启事务标志
		private bool m_bTransaction = false;
		//上次执行的状态
 		private bool m_bExecResult = true;
		/// <summary>
		/// Only a connection built here, with or without a connection string, is owned. Close and
		/// Dispose close and dispose the connection only when this flag is set.
		/// </summary>
		private bool m_bIsConnectionOwner = false;
		///计数器
		//事务错误计数器
		private int m_iTransCount = 0;
		//查询计数器
		private int m_iDbQueryTimes = 0;
		//字符串变量
		//连接字符串
		private string m_sConnectionString ;
		//版本号
		private readonly string m_sVersion = "1.1.5052.60208";
		//存储最后一个错误
		private Exception m_oException;

		///事件部分
        private DatabaseExecExceptionEventHandler m_eDatabaseExceptionEventHandler; //数据库访问引发的异常信息

		/// <summary>
		/// 构造函数
		/// </summary>
		public OdbcExec()
		{
			m_sConnectionString = "";
			m_oConn = new OdbcConnection();
			m_bIsConnectionOwner = true;
			// Every Exec method reuses this one command, so its CommandText, CommandType,
			// Parameters and Transaction carry over from call to call.
			m_oCmd = m_oConn.CreateCommand();
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="connectionString">数据库连接的字符串</param>
		public OdbcExec(string connectionString)
		{
			m_sConnectionString = connectionString;
			m_oConn = new OdbcConnection(m_sConnectionString);
			// This instance created the connection, so it also closes and disposes it.
			m_bIsConnectionOwner = true;
			m_oCmd = m_oConn.CreateCommand();
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="connection">已经创建的数据库连接</param>
		public OdbcExec(OdbcConnection connection)
		{
			m_sConnectionString = connection.ConnectionString;
			m_oConn = connection;
			// The caller keeps ownership of a passed-in connection. Close leaves it open and
			// Dispose does not dispose it.
			m_bIsConnectionOwner = false;
			m_oCmd = m_oConn.CreateCommand();
		}

		/// <summary>
		/// 析构函数
		/// </summary>
		~OdbcExec()
		{
			// With isDisposing false nothing is released here. The connection, command and adapter
			// are left to their own finalizers.
			Dispose(false);
		}

		#region///----------属性----------

		/// <summary>
		/// 获取或设置将向数据源传送的命令类型
		/// </summary>
		public CommandType CommandType
		{
			get{return m_oCmd.CommandType;}
			set{m_oCmd.CommandType = value;}
		}

		
		/// <summary>
		/// 获取或设置数据源的字符串
		/// </summary>
		public string ConnectionString
		{
			get{return m_sConnectionString;}
			set
			{
				// Opened may close a broken connection as a side effect, and the string can then
				// be changed. The chained assignment keeps the cached string and the connection's
				// string identical.
				if(this.Opened)
					throw new DBConnectionStringPropertyReadOnlyException("数据库连接已打开的情况下，ConnectionString属性只读");
				else
					m_oConn.ConnectionString = m_sConnectionString = value;				
			}
		}

		/// <summary>
		/// 获取由数据库连接类对象
		/// </summary>
		public OdbcConnection Connection
		{
			get{return m_oConn;}
		}

		/// <summary>
		/// 获取由数据库连接类对象
		/// </summary>
		IDbConnection IDatabaseExec.Connection
		{
			get{return this.Connection;}
		}

		/// <summary>
		/// 获取数据库适配器类对象
		/// </summary>
		public OdbcDataAdapter DataAdapter
		{
			get
			{
				// Created on first use. The Exec methods reuse this adapter and point its
				// SelectCommand at the shared command.
				if(m_oAdpt == null)
					m_oAdpt = new OdbcDataAdapter();
				return m_oAdpt;
			}
		}

		/// <summary>
		/// 获取数据库适配器类对象
		/// </summary>
		System.Data.Common.DbDataAdapter IDatabaseExec.DataAdapter
		{
			get{return this.DataAdapter;}
		}

		/// <summary>
		/// 获取上个数据库操作的成功与否的标志
		/// </summary>
		public bool ExecResult
		{
			get{return m_bExecResult;}
		}

		/// <summary>
		/// 获取上一个命令的SQL语句
		/// </summary>
		public string LastCommandText
		{
			get{return m_oCmd.CommandText;}
		}

		/// <summary>
		/// 获取上个抛出的异常信息
		/// </summary>
		public Exception LastException
		{
			get{return m_oException;}
		}

		/// <summary>
		/// 获取当前连接的打开关闭状态
		/// </summary>
		public bool Opened
		{
			get
			{
				// Broken is tested first, so a broken connection is closed and reported as not
				// open. Open can then reopen it.
				if((m_oConn.State & System.Data.ConnectionState.Broken) == System.Data.ConnectionState.Broken)
				{
					//(2004-11-30)在断开的情况下将连接关闭再重建连接，返回未连接状态
					try
					{
						// A close error on a broken connection is ignored because only the
						// not-open answer matters here.
						m_oConn.Close();	
					}
					catch
					{/*无操作*/}

					return false;
				}
				else
				{
					return (m_oConn.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open;
				}
			}
		}

		/// <summary>
		/// 获取上个命令的参数集合
		/// </summary>
		public OdbcParameterCollection Parameters
		{
			// This class never clears these, so parameters added for one command are still
			// attached on the next.
			get{return m_oCmd.Parameters;}
		}

		/// <summary>
		/// 获取上个命令的参数集合
		/// </summary>
		IDataParameterCollection IDatabaseExec.Parameters
		{
			get{return this.Parameters;}
		}

		/// <summary>
		/// 获取查询计数器
		/// </summary>
		public int QueryTimes
		{
			get{return m_iDbQueryTimes;}
		}

		/// <summary>
		/// 获取事务错误计数器
		/// </summary>
		public int TransactionErrorCount
		{
			// -1 means no transaction is active. Otherwise this counts errors stored since
			// BeginTrans, for example 2 after two failed ExecNoneQuery calls.
			get{return (m_bTransaction) ? m_iTransCount : -1;}
		}

		/// <summary>
		/// 获取版本号
		/// </summary>
		public string Version
		{
			get{return this.m_sVersion;}
		}

		#endregion

		#region ///----------方法----------
		/// <summary>
		/// 开启事务
		/// </summary>
		public bool BeginTrans()
		{
			try
			{
                // Needs an open connection. On failure the error is stored and the transaction
                // flag stays false.
                m_oTrans = m_oConn.BeginTransaction();
				// The command must carry the pending transaction, because ADO.NET refuses to
				// execute a command without it while the connection has a local transaction.
				m_oCmd.Transaction = m_oTrans;
				// Reset only after BeginTransaction succeeds, so only errors raised inside this
				// transaction decide between commit and rollback.
				m_iTransCount = 0;
				m_bTransaction = true;
			}
			catch (Exception e)
			{
				StoreException(e);
				return false;
			} 

			return true;
		}

		/// <summary>
		/// 关闭数据库连接
		/// </summary>
		public bool Close()
		{
			bool bResult = true;

            //数据库连接已打开
			if(this.Opened)
			{
				// A connection this instance does not own is left open, yet the query counter is
				// still reset and true is returned.
				try
				{
					//关闭数据库连接
					if (m_bIsConnectionOwner && ((m_oConn.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open))m_oConn.Close();
					bResult = false;
				}
				catch (Exception e)
				{
					//抛出异常
					StoreException(e);
				}

				//将查询计数器清零
				m_iDbQueryTimes = 0;
			}

			// Returns true when the connection was open and closing raised no error. Returns false
			// when it was already closed or the close threw.
			return !bResult;

		}
		/// <summary>
		/// 提交事务
		/// </summary>
		public bool CommitTrans()
		{

            bool bResult = false;

			if(m_bTransaction)
			{
				// Any error stored since BeginTrans, including one from Open or Close, turns the
				// commit into a rollback and makes the method return false.
				if(m_iTransCount > 0)
				{
					//如果有出现错误的话，那么回滚事务
					this.RollbackTrans();
				
				}//if
				else
				{
					//没有错误的话那么就正常提交数据库的更改
					try
					{
						m_oTrans.Commit();

						bResult = true;
					}
					catch (Exception e)
					{
						StoreException(e);
					}
				}//else


				//当提交数据库更改的时候把指定的事务对象设置为空，即将其丢弃
				m_oCmd.Transaction = null;

				//设置标志为没有开启事务
				m_bTransaction = false;
			}//if

			// Also false when no transaction was active.
			return bResult;


		}
		/// <summary>
		/// 释放数据
		/// </summary>
		public void Dispose() 
		{
			// 释放资源
			Dispose(true); 

			//当GC垃圾回收的时候，就不再调用对象的Destructor
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// 释放数据
		/// </summary>
		private  void Dispose(bool isDisposing) 
		{
			// Close runs first, so an owned connection is closed and the query counter reset
			// before anything is disposed.
			if(isDisposing)
			{
				//断开数据库连接
				Close();
				if(m_bIsConnectionOwner) m_oConn.Dispose();
				m_oCmd.Dispose();
				if(m_oAdpt != null) m_oAdpt.Dispose();
			}
		}

		/// <summary>
		/// 执行SQL文本，并将该文本中返回的记录集合填充到DataSet对象中
		/// </summary>
		/// <param name="commandText">SQL文本</param>
		/// <returns>返回DataSet对象(当失败时返回null)</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public DataSet ExecDataset(string commandText)
        {
            return this.ExecDataSet(commandText);
        }

		/// <summary>
		/// 执行SQL文本，并将该文本中返回的记录集合填充到DataSet对象中
		/// </summary>
		/// <param name="commandText">SQL文本</param>
		/// <param name="dataSet">DataSet对象</param>
		/// <returns>成功与否</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
        public bool ExecDataset(string commandText, DataSet dataSet)
        {
            return this.ExecDataSet(commandText, dataSet);
        }

		/// <summary>
		/// 执行SQL文本，并将该文本中返回的记录集合填充到DataSet对象中
		/// </summary>
		/// <param name="commandText">SQL文本</param>
		/// <param name="dataSet">DataSet对象</param>
		/// <param name="tableName">表的名称</param>
		/// <returns>成功与否</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
        public bool ExecDataset(string commandText, DataSet dataSet, string tableName)
        {
            return this.ExecDataSet(commandText, dataSet, tableName);
        }

		/// <summary>
		/// 执行SQL文本，并将该文本中返回的记录集合填充到DataSet对象中
		/// </summary>
		/// <param name="commandText">SQL文本</param>
		/// <param name="dataSet">DataSet对象</param>
		/// <param name="tableName">表的名称</param>
		/// <returns>成功与否</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool ExecDataset(string commandText, out DataSet dataSet, string tableName)
		{
			return this.ExecDataSet(commandText, out dataSet, tableName);
		}

		/// <summary>
		/// 执行SQL文本，并将该文本中返回的记录集合填充到DataSet对象中
		/// </summary>
		/// <param name="commandText">SQL文本</param>
		/// <returns>返回DataSet对象(当失败时返回null）</returns>
		public DataSet ExecDataSet(string commandText)
		{
            DataSet ds = new DataSet();

			if(!this.ExecDataset(commandText, ds, null))
			{
				// The partly filled DataSet is dropped, so callers test the result for null.
				ds.Dispose();
				ds = null;
			}

			return ds;
		}

		/// <summary>
		/// 执行SQL文本，并将该文本中返回的记录集合填充到DataSet对象中
		/// </summary>
		/// <param name="commandText">SQL文本</param>
		/// <param name="dataSet">DataSet对象</param>
		/// <returns>成功与否</returns>
		public bool ExecDataSet(string commandText, DataSet dataSet)
		{
			// A null table name makes Fill use the adapter's default table name, "Table".
			return this.ExecDataSet(commandText,dataSet,null);
		}

		/// <summary>
		/// 执行SQL文本，并将该文本中返回的记录集合填充到DataSet对象中
		/// </summary>
		/// <param name="commandText">SQL文本</param>
		/// <param name="dataSet">DataSet对象</param>
		/// <param name="tableName">表的名称</param>
		/// <returns>成功与否</returns>
		public bool ExecDataSet(string commandText, DataSet dataSet, string tableName)
		{
			m_oCmd.CommandText = commandText;

			if(m_oAdpt == null) m_oAdpt = new OdbcDataAdapter();
			m_oAdpt.SelectCommand = m_oCmd;

			try
			{
				// A null name and an empty name both fall back to the default-named table.
				if(tableName != null && tableName != "")
					m_oAdpt.Fill(dataSet,tableName);
				else
					m_oAdpt.Fill(dataSet);

				m_bExecResult = true;
			}
			catch (Exception e)
			{
				m_bExecResult = false;
				StoreException(e);
			}

			// Counted on success and on failure alike. Only Close resets it.
			m_iDbQueryTimes ++;

			return m_bExecResult;
		}

		/// <summary>
		/// 执行SQL文本，并将该文本中返回的记录集合填充到DataSet对象中
		/// </summary>
		/// <param name="commandText">SQL文本</param>
		/// <param name="dataset">DataSet对象</param>
		/// <param name="tableName">表的名称</param>
		/// <returns>成功与否</returns>
		public bool ExecDataSet(string commandText, out DataSet dataset, string tableName)
		{
			dataset = new DataSet();
			return this.ExecDataSet(commandText,dataset,tableName);
		}

		/// <summary>
		/// 执行SQL文本，并将该文本中返回的记录集合填充到DataSet对象中
		/// </summary>
		/// <param name="commandText">SQL文本</param>
		/// <param name="dataSet">DataSet对象</param>
		/// <param name="tableName">表的名称</param>
		/// <param name="startRecord">开始返回记录的下标</param>
		/// <param name="maxRecords">需要返回记录总数</param>
		/// <returns>成功与否</returns>
		public bool ExecDataSet(string commandText, DataSet dataSet, string tableName, int startRecord, int maxRecords)
		{
			m_oCmd.CommandText = commandText;

			if(m_oAdpt == null) m_oAdpt = new OdbcDataAdapter();
			m_oAdpt.SelectCommand = m_oCmd;

			try
			{

				// startRecord is zero-based and maxRecords 0 means all remaining rows. With
				// startRecord 20 and maxRecords 10, the 21st to 30th rows are loaded.
				m_oAdpt.Fill(dataSet, startRecord, maxRecords, tableName);
				m_bExecResult = true;

			}
			catch (Exception e)
			{
				m_bExecResult = false;
				StoreException(e);
			}


			m_iDbQueryTimes ++;

			return m_bExecResult;
		}

		/// <summary>
		/// 执行SQL文本，并将该文本中返回的记录填充到DataTable对象中
		/// </summary>
		/// <param name="commandText">SQL文本</param>
		/// <returns>返回DataTable对象(失败情况下返回null）</returns>
		public DataTable ExecDataTable(string commandText)
		{
            DataTable dt = new DataTable();

			if(!this.ExecDataTable(commandText,dt))
			{
				dt.Dispose();
				dt = null;
			}

			return dt;
		}

		/// <summary>
		/// 执行SQL文本，并将该文本中返回的记录集合填充到DataTable对象中
		/// </summary>
		/// <param name="commandText">SQL文本</param>
		/// <param name="dataTable">DataTable对象</param>
		/// <returns>成功与否</returns>
		public bool ExecDataTable(string commandText, DataTable dataTable)
		{
			m_oCmd.CommandText = commandText;

			if(m_oAdpt == null) m_oAdpt = new OdbcDataAdapter();
   			m_oAdpt.SelectCommand = m_oCmd;

			try
			{
				m_oAdpt.Fill(dataTable);
				m_bExecResult = true;
			}
			catch (Exception e)
			{
				m_bExecResult = false;
				StoreException(e);
			}

			m_iDbQueryTimes ++;

			return m_bExecResult;
		}

		/// <summary>
		/// 执行SQL文本
		/// </summary>
		/// <param name="commandText">SQL文本</param>
		/// <returns>返回数值（失败情况下返回Int32.MinValue）</returns>
		public int ExecNoneQuery(string commandText)
		{
			// Int32.MinValue marks failure because ExecuteNonQuery itself returns -1 for
			// statements other than INSERT, UPDATE and DELETE.
			int iResult = Int32.MinValue;

			m_oCmd.CommandText = commandText;

			try
			{
				iResult = m_oCmd.ExecuteNonQuery();
				m_bExecResult = true;
			}
			catch (Exception e)
			{
				m_bExecResult = false;
				StoreException(e);
			}

			m_iDbQueryTimes ++;

			return iResult;
		}

		/// <summary>
		/// 执行SQL文本
		/// </summary>
		/// <param name="commandText">SQL文本</param>
		/// <returns>返回OdbcDataReader对象（失败情况下返回null）</returns>
		public OdbcDataReader ExecReader(string commandText)
		{
			m_oCmd.CommandText = commandText;

			OdbcDataReader rs;
			try
			{
				// The reader stays open on the shared command and connection until the caller
				// closes it.
				rs = m_oCmd.ExecuteReader();
				m_bExecResult = true;
			}
			catch (Exception e)
			{
				m_bExecResult = false;
				StoreException(e);
				rs = null;
			}

			m_iDbQueryTimes ++;

			return rs;
		}
		/// <summary>
		/// 执行SQL文本
		/// </summary>
		/// <param name="commandText">SQL文本</param>
		/// <returns>返回IDataReader对象（失败情况下返回null）</returns>
		IDataReader IDatabaseExec.ExecReader(string commandText)
		{
			return this.ExecReader(commandText);
		}

		/// <summary>
		/// 执行SQL文本
		/// </summary>
		/// <param name="commandText">SQL文本</param>
		/// <returns>返回在查询结果第一行第一列的数值（正常情况下，该函数返回值不会是null）</returns>
		public object ExecScalar(string commandText)
		{
			m_oCmd.CommandText = commandText;

			object iResult;
			try
			{
				// An empty result set also gives null, and a SQL NULL arrives as DBNull.Value.
				// Null alone does not prove failure, so check ExecResult.
				iResult = m_oCmd.ExecuteScalar();
				m_bExecResult = true;
			}
			catch (Exception e)
			{
				m_bExecResult = false;
				StoreException(e);
				iResult = null;
			}

			m_iDbQueryTimes ++;

			return iResult;
		}

		/// <summary>
		/// 执行SQL文本,并将执行后的表的结构填充到DataSet对象中
		/// </summary>
		/// <param name="dataSet">DataSet对象</param>
		/// <param name="schemaType">SchemaType对象</param>
		/// <param name="commandText">SQL文本</param>
		/// <returns>返回DataTable[]数组对象，其长度为0时，表示失败（为null则出错）</returns>
		public DataTable[] ExecSchema(DataSet dataSet, SchemaType schemaType, string commandText)
		{
            // "Table" matches the name Fill gives an unnamed table, so schema and data land in the
            // same DataTable.
            return this.ExecSchema(dataSet, schemaType, commandText, "Table");
		}

		/// <summary>
		/// 执行SQL文本,并将执行后的表的结构填充到DataSet对象中
		/// </summary>
		/// <param name="dataSet">DataSet对象</param>
		/// <param name="schemaType">SchemaType对象</param>
		/// <param name="commandText">SQL文本</param>
		/// <param name="tableName">表的名称</param>
		/// <returns>返回DataTable[]数组对象，其长度为0时，表示失败（为null则出错）</returns>
		public DataTable[] ExecSchema(DataSet dataSet, SchemaType schemaType, string commandText, string tableName)
		{
			m_oCmd.CommandText = commandText;

			if(m_oAdpt == null)
               m_oAdpt = new OdbcDataAdapter();
			m_oAdpt.SelectCommand = m_oCmd;
			
			DataTable[] dataTables;

			try
			{
				dataTables = m_oAdpt.FillSchema(dataSet, schemaType, tableName);
				m_bExecResult = true;
			}
			catch (Exception e)
			{
				// Failure is signalled by an empty array, never by null.
				dataTables = new DataTable[0];
				m_bExecResult = false;
				StoreException(e);
			}

			m_iDbQueryTimes ++;

			return dataTables;
		}
        #endregion

		#region ///----------事件----------

		/// <summary>
		/// 异常事件
		/// </summary>
		public event DatabaseExecExceptionEventHandler DatabaseException
		{
			add { m_eDatabaseExceptionEventHandler += value;}
			remove { m_eDatabaseExceptionEventHandler -= value;}
		}

        #region 事件处理方法
        /// <summary>
		/// 激发异常事件
		/// </summary>
        /// <param name="e">传递的参数</param>
        private void OnDatabaseExecException(Exception e)
        {
            // Handlers run synchronously inside the caller's catch block. An exception from a
            // handler propagates out of the failing Exec method.
            if (m_eDatabaseExceptionEventHandler != null)
                m_eDatabaseExceptionEventHandler(this, e);
        }


        #endregion

		#endregion 

		#region ///----------方法----------

		/// <summary>
		/// 打开数据库连接
		/// </summary>
		public bool Open()
		{
			// Opened closes a broken connection first, so this branch reopens it as well.
			if(!this.Opened)
			{
				bool bResult = false; //默认失败总是不变的道理
				try
				{
					//打开数据库连接
					m_oConn.Open();
					bResult = true;
				}
				catch (Exception e)
				{
					//抛出异常
					StoreException(e);
				}
				return bResult;
			}//if
			else
				return true;
		}

		/// <summary>
		/// 回滚事务
		/// </summary>
		public bool RollbackTrans()
		{

            bool bResult = false;

			if(m_bTransaction)
			{
				// The command's transaction and the flag are cleared even when Rollback throws, so
				// the object always leaves the transaction state.
				try
				{
					//回滚到事物开始前
					m_oTrans.Rollback();
					bResult = true;
				}
				catch (Exception e)
				{
					StoreException(e);
				}

				//当事务回滚的时候把指定的事务对象设置为空，即将其丢弃
				m_oCmd.Transaction = null;

				//设置事务标志
				m_bTransaction = false;
			}//if

			return bResult;
		}

		/// <summary>
		/// 错误处理函数
		/// </summary>
		/// <param name="e">传递的异常信息</param>
		private void StoreException(Exception e)
		{
			//设置事务计数器
			m_iTransCount ++;

			//存储异常信息
			m_oException = e;
            // Every stored error raises the transaction error count, even outside a transaction.
            // BeginTrans resets it.
            OnDatabaseExecException(e);
		}

		#endregion

	}//OdbcExec
}//NameSpace:Ralrozo.Utility.DatabaseEx

using System;
using System.Data.OracleClient;
using System.Data;

namespace Ralrozo.Utility.DatabaseEx
{
	/// <summary>
	/// Oracle数据库执行类
	/// </summary>	
	public sealed class OracleExec : IDatabaseExec, IDisposable
	{
		#region 私有变量

		/// <summary>
		///  数据库连接字符
		/// </summary>
		private OracleConnection m_oConn;

		/// <summary>
		///  数据库命令
		/// </summary>
		private OracleCommand m_oCmd;
		
		/// <summary>
		/// Created on first use by the DataAdapter property or by a query method, and disposed in
		/// Dispose only if it exists.
		/// </summary>
		private OracleDataAdapter m_oAdpt = null;

		/// <summary>
		/// Set by BeginTrans and only read while m_bTransaction is true. It keeps its value after
		/// the transaction ends.
		/// </summary>
		private OracleTransaction m_oTrans = null;

		/// <summary>
		/// 是否正在准备执行一项事务
		/// </summary>
		private bool m_bTransaction = false;
		
		/// <summary>
		/// 最后一个命令是否执行成功
		/// </summary>
		private bool m_bExecResult = true;

		/// <summary>
		/// 事务性失败重试计数器
		/// </summary>
		private int m_iTransCount = 0;

		/// <summary>
		/// 连接是否归本对象创建和拥有
		/// </summary>
		private bool m_bIsConnectionOwner;

		/// <summary>
		/// 数据库打开的查询计数器
		/// </summary>
		private int m_iDbQueryTimes = 0;
		
		/// <summary>
		///  数据库连接字符串
		/// </summary>
		private string m_sConnectionString;

		/// <summary>
		/// Holds the latest failure from any method. A later success does not clear it, so check
		/// ExecResult before reading it.
		/// </summary>
		private Exception m_oException;

		/// <summary>
		/// OracleExec发生错误时激发的事件委托
		/// </summary>
		private DatabaseExecExceptionEventHandler m_eDatabaseExceptionEventHandler;

		/// <summary>
		/// 组件的版本号
		/// </summary>
		private readonly string m_sVersion = "1.1.5052.60208";
		#endregion

		#region 构造函数和析构函数
		/// <summary>
		/// 无参数构造,创建未设置连接字符串的对象
		/// </summary>
		public OracleExec()
		{
			m_sConnectionString = "";
			m_oConn = new OracleConnection();
			// The connection is created here and owned, so Close closes it and Dispose disposes it.
			m_bIsConnectionOwner = true;
			m_oCmd = m_oConn.CreateCommand();
		}

		/// <summary>
		/// 利用已有的连接字符串创建数据库操作对象
		/// </summary>
		/// <param name="connectionString">数据库连接字符串</param>
		public OracleExec(string connectionString)
		{
			m_sConnectionString = connectionString;
			m_oConn = new OracleConnection(m_sConnectionString);
			// This constructor takes ownership, so Close closes and Dispose disposes the
			// connection built from the string.
			m_bIsConnectionOwner = true;
			m_oCmd = m_oConn.CreateCommand();
		}

		/// <summary>
		/// 利用已有的数据库连接创建操作对象
		/// </summary>
		/// <param name="connection">已经建立的数据库连接</param>
		public OracleExec(OracleConnection connection)
		{
			m_sConnectionString = connection.ConnectionString;
			m_oConn = connection;
			// A connection passed in by the caller stays under the caller's control, and Close and
			// Dispose leave it open.
			m_bIsConnectionOwner = false;
			m_oCmd = m_oConn.CreateCommand();
		}

		/// <summary>
		/// 析构函数
		/// </summary>
		~OracleExec()
		{
			// With false nothing is released, because managed members may already be finalized
			// when the finalizer runs.
			Dispose(false);
		}
		#endregion

		#region 公共属性

		/// <summary>
		/// 获取或设置一个值，该值指示或指定如何解释 CommandText 属性。
		/// </summary>
		public CommandType CommandType
		{
			get { return m_oCmd.CommandType; }
			set { m_oCmd.CommandType = value; }
		}
		/// <summary>
		/// 获取或设置数据库连接字符串
		/// </summary>
		public string ConnectionString
		{
			get { return m_sConnectionString; }
			set
			{
				// Refused while open. Both the cached copy and the connection get the same value,
				// so the getter matches what Open will use.
				if(this.Opened)
					throw new DBConnectionStringPropertyReadOnlyException("数据库连接已打开的情况下，ConnectionString属性只读");
				m_oConn.ConnectionString = m_sConnectionString = value;
			}
		}

		/// <summary>
		/// 获取当前对象拥有的或操作的数据库连接
		/// </summary>
		public OracleConnection Connection
		{
			get { return m_oConn; }
		}
		IDbConnection IDatabaseExec.Connection
		{
			get { return Connection; }
		}

		/// <summary>
		/// 进行数据库操作的数据适配器
		/// </summary>
		public OracleDataAdapter DataAdapter
		{
			get
			{
				// The query methods also create the adapter on demand and point its SelectCommand
				// at the shared command on every call.
				if(m_oAdpt == null)
					m_oAdpt = new OracleDataAdapter();
				return m_oAdpt;
			}
		}
		System.Data.Common.DbDataAdapter IDatabaseExec.DataAdapter
		{
			get { return this.DataAdapter; }
		}

		/// <summary>
		/// 最后一个命令是否执行成功
		/// </summary>
		public bool ExecResult
		{
			get{ return m_bExecResult; }
		}

		/// <summary>
		/// 获取最后一个查询的SQL字符
		/// </summary>
		public string LastCommandText
		{
			// Every query method overwrites the shared command's text before running it, so this
			// shows the last attempt even if it failed.
			get{ return m_oCmd.CommandText; }
		}

		/// <summary>
		/// 获取最后一个异常
		/// </summary>
		public Exception LastException
		{
			get{ return m_oException; }
		}

		/// <summary>
		/// 打开状态是否处于打开状态
		/// </summary>
		public bool Opened
		{
			get
			{
				// A broken connection is closed here as a side effect so that Open can open it
				// again. A failure of that close is ignored because only the state is asked for.
				if((m_oConn.State & System.Data.ConnectionState.Broken) == System.Data.ConnectionState.Broken)
				{
					try
					{
						m_oConn.Close();
					}
					catch{}
					return false;
				}
				return (m_oConn.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open;
			}
		}

		/// <summary>
		/// 获取数据库操作的参数序列
		/// </summary>
		public OracleParameterCollection Parameters
		{
			// Parameters belong to the single shared command and stay attached across calls until
			// the caller clears them.
			get{ return m_oCmd.Parameters; }
		}
		System.Data.IDataParameterCollection IDatabaseExec.Parameters
		{
			get { return Parameters; }
		}

		/// <summary>
		/// 数据库查询的计数器
		/// </summary>
		public int QueryTimes
		{
			get{ return m_iDbQueryTimes; }
		}

		/// <summary>
		/// 当前正在执行的事务的失败次数
		/// </summary>
		public int TransactionErrorCount
		{
			// -1 means no transaction is active. Otherwise this counts every failure stored since
			// BeginTrans, including failures from Open or Close.
			get{ return m_bTransaction ? m_iTransCount : -1; }
		}

		/// <summary>
		/// 组件当前版本号
		/// </summary>
		public string Version
		{
			get{ return m_sVersion; }
		}
		#endregion

		#region 公共方法
		/// <summary>
		/// 开始一个事务操作
		/// </summary>
		/// <returns>开始事务是否成功</returns>
		public bool BeginTrans()
		{
			bool bResult;
			try
			{
				// If the connection is not open this throws and the method returns false. The
				// command must carry the transaction for later calls to run inside it.
				m_oTrans = m_oConn.BeginTransaction();
				m_oCmd.Transaction = m_oTrans;

				// The failure counter is reset only here, so errors from before the transaction do
				// not force CommitTrans to roll back.
				m_iTransCount = 0;
				m_bTransaction = true;
				bResult = true;
			}
				// 异常处理
			catch(Exception e)
			{
				StoreException(e);
				bResult = false;
			}
			return bResult;
		}

		/// <summary>
		/// 无参数的关闭数据库连接的方法
		/// </summary>
		/// <returns>是否中断数据库操作连接成功</returns>
		public bool Close()
		{
			// The result is inverted on return. True only when the connection was open and no step
			// threw. A connection that is already closed gives false.
			bool bResult = true;
			if( this.Opened )
			{
				try
				{
					if(m_oTrans != null)
						m_oTrans.Dispose();
					// Only an owned connection is closed. A caller's connection stays open here.
					if( m_bIsConnectionOwner && ((m_oConn.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open) )
						m_oConn.Close();
					bResult = false;
				}
				catch(Exception e)
				{
					StoreException(e);
				}
				// The reset happens whenever the connection was open, even if closing threw or the
				// connection is not owned.
				m_iDbQueryTimes = 0;	//重置连接内查询计数器
			}
			return !bResult;
		}

		/// <summary>
		/// 提交一个事务操作
		/// </summary>
		/// <returns>是否提交成功</returns>
		public bool CommitTrans()
		{
			bool bResult = false;
			if(m_bTransaction)
			{
				// Any failure stored since BeginTrans turns the commit into a rollback and the
				// method returns false. Example: one failed ExecNoneQuery among five makes the
				// counter 1, and nothing is committed.
				if(m_iTransCount > 0)
					RollbackTrans();
				else
				{
					// 提交事务操作
					try
					{
						m_oTrans.Commit();	
						bResult = true;
					}
					catch(Exception e)
					{
						StoreException(e);
					}
				}

				// 结束事务,事务对象无效
				m_oCmd.Transaction = null;
				m_bTransaction = false;
			}
			return bResult;
		}

		/// <summary>
		/// 实现接口System.IDisposable,释放本类的资源
		/// </summary>
		public void Dispose()
		{
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 执行资源释放的方法
        /// </summary>
        /// <param name="isDisposing">是否仍然继续 </param>
        private void Dispose(bool isDisposing)
        {
            // Members are released only on the explicit Dispose path. Close runs first so an owned
            // connection is closed before it is disposed.
            if (isDisposing)
            {
                this.Close();
                if (m_bIsConnectionOwner)
                    m_oConn.Dispose();
                m_oCmd.Dispose();
                if(m_oAdpt!=null)
                    m_oAdpt.Dispose();
            }
        }

		/// <summary>
		/// 执行查询并返回数据表
		/// </summary>
		/// <param name="commandText">查询的SQL语句</param>
		/// <returns>查询得到的数据集,如果查询失败返回null</returns>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public DataSet ExecDataset(string commandText)
		{
			return ExecDataSet(commandText);
		}
		/// <summary>
		/// 将查询得到的表添加到数据集中
		/// </summary>
		/// <param name="commandText">查询的SQL语句</param>
		/// <param name="dataSet">将要添加数据表的数据集</param>
		/// <returns>是否添加成功</returns>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool ExecDataset(string commandText,DataSet dataSet)
		{
			return ExecDataSet(commandText, dataSet);
		}
		/// <summary>
		/// 将查询得到的表添加到数据集中
		/// </summary>
		/// <param name="commandText">查询的SQL语句</param>
		/// <param name="dataSet">将要添加数据表的数据集</param>
		/// <param name="tableName">数据集中表的名称</param>
		/// <returns>是否添加成功</returns>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool ExecDataset(string commandText, DataSet dataSet, string tableName)
		{
			return ExecDataSet(commandText, dataSet, tableName);
		}
		/// <summary>
		/// 将查询得到的表作为数据集返回
		/// </summary>
		/// <param name="commandText">查询的SQL语句</param>
		/// <param name="dataSet">将要添加数据表的数据集</param>
		/// <param name="tableName">数据集中表的名称</param>
		/// <returns>是否添加成功</returns>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool ExecDataset(string commandText, out DataSet dataSet, string tableName)
		{
			return ExecDataSet(commandText, out dataSet, tableName);
		}

		/// <summary>
		/// 执行查询并返回数据表
		/// </summary>
		/// <param name="commandText">查询的SQL语句</param>
		/// <returns>查询得到的数据集,如果查询失败返回null</returns>
		public DataSet ExecDataSet(string commandText)
		{
			// On failure the partly filled set is disposed and null is returned, so callers test
			// for null.
			DataSet result = new DataSet();
			if (!ExecDataSet(commandText, result, null))
			{
				result.Dispose();
				result = null;
			}
			return result;
		}
		/// <summary>
		/// 将查询得到的表添加到数据集中
		/// </summary>
		/// <param name="commandText">查询的SQL语句</param>
		/// <param name="dataSet">将要添加数据表的数据集</param>
		/// <returns>是否添加成功</returns>
		public bool ExecDataSet(string commandText, DataSet dataSet)
		{
			return ExecDataSet(commandText, dataSet, null);
		}
		/// <summary>
		/// 将查询得到的表添加到数据集中
		/// </summary>
		/// <param name="commandText">查询的SQL语句</param>
		/// <param name="dataSet">将要添加数据表的数据集</param>
		/// <param name="tableName">数据集中表的名称</param>
		/// <returns>是否添加成功</returns>
		public bool ExecDataSet(string commandText, DataSet dataSet, string tableName)
		{
			m_oCmd.CommandText = commandText;
			if(m_oAdpt == null)
				m_oAdpt = new OracleDataAdapter();
			m_oAdpt.SelectCommand = m_oCmd;
			try
			{
				// An empty or null name falls back to the adapter's default table name, the same
				// "Table" that ExecSchema passes by default.
				if(tableName == null || tableName == "")
					m_oAdpt.Fill(dataSet);
				else
					m_oAdpt.Fill(dataSet, tableName);
				m_bExecResult = true;
			}
			catch(Exception e)
			{
				m_bExecResult = false;
				// StoreException raises DatabaseException synchronously inside this catch, so an
				// exception thrown by a handler escapes this method.
				StoreException(e);
			}
			// 库内查询计数器加一
			m_iDbQueryTimes ++;
			// The counter was raised on failure too, so QueryTimes counts attempts, not successful
			// queries.
			return m_bExecResult;
		}
		/// <summary>
		/// 将查询得到的表作为数据集返回
		/// </summary>
		/// <param name="commandText">查询的SQL语句</param>
		/// <param name="dataSet">将要添加数据表的数据集</param>
		/// <param name="tableName">数据集中表的名称</param>
		/// <returns>是否添加成功</returns>
		public bool ExecDataSet(string commandText, out DataSet dataSet, string tableName)
		{
			dataSet = new DataSet();
			return ExecDataSet(commandText, dataSet, tableName);
		}

        /// <summary>
        /// 支持分页查询的方法
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="dataSet">输出到的数据集</param>
        /// <param name="tableName">数据集中的表名</param>
        /// <param name="startRecord">开始的记录</param>
        /// <param name="maxRecords">最大的输出记录数</param>
        /// <returns>查询是否成功</returns>
        public bool ExecDataSet(string commandText, DataSet dataSet, string tableName, int startRecord, int maxRecords)
        {
            m_oCmd.CommandText = commandText;
            if (m_oAdpt == null)
                m_oAdpt = new System.Data.OracleClient.OracleDataAdapter();
            m_oAdpt.SelectCommand = m_oCmd;
            try
            {
                // Rows before startRecord are read and skipped. With startRecord 20 and maxRecords
                // 10, the rows numbered 20 to 29 from zero are added. A maxRecords of 0 returns
                // every row from startRecord on.
                m_oAdpt.Fill(dataSet, startRecord, maxRecords, tableName);
                m_bExecResult = true;
            }
            catch (Exception e)
            {
                m_bExecResult = false;
                StoreException(e);
            }
            // 库内查询计数器加一
            m_iDbQueryTimes++;
            return m_bExecResult;
        }

		/// <summary>
		/// 通过SQL语句获取数据表
		/// </summary>
		/// <param name="commandText">执行的SQL语句</param>
		/// <returns>查询结果的数据表</returns>
		public DataTable ExecDataTable(string commandText)
		{
			DataTable result = new DataTable();
			if(!ExecDataTable(commandText, result))
			{
				result.Dispose();
				result = null;
			}
			return result;
		}
		/// <summary>
		/// 将查询结果填充到数据表中
		/// </summary>
		/// <param name="commandText">执行的SQL语句</param>
		/// <param name="dataTable">存储查询结果的数据表</param>
		/// <returns>存储查询结果是否成功</returns>
		public bool ExecDataTable(string commandText, DataTable dataTable)
		{
			m_oCmd.CommandText = commandText;
			if(m_oAdpt == null)
				m_oAdpt = new OracleDataAdapter();
			m_oAdpt.SelectCommand = m_oCmd;
			try
			{
				m_oAdpt.Fill(dataTable);
				m_bExecResult = true;
			}
			catch(Exception e)
			{
				m_bExecResult = false;
				StoreException(e);
			}
			// 库内查询计数器加一
			m_iDbQueryTimes ++;
			return m_bExecResult;
		}

		/// <summary>
		/// 通过命令对象对象执行一次查询
		/// </summary>
		/// <param name="commandText">执行的命令</param>
		/// <returns>一个int型数据，代表被count数</returns>
		public int ExecNoneQuery(string commandText)
		{
			// Int32.MinValue marks failure because ExecuteNonQuery itself returns -1 for
			// statements other than insert, update and delete.
			int iResult = Int32.MinValue;
			m_oCmd.CommandText = commandText;
			try
			{
				iResult = m_oCmd.ExecuteNonQuery();
				m_bExecResult = true;
			}
			catch(Exception e)
			{
				m_bExecResult = false;
				StoreException(e);
			}
			// 库内查询计数器加一
			m_iDbQueryTimes ++;
			return iResult;
		}

		/// <summary>
		/// 执行一次数据库读取，得到一个快照数据集合
		/// </summary>
		/// <param name="commandText">SQL语句</param>
		/// <returns>快照数据集合</returns>
		public OracleDataReader ExecReader(string commandText)
		{
			m_oCmd.CommandText = commandText;
			OracleDataReader oSnapShot;
			try
			{
				// The reader is returned open and is never closed here. The connection stays in
				// use by it until the caller closes it.
				oSnapShot = m_oCmd.ExecuteReader();
				m_bExecResult = true;
			}
				// 异常处理
			catch(Exception e)
			{
				m_bExecResult = false;
				StoreException(e);
				oSnapShot = null;
			}
			// 库内查询计数器加一
			m_iDbQueryTimes ++;
			return oSnapShot;
		}
		IDataReader IDatabaseExec.ExecReader(string commandText)
		{
			return ExecReader(commandText);
		}

		/// <summary>
		/// 执行一次数据库读取，得到首行首列的值
		/// </summary>
		/// <param name="commandText">SQL语句</param>
		/// <returns>首行首列的内容，出错时返回null</returns>
		public object ExecScalar(string commandText)
		{
			m_oCmd.CommandText = commandText;
			object result;
			try
			{
				// Null also comes back when the query returns no rows, and a database NULL comes
				// back as DBNull. Use ExecResult to tell a failure apart.
				result = m_oCmd.ExecuteScalar();
				m_bExecResult = true;
			}
			catch(Exception e)
			{
				m_bExecResult = false;
				StoreException(e);
				result = null;
			}
			// 库内查询计数器加一
			m_iDbQueryTimes ++;
			return result;
		}


		/// <summary>
		/// 利用数据库的原数据对象构建数据表
		/// </summary>
		/// <param name="dataSet">存储构建返回表的数据集</param>
		/// <param name="schemaType">进行数据库操作的语言类型</param>
		/// <param name="commandText">SQL 语句。</param>
		/// <returns>一个 DataTable 对象，或若干个 DataTable 对象的数组，这些对象包含了调用该语句返回的架构。</returns>
		public DataTable[] ExecSchema(DataSet dataSet,SchemaType schemaType,string commandText)
		{
			// The default name matches the one Fill uses when no table name is given.
			return ExecSchema(dataSet, schemaType, commandText, "Table");
		}
		/// <summary>
		/// 利用数据库的原数据对象构建数据表
		/// </summary>
		/// <param name="dataSet">存储构建返回表的数据集</param>
		/// <param name="schemaType">进行数据库操作的语言类型</param>
		/// <param name="commandText">SQL 语句。</param>
		/// <param name="tableName">返回表的名称</param>
		/// <returns>一个 DataTable 对象，或若干个 DataTable 对象的数组，这些对象包含了调用该语句返回的架构。</returns>
		public DataTable[] ExecSchema(DataSet dataSet,SchemaType schemaType,string commandText,string tableName)
		{
			m_oCmd.CommandText = commandText;
			if(m_oAdpt == null)
				m_oAdpt = new OracleDataAdapter();
			m_oAdpt.SelectCommand = m_oCmd;
			DataTable[] result;
			try
			{
				result = m_oAdpt.FillSchema(dataSet,schemaType,tableName);
				m_bExecResult = true;
			}
			catch(Exception e)
			{
				// An empty array is returned on failure rather than null, so callers can iterate
				// without a null check.
				result = new DataTable[0];
				m_bExecResult = false;
				StoreException(e);
			}
			// 库内查询计数器加一
			m_iDbQueryTimes ++;
			return result;
		}

		/// <summary>
		///  处理OracleExec数据库异常事件
		/// </summary>
		private void OnDatabaseExecException(Exception e)
		{
			// 如果没有响应程序,不引发事件
			if(m_eDatabaseExceptionEventHandler != null)
				m_eDatabaseExceptionEventHandler(this, e);
		}

		/// <summary>
		/// 打开数据库连接
		/// </summary>
		public bool Open()
		{
			// If the connection is already open this returns true without touching the connection
			// or recording anything.
			if(!this.Opened)
			{
				bool e = false;
				try
				{
					m_oConn.Open();
					e = true;
				}
				catch(Exception ex)
				{
					StoreException(ex);
				}
				return e;
			}
			else
				return true;
		}

		/// <summary>
		/// 回滚一个事务操作
		/// </summary>
		/// <returns>是否回滚成功</returns>
		public bool RollbackTrans()
		{
			bool bResult = false;
			if(m_bTransaction)
			{
				try
				{
					m_oTrans.Rollback();
					bResult = true;
				}
					// 异常处理
				catch(Exception e)
				{
					StoreException(e);
				}

				// 结束事务,事务对象无效
				m_oCmd.Transaction = null;
				// Cleared even when the rollback threw, so TransactionErrorCount reads -1
				// afterwards.
				m_bTransaction = false;
			}
			return bResult;
		}

		/// <summary>
		/// 私有函数，保存最后一个异常，触发异常错误事件
		/// </summary>
		/// <param name="e">保存的异常</param>
		private void StoreException(Exception e)
		{
			// 事务工作计数器
			m_iTransCount ++;

			// 异常处理
			m_oException = e;

			// 激发异常事件
			OnDatabaseExecException(e);
		}
		#endregion

		#region 事件
		/// <summary>
		/// 当用当前连接数据库发生异常时激发
		/// </summary>
		public event DatabaseExecExceptionEventHandler DatabaseException
		{
			add{ m_eDatabaseExceptionEventHandler += value; }
			remove{ m_eDatabaseExceptionEventHandler -= value; }
		}
		#endregion
	}
}

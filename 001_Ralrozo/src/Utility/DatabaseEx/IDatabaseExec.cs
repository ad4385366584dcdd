using System;
using System.Data;
using System.Data.Common;

namespace Ralrozo.Utility.DatabaseEx
{
    /// <summary>
    /// 定义类型、方法或其他成员的可视状态。
    /// </summary>
    public interface IDatabaseExec : IDisposable
    {
        /// <summary>
        /// 获取或设置数据库的连接字符串。
        /// </summary>
        /// 
        /// <value></value>
        /// <returns>
        /// 一个字符串，包含要重新指定的连接字符串。
        /// </returns>
        /// <exception cref="T:System.ArgumentException">执行连接时有问题。
        ///                 </exception><exception cref="T:System.InvalidOperationException">连接字符串无效，或不支持建立的连接类型的语法。
        ///                 </exception>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
        [System.ComponentModel.Description("获取或设置数据库的连接字符串")]
        string ConnectionString { get; set; }

        /// <summary>
        /// 获取或设置命令对象(如SQL语句等)
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
        [System.ComponentModel.Description("指示或指定如何解释 CommandText 属性。")]
        CommandType CommandType { get; set; }

        /// <summary>
        /// 获取数据库连接对象
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
        [System.ComponentModel.Description("获取数据库连接对象")]
        IDbConnection Connection { get; }

        /// <summary>
        /// 获取IDataAdapter对象
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
        [System.ComponentModel.Description("获取IDataAdapter对象")]
        DbDataAdapter DataAdapter { get; }

        /// <summary>
        /// 返回最后一次执行SQL语句是否执行成功
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
        [System.ComponentModel.Description("获取最后一次SQL语句是否成功执行")]
        bool ExecResult { get; }

        /// <summary>
        /// 获取最后一个执行的SQL语句
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
        [System.ComponentModel.Description("获取本次连接打开后执行过的最后一次查询语句")]
        string LastCommandText { get; }

        /// <summary>
        /// 最后一个异常对像
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
        [System.ComponentModel.Description("获取本次连接打开后的最后一个错误信息")]
        System.Exception LastException { get; }


        /// <summary>
        /// 检测连接是否已打开
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
        [System.ComponentModel.Description("获取当前数据库连接状态是否已打开")]
        bool Opened { get; }

        /// <summary>
        /// 返回执行SQL语句时的参数集合
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
        [System.ComponentModel.Description("获取执行数据库操作时使用的参数信息")]
        System.Data.IDataParameterCollection Parameters { get; }

        /// <summary>
        /// 获得执行的SQL语句次数
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
        [System.ComponentModel.Description("获取已执行SQL语句次数")]
        int QueryTimes { get; }

        /// <summary>
        /// 当前事务处理过程中的异常数量
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
        [System.ComponentModel.Description("返回当前事务处理过程中的异常数目，未启动事务时返回-1")]
        int TransactionErrorCount { get; }

        /// <summary>
        /// Read-only in this contract with no setter, so every implementation supplies its own
        /// value and callers cannot change it through this interface.
        /// </summary>
        string Version { get; }


        /// <summary>
        /// 开始事务。专家建议您不要将事务处理置于嵌套状态，也不要进行显式的事务级别控制。通常，仅当在分布式环境中或调用显式选择
        ///                 级别的方法（如 ODBCConnection 和 OleDbConnection）的代码中显式地使用类型化的连接时，才使用嵌套事务。事务也可以通过诸如 Ole DB
        ///                 及 System.EnterpriseServices 等较大的事务结构进行显式控制。</summary>
        /// 开始事物
        /// <PermissionSet><IPermission class="System.Security.Permissions.FileIOPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Write="$AppDir$" PathDiscovery="$AppDir$" /><IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="UnmanagedCode, Execution" /></PermissionSet>
        bool BeginTrans();

        /// <summary>关闭与数据库的连接</summary>
        /// 连接是否已关闭
        /// <PermissionSet><IPermission class="System.Data.OleDb.OleDbPermission, System.Data, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" /><IPermission class="System.Diagnostics.EventLogPermission, System, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Unrestricted="true" /><IPermission class="System.Diagnostics.PerformanceCounterPermission, System, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Unrestricted="true" /><IPermission class="System.Security.Permissions.FileIOPermission, mscorlib, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Unrestricted="true" /><IPermission class="System.Security.Permissions.RegistryPermission, mscorlib, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Unrestricted="true" /><IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="UnmanagedCode, ControlPrincipal" /></PermissionSet>
        bool Close();

        /// <summary>提交事务</summary>
        /// 提交事务是否成功
        /// <PermissionSet><IPermission class="System.Security.Permissions.FileIOPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Write="$AppDir$" PathDiscovery="$AppDir$" /><IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="UnmanagedCode, Execution" /></PermissionSet>
        bool CommitTrans();


        /// <summary>
        /// 获取一个DATASET集合
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        System.Data.DataSet ExecDataSet(string commandText);

        /// <summary>
        /// 执行SELECT语句，将结果保存到DataSet数据集变量中，默认DataSet内表名为"Table"
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="dataSet">返回填充结果的数据集对象</param>
        /// <returns>返回是否执行SQL语句成功</returns>
        bool ExecDataSet(string commandText, System.Data.DataSet dataSet);

        /// <summary>
        /// 执行SQL语句，将结果保存到DataSet数据集变量中，返回DataSet数据集变量
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="dataSet">指定DataSet对象</param>
        /// <param name="tableName">指定数据集内的表名</param>
        /// <returns>是否执行成功</returns>
        bool ExecDataSet(string commandText, System.Data.DataSet dataSet, string tableName);

        /// <summary>
        /// 执行SQL语句，将结果保存到DataSet数据集变量中，返回DataSet数据集变量
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="dataSet">输出DataSet</param>
        /// <param name="tableName">要存入的表名</param>
        /// <returns>返回是否成功创建</returns>
        bool ExecDataSet(string commandText, out System.Data.DataSet dataSet, string tableName);


        /// <summary>
        /// 执行SQL语句，将结果保存到DataSet数据集变量中，返回DataSet数据集变量
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="dataSet">指定DataSet对象</param>
        /// <param name="tableName">指定数据集内的表名</param>
        /// <param name="startRecord">起始记录</param>
        /// <param name="maxRecords">最大记录数目</param>
        /// <returns>是否执行成功</returns>
        bool ExecDataSet(string commandText, System.Data.DataSet dataSet, string tableName, int startRecord, int maxRecords);


        /// <summary>
        /// 获取一个table集合
        /// </summary>
        /// <param name="commandText">可执行的sql语句</param>
        /// <returns></returns>
        System.Data.DataTable ExecDataTable(string commandText);

        /// <summary>
        /// 执行SELECT语句，将结果保存到DataTable数据表中
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="dataTable">指定存放结果的DataTable对象</param>
        /// <returns>是否执行成功</returns>
        bool ExecDataTable(string commandText, System.Data.DataTable dataTable);

        /// <summary>
        /// 执行SQL语句，返回受影响的行数
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>
        ///                     If the number of rows affected is less than 0, a value of -1 is returned. The number of rows affected is
        ///                     based on the number of rows processed by the most recently executed DML statement. For example, suppose
        ///                     the SQL statement inserts a single record into the database. If the OracleCommand.ExecuteNonQuery method
        ///                     is being used, the return value is 1. Otherwise, if the SQL statement's affected rows count is 0, the
        ///                     return value is 0.
        ///                 </returns>
        /// <remarks>
        /// <para>当使用Insert, Delete,和 Update时，返回被影响的行数。如果已设置View</para>
        /// <para>当使用 Select 返回值为-1</para>
        /// <para>当使用RowUpdated (via Update)和发生错误状态为"SkipCurrentRow"时返回值为-1。</para>
        /// </remarks>
        /// <example>
        /// <para>如果你执行Insert、Update、Delete 命令而SQL Server,OraClient 返回-1,ODBC 和 OLE DB 返回0。</para>
        /// <pre>int result=ExecNoneQuery(sql);</pre>
        /// <pre>if(result&lt;=0)MessageBox.Show("执行没有结果返回");</pre>
        /// <pre>else MessageBox.Show("执行完毕");</pre>
        /// </example>
        int ExecNoneQuery(string commandText);

        /// <summary>
        /// 获取一个datareader集合
        /// </summary>
        /// <param name="commandText">可执行的sql语句</param>
        /// <returns></returns>
        System.Data.IDataReader ExecReader(string commandText);

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="commandText">查询SQL语句</param>
        /// <returns>返回结果集中第一行第一列的值</returns>
        object ExecScalar(string commandText);


        /// <summary>
        /// Returns an array because one command can yield several result sets, each giving one
        /// schema table. SchemaType.Mapped applies the adapter's table and column mappings to the
        /// names, while SchemaType.Source keeps the names as the data source reports them. This
        /// overload takes no table name; use the overload with tableName to choose the name
        /// instead.
        /// </summary>
        System.Data.DataTable[] ExecSchema(System.Data.DataSet dataSet, System.Data.SchemaType schemaType, string commandText);

        /// <summary>
        /// 根据 SQL语句生成 结构化表
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="schemaType"></param>
        /// <param name="commandText"></param>
        /// <param name="tableName">自定义表名</param>
        /// <returns></returns>
        System.Data.DataTable[] ExecSchema(System.Data.DataSet dataSet, System.Data.SchemaType schemaType, string commandText, string tableName);


        /// <summary>
        /// 打开一个连接
        /// </summary>
        /// 连接是否已打开
        /// <PermissionSet><IPermission class="System.Security.Permissions.FileIOPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Write="$AppDir$" PathDiscovery="$AppDir$" /><IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="UnmanagedCode, Execution" /></PermissionSet>
        bool Open();


        /// <summary>撤消事务</summary>
        /// 回滚事务是否成功
        /// <PermissionSet><IPermission class="System.Security.Permissions.FileIOPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Write="$AppDir$" PathDiscovery="$AppDir$" /><IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="UnmanagedCode, Execution" /></PermissionSet>
        bool RollbackTrans();

        /// <summary>
        /// C# is case-sensitive, so ExecDataset and ExecDataSet are separate members with matching
        /// parameter lists. EditorBrowsableState.Never only hides this set from completion lists:
        /// it can still be called, and every implementation must still provide all four overloads.
        /// Keep their behaviour in step with the matching ExecDataSet overloads, so that a caller
        /// gets the same result whichever spelling it uses.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        System.Data.DataSet ExecDataset(string commandText);

        /// <summary>
        /// 执行SELECT语句，将结果保存到DataSet数据集变量中，默认DataSet内表名为"Table"
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="dataSet">返回填充结果的数据集对象</param>
        /// <returns>返回是否执行SQL语句成功</returns>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        bool ExecDataset(string commandText, System.Data.DataSet dataSet);

        /// <summary>
        /// 执行SQL语句，将结果保存到DataSet数据集变量中，返回DataSet数据集变量
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="dataSet">指定DataSet对象</param>
        /// <param name="tableName">指定数据集内的表名</param>
        /// <returns>是否执行成功</returns>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        bool ExecDataset(string commandText, System.Data.DataSet dataSet, string tableName);

        /// <summary>
        /// 执行SQL语句，将结果保存到DataSet数据集变量中，返回DataSet数据集变量
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="dataSet">输出DataSet</param>
        /// <param name="tableName">要存入的表名</param>
        /// <returns>返回是否成功创建</returns>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        bool ExecDataset(string commandText, out System.Data.DataSet dataSet, string tableName);

        /// <summary>
        /// 数据库通讯异常事件
        /// </summary>
        event DatabaseExecExceptionEventHandler DatabaseException;
    }
}

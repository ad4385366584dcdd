using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using Ralrozo.Win.SqlDataToScript;
using Xunit;

namespace Ralrozo.Tests
{
	/// <summary>SqlDataToScript's jobs, driven through FormMain and FormLogin on the SQL Server stand-in.</summary>
	[Collection("stand-ins")]
	public class SqlDataToScriptTests : IDisposable
	{
		readonly SqlServerStandIn m_oServer;
		/// <summary>
		/// Holds the forms a test creates so Dispose can free them once the test ends.
		/// </summary>
		readonly List<Form> m_oForms = new List<Form>();
		readonly List<string> m_oMessages = new List<string>();

		public SqlDataToScriptTests(SqlServerStandIn server)
		{
			m_oServer = server;
		}

		public void Dispose()
		{
			Ui.StopAnswering();
			foreach (Form form in m_oForms)
				form.Dispose();
		}

		FormMain Start(string password, bool cancel = false)
		{
			FormMain main = new FormMain();
			m_oForms.Add(main);
			Ui.Answer("FormLogin", login =>
			{
				// The server is given as address, comma, port, which is how SQL Server names a
				// non-default port.
				Ui.Get<ComboBox>(login, "CbxSqlServer").Text = "127.0.0.1," + m_oServer.Port;
				Ui.Get<RadioButton>(login, "RdoSqlServer").Checked = true;
				Ui.Get<TextBox>(login, "TxtUserName").Text = "sa";
				Ui.Get<TextBox>(login, "TxtUserPwd").Text = password;
				// With cancel the dialog closes without connecting, leaving the main window with
				// an empty tree. The tests that need no database use this.
				Ui.Get<Button>(login, cancel ? "BtnCancel" : "BtnOK").PerformClick();
			});
			// FormMain_Load opens the login dialog at once.
			main.Show();
			return main;
		}

		FormMain Connect() => Start(SqlServerStandIn.Password);

		static TreeNode Node(FormMain main, string database, string table = null)
		{
			// Nodes[0] is the server, its children are the databases, and their children are the
			// tables, each matched by exact text. First throws if a name is missing.
			TreeNode db = Ui.Get<TreeView>(main, "TreeMain").Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == database);
			return table == null ? db : db.Nodes.Cast<TreeNode>().First(n => n.Text == table);
		}

		static string Script(FormMain main, string database, string table)
		{
			Ui.Get<TreeView>(main, "TreeMain").SelectedNode = Node(main, database, table);
			return Editor(main);
		}

		/// <summary>
		/// Both \r\n and a lone \r become \n, so the expected scripts can be written with \n only.
		/// </summary>
		static string Editor(FormMain main) => Ui.Get<NumberedRichTextBox>(main, "NumberedRichText").Content.Text.Replace("\r\n", "\n").Replace("\r", "\n");

		static string Status(FormMain main) => Ui.Get<StatusBar>(main, "StatusMain").Panels[0].Text;

		/// <summary>
		/// This reads the form's private m_oScriptOption, so changes made through it apply to the
		/// next script run without opening the dialog.
		/// </summary>
		static ScriptOptions Options(FormMain main) => Ui.Get<ScriptOptions>(main, "m_oScriptOption");

		[Fact]
		public void StartShowsTheWindowWithItsIconsAndTheLoginDialog()
		{
			FormMain main = Start(null, cancel: true);
			Assert.True(main.Visible);
			Assert.NotNull(main.Icon);
			Assert.NotNull(Ui.Get<NotifyIcon>(main, "NotiIcon").Icon);
			Assert.Empty(Ui.Get<TreeView>(main, "TreeMain").Nodes);
			// With the login cancelled, no executor is created.
			Assert.Null(Ui.Get<object>(main, "m_oDBExec"));
		}

		[Fact]
		public void LoginBuildsTheConnectionString()
		{
			FormLogin login = new FormLogin();
			m_oForms.Add(login);
			Assert.Equal("(local)", Ui.Get<ComboBox>(login, "CbxSqlServer").Text);
			// The login panel starts disabled, so the default is Windows authentication: OK then
			// yields integrated security against master on (local).
			Assert.False(Ui.Get<Panel>(login, "PnlLogin").Enabled);
			Ui.Raise(login, "BtnOK_Click");
			SqlConnectionStringBuilder windows = new SqlConnectionStringBuilder(login.ConnectionString);
			Assert.True(windows.IntegratedSecurity);
			Assert.Equal("master", windows.InitialCatalog);
			Ui.Get<RadioButton>(login, "RdoSqlServer").Checked = true;
			// Choosing SQL Server authentication enables the panel. The connection string then
			// carries the user, password and server in place of integrated security.
			Assert.True(Ui.Get<Panel>(login, "PnlLogin").Enabled);
			Ui.Get<TextBox>(login, "TxtUserName").Text = "sa";
			Ui.Get<TextBox>(login, "TxtUserPwd").Text = "pw";
			Ui.Raise(login, "BtnOK_Click");
			SqlConnectionStringBuilder sql = new SqlConnectionStringBuilder(login.ConnectionString);
			Assert.Equal(new[] { "sa", "pw", "(local)" }, new[] { sql.UserID, sql.Password, sql.DataSource });
			Assert.False(sql.IntegratedSecurity);
			Assert.Equal(DialogResult.OK, login.DialogResult);
		}

		[Fact]
		public void ServerListComesFromTheBrowserService()
		{
			FormLogin login = new FormLogin();
			m_oForms.Add(login);
			login.Show();
			// Opening the list asks the browser service for servers. The loopback instance must be
			// listed and the Tag set to Inited.
			Ui.Raise(login, "CbxSqlServer_DropDown");
			Assert.Contains("127.0.0.1", Ui.Get<ComboBox>(login, "CbxSqlServer").Items.Cast<string>());
			Assert.Equal("Inited", Ui.Get<ComboBox>(login, "CbxSqlServer").Tag);
		}

		[Fact]
		public void ConnectFillsTheObjectExplorer()
		{
			FormMain main = Connect();
			TreeNode root = Ui.Get<TreeView>(main, "TreeMain").Nodes[0];
			Assert.Equal("127.0.0.1," + m_oServer.Port, root.Text);
			// The root is named as typed in the login, and below it come the databases and each
			// database's tables. Returns is listed even though it holds no rows.
			Assert.Equal(new[] { "Archive", "Shop", "master" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
			Assert.Equal(new[] { "Customers", "Orders", "Returns" }, Node(main, "Shop").Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
			Assert.Equal("连接数据库服务器、获取库表信息完成！", Status(main));

			// A database that could not be read leaves a message that a click on the status bar shows.
			main.GetType().GetField("m_oApplicationMessage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(main, "检索数据库 X 中的表信息失败");
			StatusBar status = Ui.Get<StatusBar>(main, "StatusMain");
			Ui.AnswerMessageBox(DialogResult.OK, m_oMessages);
			Ui.Call(main, "StatusMain_PanelClick", status, new StatusBarPanelClickEventArgs(status.Panels[0], MouseButtons.Left, 1, 0, 0));
			Assert.Equal(new[] { "检索数据库 X 中的表信息失败" }, m_oMessages);
		}

		[Fact]
		public void AFailedConnectionIsReported()
		{
			Ui.AnswerMessageBox(DialogResult.OK, m_oMessages);
			FormMain main = Start("wrong");
			// The server's own login error reaches the single message box, and the tree stays
			// empty.
			Assert.Contains("Login failed for user 'sa'.", m_oMessages.Single());
			Assert.Equal("连接数据库失败！", Status(main));
			Assert.Empty(Ui.Get<TreeView>(main, "TreeMain").Nodes);
		}

		[Fact]
		public void SelectingATableWritesItsInsertScript()
		{
			FormMain main = Connect();
			// Customers has an identity column, so its inserts sit between SET IDENTITY_INSERT ON
			// and OFF. Numbers and money values are quoted, the bit column gives 1 or 0, and
			// DBNull gives null. A quote in a name is doubled, and dates keep their milliseconds.
			Assert.Equal(
				"SET IDENTITY_INSERT [Customers] ON\n" +
				"Insert Into [Customers] ([Id],[Name],[City],[Joined],[Active],[Credit]) Values('1','O''Brien','Dublin','2004-11-30 08:15:00.000',1,'1250.5')\n" +
				"Insert Into [Customers] ([Id],[Name],[City],[Joined],[Active],[Credit]) Values('2','张三','北京','2005-01-02 17:45:30.000',0,'99.75')\n" +
				"Insert Into [Customers] ([Id],[Name],[City],[Joined],[Active],[Credit]) Values('3','Smith',null,null,1,null)\n" +
				"SET IDENTITY_INSERT [Customers] OFF\n", Script(main, "Shop", "Customers"));
			Assert.Equal("生成 SQL 脚本成功！", Status(main));
		}

		[Fact]
		public void WhereAndDeleteOptionsShapeTheScript()
		{
			FormMain main = Connect();
			TextBox where = Ui.Get<TextBox>(main, "TxtWhere");
			Options(main).HasDeleteCommand = true;
			where.Text = "OrderNo > 1001";
			// With only HasDeleteCommand set, the delete has no Where even though the box holds a
			// condition, and a blank line follows it. The condition still filters the inserts, so
			// only order 1002 is written.
			Assert.Equal("Delete From [Orders]\n\nInsert Into [Orders] ([OrderNo],[CustomerId],[Amount],[Note]) Values('1002','2','7','送货上门')\n", Script(main, "Shop", "Orders"));
			Options(main).HasDeleteCommandWithWhere = true;
			// Changing an option does not rerun the script by itself; the refresh menu item does.
			Ui.Raise(main, "MMToolRefresh_Click");
			Assert.StartsWith("Delete From [Orders] Where OrderNo > 1001\n\nInsert Into", Editor(main));
			// Whitespace alone, the full-width space included, is no condition.
			where.Text = " \t\u3000";
			Ui.Raise(main, "MMToolRefresh_Click");
			Assert.StartsWith("Delete From [Orders]\n\n", Editor(main));
			// Once the condition is blank, both rows of Orders come back.
			Assert.Equal(2, Editor(main).Split('\n').Count(l => l.StartsWith("Insert Into [Orders]")));
		}

		[Fact]
		public void EmptyTablesAndFailedQueriesAreReported()
		{
			FormMain main = Connect();
			// A table without rows leaves the editor empty and reports this in the status bar.
			Assert.Equal("", Script(main, "Shop", "Returns"));
			Assert.Equal("该表中无数据，未能生成任何 SQL 脚本！", Status(main));
			Ui.Get<TextBox>(main, "TxtWhere").Text = "no such column = 1";
			// A bad condition goes into the Select as typed. The failure text, with the exception
			// and the full statement, goes into the editor.
			string failure = Script(main, "Shop", "Orders");
			Assert.Contains("SqlException", failure);
			Assert.EndsWith("SQL 语句：\nSelect * from [Orders] Where no such column = 1", failure);
			Assert.Equal("生成 SQL 脚本失败！", Status(main));
		}

		[Fact]
		public void TablesOfEachDatabaseAreReadAfterSwitching()
		{
			FormMain main = Connect();
			// Every table uses this same SqlConnection, and its Database must switch to the
			// database of the chosen table each time.
			SqlConnection connection = Ui.Get<Ralrozo.Utility.DatabaseEx.SqlExec>(main, "m_oDBExec").Connection;
			// A binary column is written as an unquoted 0x literal.
			Assert.Contains("Values('1','It''s archived','2003-06-01 00:00:00.000',0xCAFE00)", Script(main, "Archive", "Notes"));
			Assert.Equal("Archive", connection.Database);
			// Orders has no identity column, so no IDENTITY_INSERT lines appear.
			Assert.DoesNotContain("IDENTITY_INSERT", Script(main, "Shop", "Orders"));
			Assert.Equal("Shop", connection.Database);
			Assert.StartsWith("Insert Into [Notes]", Script(main, "Archive", "Notes"));
		}

		[Fact]
		public void LargeTablesAskFirstAndEscCancels()
		{
			using (SqlConnection connection = new SqlConnection(m_oServer.ConnectionString("master")))
			{
				connection.Open();
				// Creates a 600-row table in master through a separate connection before the
				// window connects, so the table shows in the tree.
				new SqlCommand("CREATE TABLE Big (N INT); WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 600) INSERT INTO Big SELECT x FROM c", connection).ExecuteNonQuery();
			}
			FormMain main = Connect();
			// Customers has three rows, which is over the limit of 2, so the question names both
			// numbers. Answering Cancel leaves no script.
			Options(main).ConfirmRowCount = 2;
			Ui.AnswerMessageBox(DialogResult.Cancel, m_oMessages);
			Assert.Equal("", Script(main, "Shop", "Customers"));
			Assert.Equal("表中记录数超过 2 行(约 3 行)，生成脚本可能花费很长时间，要继续吗？", m_oMessages.Single());
			Assert.Equal("库表中数据过多，操作已取消！", Status(main));

			Options(main).ConfirmWhenOverRowCount = false;
			// Esc pressed during the run is read at the next 250-row checkpoint.
			main.BeginInvoke(new MethodInvoker(() => Ui.Call(main, "FormMain_KeyDown", main, new KeyEventArgs(Keys.Escape))));
			// Of the 600 rows, exactly 250 inserts are written before the cancel takes effect.
			Assert.Equal(250, Script(main, "master", "Big").Split('\n').Count(l => l.StartsWith("Insert Into [Big]")));
			Assert.Equal("生成 250 行脚本时取消了本次任务！", Status(main));
		}

		[Fact]
		public void RefreshOnlyOptionWaitsForToolsRefresh()
		{
			FormMain main = Connect();
			Options(main).MakeScript = MakeScriptEnum.MakeWhenRefresh;
			// Under MakeWhenRefresh, selecting a table writes nothing. The refresh item, enabled
			// in the Tools popup, then builds the script.
			Assert.Equal("", Script(main, "Shop", "Orders"));
			Ui.Raise(main, "MMTool_Popup");
			Assert.True(Ui.Get<MenuItem>(main, "MMToolRefresh").Enabled);
			Ui.Raise(main, "MMToolRefresh_Click");
			Assert.StartsWith("Insert Into [Orders]", Editor(main));
		}

		[Fact]
		public void CloseConnectionEmptiesTheTree()
		{
			FormMain main = Connect();
			Ui.Raise(main, "MMFile_Popup");
			// Close is enabled only while connected. After closing, the tree is empty and the item
			// is disabled again.
			Assert.True(Ui.Get<MenuItem>(main, "MMFileClose").Enabled);
			Ui.Raise(main, "MMFileClose_Click");
			Assert.Empty(Ui.Get<TreeView>(main, "TreeMain").Nodes);
			Assert.Equal("数据库连接已关闭！", Status(main));
			Ui.Raise(main, "MMFile_Popup");
			Assert.False(Ui.Get<MenuItem>(main, "MMFileClose").Enabled);
		}

		[Fact]
		public void ExitAsksOnlyWhenTextWouldBeLost()
		{
			FormMain main = Start(null, cancel: true);
			// A non-empty condition box counts as text that would be lost, so exiting asks first.
			Ui.Get<TextBox>(main, "TxtWhere").Text = "Id = 1";
			Ui.AnswerMessageBox(DialogResult.Cancel, m_oMessages);
			// Answering Cancel keeps the window open. The tray menu's exit answered with OK
			// disposes it, and both ask the same question built from the window title.
			Ui.Raise(main, "MMFileExit_Click");
			Assert.False(main.IsDisposed);
			Ui.AnswerMessageBox(DialogResult.OK, m_oMessages);
			Ui.Raise(main, "NotiCMExit_Click");
			Assert.True(main.IsDisposed);
			Assert.Equal(new[] { "退出 " + main.Text + " ？", "退出 " + main.Text + " ？" }, m_oMessages);

			FormMain empty = Start(null, cancel: true);
			// With nothing typed, exit asks nothing and disposes the form at once.
			Ui.Raise(empty, "MMFileExit_Click");
			Assert.True(empty.IsDisposed);
		}

		[Fact]
		public void WindowOptionsAndTrayIcon()
		{
			FormMain main = Start(null, cancel: true);
			MenuItem topMost = Ui.Get<MenuItem>(main, "MMToolTopMost");
			Ui.Raise(main, "MMTool_Popup");
			// Each click flips both the form's TopMost and the TopWindow option. The popup is
			// raised before each click, as the menu would do.
			Ui.Raise(main, "MMToolTopMost_Click", topMost);
			Assert.True(main.TopMost && Options(main).TopWindow);
			Ui.Raise(main, "MMTool_Popup");
			Ui.Raise(main, "MMToolTopMost_Click", topMost);
			Assert.False(main.TopMost || Options(main).TopWindow);

			// Minimizing needs a window manager, which Xvfb alone lacks; the option itself is toggled.
			Ui.Raise(main, "MMTool_Popup");
			Ui.Raise(main, "MMToolMinimizeHide_Click", Ui.Get<MenuItem>(main, "MMToolMinimizeHide"));
			Assert.True(Options(main).MinimizeHideWindow);
			MouseEventArgs left = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);
			// A left click on the tray icon hides a visible window and shows a hidden one.
			Ui.Call(main, "NotiIcon_MouseDown", null, left);
			Assert.False(main.Visible);
			Ui.Call(main, "NotiIcon_MouseDown", null, left);
			Assert.True(main.Visible);

			Ui.Raise(main, "NotiCtxMenu_Popup");
			// The tray menu enables Display only while the window is hidden and Hide only while it
			// is shown.
			Assert.False(Ui.Get<MenuItem>(main, "NotiCMDisplay").Enabled);
			Assert.True(Ui.Get<MenuItem>(main, "NotiCMHide").Enabled);
			Ui.Raise(main, "NotiCMHide_Click");
			Assert.False(main.Visible);
			Ui.Raise(main, "NotiCtxMenu_Popup");
			Assert.True(Ui.Get<MenuItem>(main, "NotiCMDisplay").Enabled);
			Ui.Raise(main, "NotiCMDisplay_Click");
			Assert.True(main.Visible);
		}

		[Fact]
		public void AboutShowsTheProductAndVersion()
		{
			FormMain main = Start(null, cancel: true);
			string[] texts = null;
			Ui.Answer("AboutApp", about =>
			{
				texts = new[] { Ui.Get<Label>(about, "LblProduct").Text, Ui.Get<Label>(about, "LblVersion").Text };
				((AboutApp)about).BtnOK.PerformClick();
			});
			Ui.Raise(main, "MMHelpAbout_Click");
			// The About box shows the product name and the assembly version, and the tray menu
			// opens the same box.
			Assert.Equal(new[] { "SqlDataToScript", "版本 1.0.0.0" }, texts);
			bool again = false;
			Ui.Answer("AboutApp", about => { again = true; ((AboutApp)about).BtnOK.PerformClick(); });
			Ui.Raise(main, "NotiCMHelpAbout_Click");
			Assert.True(again);
		}

		[Fact]
		public void LineNumbersFollowTheEditorsLines()
		{
			FormMain main = Start(null, cancel: true);
			NumberedRichTextBox numbered = Ui.Get<NumberedRichTextBox>(main, "NumberedRichText");
			RichTextBox editor = numbered.RichTextBoxMain;
			editor.Text = String.Join("\n", Enumerable.Range(1, 30));
			using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(40, editor.Height))
			using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
				Ui.Call(numbered, "PnlNumber_Paint", null, new PaintEventArgs(graphics, new System.Drawing.Rectangle(0, 0, 40, editor.Height)));
			int pitch = editor.GetPositionFromCharIndex(editor.GetFirstCharIndexFromLine(10)).Y - editor.GetPositionFromCharIndex(0).Y;
			Assert.Equal(pitch, 10 * Ui.Get<LineNumberInfo>(numbered, "m_oLineNumberInfo").FontHeight);
		}

		[Fact]
		public void EditorMenuCutsCopiesPastesAndSelects()
		{
			FormMain main = Start(null, cancel: true);
			RichTextBox editor = Ui.Get<NumberedRichTextBox>(main, "NumberedRichText").RichTextBoxMain;
			editor.Text = "Insert Into [T] ([a]) Values('1')";
			Ui.Raise(main, "EditorCtxMenu_Popup");
			// With nothing selected, Copy is off while Select All is on.
			Assert.False(Ui.Get<MenuItem>(main, "EditorMMCopy").Enabled);
			Assert.True(Ui.Get<MenuItem>(main, "EditorMMSelectAll").Enabled);
			Ui.Raise(main, "EditorMMSelectAll_Click");
			Assert.Equal(editor.TextLength, editor.SelectionLength);
			Ui.Raise(main, "EditorCtxMenu_Popup");
			Assert.True(Ui.Get<MenuItem>(main, "EditorMMCut").Enabled);
			// Cut empties the editor and keeps the text for pasting, so Paste is enabled and two
			// pastes give the text twice.
			Ui.Raise(main, "EditorMMCut_Click");
			Assert.Equal("", editor.Text);
			Ui.Raise(main, "EditorCtxMenu_Popup");
			Assert.True(Ui.Get<MenuItem>(main, "EditorMMPaste").Enabled);
			Ui.Raise(main, "EditorMMPaste_Click");
			Ui.Raise(main, "EditorMMPaste_Click");
			Assert.Equal("Insert Into [T] ([a]) Values('1')Insert Into [T] ([a]) Values('1')", editor.Text);
		}
	}
}

/*
 * Connects to a SQL Server instance, lists every database and its user tables in a tree, and turns
 * the rows of a chosen table into an Insert script shown in a line-numbered editor. ShowLogin
 * replaces the one shared SqlExec connection and rebuilds the tree. Selecting a table node, or
 * pressing F5, sets m_oSelectedTableNode and calls MakeScript, which first switches the connection
 * to the node's parent database. While rows are read, MakeScript pumps the message loop every 250
 * rows so FormMain_KeyDown can set m_bCanceledProcess; m_bProcessing stops a second run from
 * starting. Errors collected while loading are kept in m_oApplicationMessage and shown when the
 * status panel is clicked. A tray icon, a thread-pool update check and editor context-menu
 * commands work on the same form state.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Threading;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using Ralrozo.Utility.DatabaseEx;

namespace Ralrozo.Win.SqlDataToScript
{
	/// <summary>
	/// Form_Main 的摘要说明。
	/// </summary>
	public class FormMain : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolBar ToolMain;
		private System.Windows.Forms.MainMenu MenuMain;
		private System.Windows.Forms.StatusBar StatusMain;
		private System.Windows.Forms.Panel PnlMain;
		private System.Windows.Forms.TreeView TreeMain;
		private System.Windows.Forms.Splitter SplMain;
		private System.Windows.Forms.MenuItem MMFile;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem MMTool;
		private System.Windows.Forms.MenuItem MMToolOption;
		private System.Windows.Forms.MenuItem MMHelp;
		private System.Windows.Forms.MenuItem MMHelpAbout;
		private System.Windows.Forms.MenuItem MMHelpCheckUpdate;
		private System.Windows.Forms.MenuItem MMFileSep1;
		private System.Windows.Forms.MenuItem MMToolSep1;
		private System.Windows.Forms.MenuItem MMToolRefresh;
		private System.Windows.Forms.Panel PnlContent;
		private System.Windows.Forms.GroupBox GroupWhere;
		private System.Windows.Forms.TextBox TxtWhere;
		private System.Windows.Forms.Splitter SplContent;
		private System.Windows.Forms.GroupBox GroupContent;
		private System.Windows.Forms.NotifyIcon NotiIcon;
		private System.Windows.Forms.ContextMenu NotiCtxMenu;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem NotiCMDisplay;
		private System.Windows.Forms.MenuItem NotiCMHide;
		private System.Windows.Forms.MenuItem NotiCMHelp;
		private System.Windows.Forms.MenuItem NotiCMHelpAbout;
		private System.Windows.Forms.MenuItem NotiCMExit;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem MMToolTopMost;
		private System.Windows.Forms.MenuItem MMToolMinimizeHide;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;
		/// <summary>
		/// The one connection used for both tree loading and script generation. ShowLogin replaces
		/// it, pCloseConnection and Dispose release it, and it is null while disconnected.
		/// </summary>
		private Ralrozo.Utility.DatabaseEx.SqlExec m_oDBExec;
		/// <summary>
		/// Set by FormMain_KeyDown and read by MakeScript only at its 250-row checkpoints.
		/// </summary>
		private bool m_bCanceledProcess = false;
		/// <summary>
		/// Also makes TreeMain_AfterSelect ignore selections, and MMFile_Popup disables Connect and
		/// Exit while it is set.
		/// </summary>
		private bool m_bProcessing = false;				//是否正在处理数据查询
		/// <summary>
		/// Folder under the per-user ApplicationData folder, built from the company and product
		/// names, into which pStartProcess writes the update helper.
		/// </summary>
		private string m_sCfgFolderPath;
		/// <summary>
		/// The same instance is handed to FormOptions, so edits made there are seen here without
		/// copying back.
		/// </summary>
		private ScriptOptions m_oScriptOption;
		private FormOptions m_oFormOptions = null;
		private System.Windows.Forms.MenuItem MMFileConnection;
		/// <summary>
		/// Always a third-level node. Its Parent's text is the database name that MakeScript
		/// switches to.
		/// </summary>
		private System.Windows.Forms.TreeNode m_oSelectedTableNode = null;	//在对象浏览器中被选中的表
		/// <summary>
		/// Created on the first update check and re-armed on each later check.
		/// </summary>
		private System.Threading.Timer m_oTimer;
		private System.Windows.Forms.MenuItem MMFileExit;
		private NumberedRichTextBox NumberedRichText;
		private System.Windows.Forms.GroupBox GroupObjectExplorer;
		private System.Windows.Forms.ContextMenu EditorCtxMenu;
		private System.Windows.Forms.MenuItem EditorMMCut;
		private System.Windows.Forms.MenuItem EditorMMCopy;
		private System.Windows.Forms.MenuItem EditorMMPaste;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem EditorMMSelectAll;
		private System.Windows.Forms.MenuItem EditorMMDelete;
		private AboutApp FormAboutApp = null;
		private FormLogin m_oFormLogin = null;
		private System.Windows.Forms.MenuItem MMFileClose;
		private System.Windows.Forms.ImageList ImgListToolbar;
		/// <summary>
		/// Null means there is nothing to report. Otherwise it holds the joined per-database load
		/// errors, which StatusMain_PanelClick shows.
		/// </summary>
		private object m_oApplicationMessage = null;			//应用程序运行过程中的消息
		/// <summary>
		/// Builds the controls, then sets up the config path, the editor menu, the tray text and
		/// the default options before any handler runs.
		/// </summary>
		public FormMain()
		{
			// Windows 窗体设计器支持所必需的
			InitializeComponent();

			// Gives ApplicationData\CompanyName\ProductName. The folder is created only when an
			// update is downloaded.
			m_sCfgFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Application.CompanyName);
			m_sCfgFolderPath = Path.Combine(m_sCfgFolderPath, Application.ProductName);

			this.NumberedRichText.RichTextBoxMain.ContextMenu = this.EditorCtxMenu;		//设置编辑框的右键菜单
			this.NotiIcon.Text = this.Text;											//设置托盘图标和窗体标题一致

			m_bCanceledProcess = false;
			m_bProcessing = false;
			Size screenSize = Screen.PrimaryScreen.WorkingArea.Size;			//检测屏幕分辨率，避免程序显示尺寸过大
			// On a working area smaller than 640x480 the minimum size is set to that working area.
			if (screenSize.Width < 640 || screenSize.Height < 480)
				this.MinimumSize = screenSize;
			// Must be set here, since MMTool_Popup, SizeChanged and the tray handlers read it
			// without a null check.
			m_oScriptOption = new ScriptOptions();
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				if (m_oFormOptions != null)
					m_oFormOptions = null;
				// Releases the database connection along with the controls.
				if (m_oDBExec != null)
					m_oDBExec.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器
		/// 修改此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormMain));
			this.MenuMain = new System.Windows.Forms.MainMenu();
			this.MMFile = new System.Windows.Forms.MenuItem();
			this.MMFileConnection = new System.Windows.Forms.MenuItem();
			this.MMFileClose = new System.Windows.Forms.MenuItem();
			this.MMFileSep1 = new System.Windows.Forms.MenuItem();
			this.MMFileExit = new System.Windows.Forms.MenuItem();
			this.MMTool = new System.Windows.Forms.MenuItem();
			this.MMToolRefresh = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.MMToolTopMost = new System.Windows.Forms.MenuItem();
			this.MMToolMinimizeHide = new System.Windows.Forms.MenuItem();
			this.MMToolSep1 = new System.Windows.Forms.MenuItem();
			this.MMToolOption = new System.Windows.Forms.MenuItem();
			this.MMHelp = new System.Windows.Forms.MenuItem();
			this.MMHelpCheckUpdate = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.MMHelpAbout = new System.Windows.Forms.MenuItem();
			this.ToolMain = new System.Windows.Forms.ToolBar();
			this.ImgListToolbar = new System.Windows.Forms.ImageList(this.components);
			this.StatusMain = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.PnlMain = new System.Windows.Forms.Panel();
			this.PnlContent = new System.Windows.Forms.Panel();
			this.GroupContent = new System.Windows.Forms.GroupBox();
			this.NumberedRichText = new SqlDataToScript.NumberedRichTextBox();
			this.SplContent = new System.Windows.Forms.Splitter();
			this.GroupWhere = new System.Windows.Forms.GroupBox();
			this.TxtWhere = new System.Windows.Forms.TextBox();
			this.SplMain = new System.Windows.Forms.Splitter();
			this.GroupObjectExplorer = new System.Windows.Forms.GroupBox();
			this.TreeMain = new System.Windows.Forms.TreeView();
			this.NotiIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.NotiCtxMenu = new System.Windows.Forms.ContextMenu();
			this.NotiCMDisplay = new System.Windows.Forms.MenuItem();
			this.NotiCMHide = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.NotiCMHelp = new System.Windows.Forms.MenuItem();
			this.NotiCMHelpAbout = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.NotiCMExit = new System.Windows.Forms.MenuItem();
			this.EditorCtxMenu = new System.Windows.Forms.ContextMenu();
			this.EditorMMCut = new System.Windows.Forms.MenuItem();
			this.EditorMMCopy = new System.Windows.Forms.MenuItem();
			this.EditorMMPaste = new System.Windows.Forms.MenuItem();
			this.EditorMMDelete = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.EditorMMSelectAll = new System.Windows.Forms.MenuItem();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			this.PnlMain.SuspendLayout();
			this.PnlContent.SuspendLayout();
			this.GroupContent.SuspendLayout();
			this.GroupWhere.SuspendLayout();
			this.GroupObjectExplorer.SuspendLayout();
			this.SuspendLayout();
			// 
			// MenuMain
			// 
			this.MenuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.MMFile,
																					  this.MMTool,
																					  this.MMHelp});
			// 
			// MMFile
			// 
			this.MMFile.Index = 0;
			this.MMFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.MMFileConnection,
																				   this.MMFileClose,
																				   this.MMFileSep1,
																				   this.MMFileExit});
			this.MMFile.Text = "文件(&F)";
			this.MMFile.Popup += new System.EventHandler(this.MMFile_Popup);
			// 
			// MMFileConnection
			// 
			this.MMFileConnection.Index = 0;
			this.MMFileConnection.Text = "连接(&C)...";
			this.MMFileConnection.Click += new System.EventHandler(this.MMFileConnection_Click);
			// 
			// MMFileClose
			// 
			this.MMFileClose.Enabled = false;
			this.MMFileClose.Index = 1;
			this.MMFileClose.Text = "关闭连接";
			this.MMFileClose.Click += new System.EventHandler(this.MMFileClose_Click);
			// 
			// MMFileSep1
			// 
			this.MMFileSep1.Index = 2;
			this.MMFileSep1.Text = "-";
			// 
			// MMFileExit
			// 
			this.MMFileExit.Index = 3;
			this.MMFileExit.Text = "退出(&X)";
			this.MMFileExit.Click += new System.EventHandler(this.MMFileExit_Click);
			// 
			// MMTool
			// 
			this.MMTool.Index = 1;
			this.MMTool.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.MMToolRefresh,
																				   this.menuItem2,
																				   this.MMToolTopMost,
																				   this.MMToolMinimizeHide,
																				   this.MMToolSep1,
																				   this.MMToolOption});
			this.MMTool.Text = "工具(&T)";
			this.MMTool.Popup += new System.EventHandler(this.MMTool_Popup);
			// 
			// MMToolRefresh
			// 
			this.MMToolRefresh.Index = 0;
			this.MMToolRefresh.Shortcut = System.Windows.Forms.Shortcut.F5;
			this.MMToolRefresh.Text = "刷新(&R)";
			this.MMToolRefresh.Click += new System.EventHandler(this.MMToolRefresh_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.Text = "-";
			// 
			// MMToolTopMost
			// 
			this.MMToolTopMost.Index = 2;
			this.MMToolTopMost.Shortcut = System.Windows.Forms.Shortcut.CtrlT;
			this.MMToolTopMost.Text = "顶层窗口(&T)";
			this.MMToolTopMost.Click += new System.EventHandler(this.MMToolTopMost_Click);
			// 
			// MMToolMinimizeHide
			// 
			this.MMToolMinimizeHide.Index = 3;
			this.MMToolMinimizeHide.Text = "最小化时隐藏";
			this.MMToolMinimizeHide.Click += new System.EventHandler(this.MMToolMinimizeHide_Click);
			// 
			// MMToolSep1
			// 
			this.MMToolSep1.Index = 4;
			this.MMToolSep1.Text = "-";
			// 
			// MMToolOption
			// 
			this.MMToolOption.Index = 5;
			this.MMToolOption.Text = "选项(&O)...";
			this.MMToolOption.Click += new System.EventHandler(this.MMToolOption_Click);
			// 
			// MMHelp
			// 
			this.MMHelp.Index = 2;
			this.MMHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.MMHelpCheckUpdate,
																				   this.menuItem8,
																				   this.MMHelpAbout});
			this.MMHelp.Text = "帮助(&H)";
			// 
			// MMHelpCheckUpdate
			// 
			this.MMHelpCheckUpdate.Index = 0;
			this.MMHelpCheckUpdate.Text = "检查更新";
			this.MMHelpCheckUpdate.Click += new System.EventHandler(this.MMHelpCheckUpdate_Click);
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 1;
			this.menuItem8.Text = "-";
			// 
			// MMHelpAbout
			// 
			this.MMHelpAbout.Index = 2;
			this.MMHelpAbout.Text = "关于(&A)...";
			this.MMHelpAbout.Click += new System.EventHandler(this.MMHelpAbout_Click);
			// 
			// ToolMain
			// 
			this.ToolMain.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.ToolMain.DropDownArrows = true;
			this.ToolMain.ImageList = this.ImgListToolbar;
			this.ToolMain.Location = new System.Drawing.Point(0, 0);
			this.ToolMain.Name = "ToolMain";
			this.ToolMain.ShowToolTips = true;
			this.ToolMain.Size = new System.Drawing.Size(632, 42);
			this.ToolMain.TabIndex = 0;
			// 
			// ImgListToolbar
			// 
			this.ImgListToolbar.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.ImgListToolbar.ImageSize = new System.Drawing.Size(32, 32);
			this.ImgListToolbar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ImgListToolbar.ImageStream")));
			this.ImgListToolbar.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// StatusMain
			// 
			this.StatusMain.Location = new System.Drawing.Point(0, 403);
			this.StatusMain.Name = "StatusMain";
			this.StatusMain.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						   this.statusBarPanel1});
			this.StatusMain.ShowPanels = true;
			this.StatusMain.Size = new System.Drawing.Size(632, 22);
			this.StatusMain.TabIndex = 1;
			this.StatusMain.PanelClick += new System.Windows.Forms.StatusBarPanelClickEventHandler(this.StatusMain_PanelClick);
			// 
			// statusBarPanel1
			// 
			this.statusBarPanel1.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanel1.Width = 616;
			// 
			// PnlMain
			// 
			this.PnlMain.Controls.AddRange(new System.Windows.Forms.Control[] {
																				  this.PnlContent,
																				  this.SplMain,
																				  this.GroupObjectExplorer});
			this.PnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PnlMain.Location = new System.Drawing.Point(0, 42);
			this.PnlMain.Name = "PnlMain";
			this.PnlMain.Size = new System.Drawing.Size(632, 361);
			this.PnlMain.TabIndex = 2;
			// 
			// PnlContent
			// 
			this.PnlContent.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.GroupContent,
																					 this.SplContent,
																					 this.GroupWhere});
			this.PnlContent.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PnlContent.Location = new System.Drawing.Point(203, 0);
			this.PnlContent.Name = "PnlContent";
			this.PnlContent.Size = new System.Drawing.Size(429, 361);
			this.PnlContent.TabIndex = 3;
			// 
			// GroupContent
			// 
			this.GroupContent.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this.NumberedRichText});
			this.GroupContent.Dock = System.Windows.Forms.DockStyle.Fill;
			this.GroupContent.Location = new System.Drawing.Point(0, 103);
			this.GroupContent.Name = "GroupContent";
			this.GroupContent.Size = new System.Drawing.Size(429, 258);
			this.GroupContent.TabIndex = 5;
			this.GroupContent.TabStop = false;
			this.GroupContent.Text = "SQL 脚本";
			// 
			// NumberedRichText
			// 
			this.NumberedRichText.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.NumberedRichText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.NumberedRichText.Location = new System.Drawing.Point(3, 17);
			this.NumberedRichText.Name = "NumberedRichText";
			this.NumberedRichText.Size = new System.Drawing.Size(423, 238);
			this.NumberedRichText.TabIndex = 0;
			// 
			// SplContent
			// 
			this.SplContent.Dock = System.Windows.Forms.DockStyle.Top;
			this.SplContent.Location = new System.Drawing.Point(0, 100);
			this.SplContent.Name = "SplContent";
			this.SplContent.Size = new System.Drawing.Size(429, 3);
			this.SplContent.TabIndex = 4;
			this.SplContent.TabStop = false;
			// 
			// GroupWhere
			// 
			this.GroupWhere.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.TxtWhere});
			this.GroupWhere.Dock = System.Windows.Forms.DockStyle.Top;
			this.GroupWhere.Location = new System.Drawing.Point(0, 0);
			this.GroupWhere.Name = "GroupWhere";
			this.GroupWhere.Size = new System.Drawing.Size(429, 100);
			this.GroupWhere.TabIndex = 3;
			this.GroupWhere.TabStop = false;
			this.GroupWhere.Text = "条件记录 Where 语句";
			// 
			// TxtWhere
			// 
			this.TxtWhere.AcceptsReturn = true;
			this.TxtWhere.AcceptsTab = true;
			this.TxtWhere.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TxtWhere.Location = new System.Drawing.Point(3, 17);
			this.TxtWhere.Multiline = true;
			this.TxtWhere.Name = "TxtWhere";
			this.TxtWhere.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.TxtWhere.Size = new System.Drawing.Size(423, 80);
			this.TxtWhere.TabIndex = 0;
			this.TxtWhere.Text = "";
			this.TxtWhere.WordWrap = false;
			// 
			// SplMain
			// 
			this.SplMain.Location = new System.Drawing.Point(200, 0);
			this.SplMain.Name = "SplMain";
			this.SplMain.Size = new System.Drawing.Size(3, 361);
			this.SplMain.TabIndex = 1;
			this.SplMain.TabStop = false;
			// 
			// GroupObjectExplorer
			// 
			this.GroupObjectExplorer.Controls.AddRange(new System.Windows.Forms.Control[] {
																							  this.TreeMain});
			this.GroupObjectExplorer.Dock = System.Windows.Forms.DockStyle.Left;
			this.GroupObjectExplorer.Location = new System.Drawing.Point(0, 0);
			this.GroupObjectExplorer.Name = "GroupObjectExplorer";
			this.GroupObjectExplorer.Size = new System.Drawing.Size(200, 361);
			this.GroupObjectExplorer.TabIndex = 3;
			this.GroupObjectExplorer.TabStop = false;
			this.GroupObjectExplorer.Text = "对象浏览器";
			// 
			// TreeMain
			// 
			this.TreeMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TreeMain.HideSelection = false;
			this.TreeMain.HotTracking = true;
			this.TreeMain.ImageIndex = -1;
			this.TreeMain.Location = new System.Drawing.Point(3, 17);
			this.TreeMain.Name = "TreeMain";
			this.TreeMain.SelectedImageIndex = -1;
			this.TreeMain.Size = new System.Drawing.Size(194, 341);
			this.TreeMain.TabIndex = 0;
			this.TreeMain.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TreeMain_AfterSelect);
			// 
			// NotiIcon
			// 
			this.NotiIcon.ContextMenu = this.NotiCtxMenu;
			this.NotiIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("NotiIcon.Icon")));
			this.NotiIcon.Text = "notifyIcon";
			this.NotiIcon.Visible = true;
			this.NotiIcon.MouseDown += new System.Windows.Forms.MouseEventHandler(this.NotiIcon_MouseDown);
			// 
			// NotiCtxMenu
			// 
			this.NotiCtxMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.NotiCMDisplay,
																						this.NotiCMHide,
																						this.menuItem4,
																						this.NotiCMHelp,
																						this.menuItem7,
																						this.NotiCMExit});
			this.NotiCtxMenu.Popup += new System.EventHandler(this.NotiCtxMenu_Popup);
			// 
			// NotiCMDisplay
			// 
			this.NotiCMDisplay.Index = 0;
			this.NotiCMDisplay.Text = "显示(&D)";
			this.NotiCMDisplay.Click += new System.EventHandler(this.NotiCMDisplay_Click);
			// 
			// NotiCMHide
			// 
			this.NotiCMHide.Index = 1;
			this.NotiCMHide.Text = "隐藏(&H)";
			this.NotiCMHide.Click += new System.EventHandler(this.NotiCMHide_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 2;
			this.menuItem4.Text = "-";
			// 
			// NotiCMHelp
			// 
			this.NotiCMHelp.Index = 3;
			this.NotiCMHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.NotiCMHelpAbout});
			this.NotiCMHelp.Text = "帮助";
			// 
			// NotiCMHelpAbout
			// 
			this.NotiCMHelpAbout.Index = 0;
			this.NotiCMHelpAbout.Text = "关于(&A)";
			this.NotiCMHelpAbout.Click += new System.EventHandler(this.NotiCMHelpAbout_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 4;
			this.menuItem7.Text = "-";
			// 
			// NotiCMExit
			// 
			this.NotiCMExit.Index = 5;
			this.NotiCMExit.Text = "退出(&X)";
			this.NotiCMExit.Click += new System.EventHandler(this.NotiCMExit_Click);
			// 
			// EditorCtxMenu
			// 
			this.EditorCtxMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.EditorMMCut,
																						  this.EditorMMCopy,
																						  this.EditorMMPaste,
																						  this.EditorMMDelete,
																						  this.menuItem1,
																						  this.EditorMMSelectAll});
			this.EditorCtxMenu.Popup += new System.EventHandler(this.EditorCtxMenu_Popup);
			// 
			// EditorMMCut
			// 
			this.EditorMMCut.Index = 0;
			this.EditorMMCut.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
			this.EditorMMCut.ShowShortcut = false;
			this.EditorMMCut.Text = "剪切(&T)";
			this.EditorMMCut.Click += new System.EventHandler(this.EditorMMCut_Click);
			// 
			// EditorMMCopy
			// 
			this.EditorMMCopy.Index = 1;
			this.EditorMMCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this.EditorMMCopy.ShowShortcut = false;
			this.EditorMMCopy.Text = "复制(&C)";
			this.EditorMMCopy.Click += new System.EventHandler(this.EditorMMCopy_Click);
			// 
			// EditorMMPaste
			// 
			this.EditorMMPaste.Index = 2;
			this.EditorMMPaste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
			this.EditorMMPaste.ShowShortcut = false;
			this.EditorMMPaste.Text = "粘贴(&P)";
			this.EditorMMPaste.Click += new System.EventHandler(this.EditorMMPaste_Click);
			// 
			// EditorMMDelete
			// 
			this.EditorMMDelete.Index = 3;
			this.EditorMMDelete.ShowShortcut = false;
			this.EditorMMDelete.Text = "删除(&D)";
			this.EditorMMDelete.Click += new System.EventHandler(this.EditorMMDelete_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 4;
			this.menuItem1.Text = "-";
			// 
			// EditorMMSelectAll
			// 
			this.EditorMMSelectAll.Index = 5;
			this.EditorMMSelectAll.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
			this.EditorMMSelectAll.ShowShortcut = false;
			this.EditorMMSelectAll.Text = "全选(&A)";
			this.EditorMMSelectAll.Click += new System.EventHandler(this.EditorMMSelectAll_Click);
			// 
			// FormMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(632, 425);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.PnlMain,
																		  this.StatusMain,
																		  this.ToolMain});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Menu = this.MenuMain;
			this.Name = "FormMain";
			this.Text = "SQL SERVER 脚本生成工具";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormMain_KeyDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormMain_Closing);
			this.SizeChanged += new System.EventHandler(this.FormMain_SizeChanged);
			this.Load += new System.EventHandler(this.FormMain_Load);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			this.PnlMain.ResumeLayout(false);
			this.PnlContent.ResumeLayout(false);
			this.GroupContent.ResumeLayout(false);
			this.GroupWhere.ResumeLayout(false);
			this.GroupObjectExplorer.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// 应用程序的主入口点。
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Runs the message loop until the main form closes.
			Application.Run(new FormMain());
		}

		/// <summary>
		/// Reuses one FormLogin. On OK the old tree, selection and connection are dropped before
		/// the new connection opens, so a failed login leaves the form disconnected.
		/// </summary>
		public void ShowLogin()
		{
			if (m_oFormLogin == null)
				m_oFormLogin = new FormLogin();
			if (m_oFormLogin.ShowDialog(this) == DialogResult.OK)
			{
				m_oApplicationMessage = null;
				this.TreeMain.Nodes.Clear();
				m_oSelectedTableNode = null;
				string sConnectString = m_oFormLogin.ConnectionString;
				if (m_oDBExec != null)
				{
					m_oDBExec.Dispose();
					m_oDBExec = null;
				}
				// Asks the factory for a SqlServer executor and casts the result. Open reports
				// failure by returning false and setting LastException.
				m_oDBExec = DBExecFactory.Create(sConnectString, "SqlServer") as SqlExec;
				if (!m_oDBExec.Open())
				{
					MessageBox.Show(this, "连接数据库失败：" + m_oDBExec.LastException.Message);
					m_oDBExec.Dispose();
					m_oDBExec = null;
					this.StatusMain.Panels[0].Text = "连接数据库失败！";
				}
				else
				{
					TreeNode oRootNode = new TreeNode(m_oDBExec.Connection.DataSource);
					// Reads the database names from sysdatabases, sorted by name. A null result
					// leaves only the server node in the tree.
					DataTable oDbNameTable = m_oDBExec.ExecDataTable(
						"Select [name] from sysdatabases order by [name]");
					TreeNode oSelectedNode = null;
					if (oDbNameTable != null)
					{
						StringBuilder sbErrorMessage = new StringBuilder();
						for (int i=0;i<oDbNameTable.Rows.Count;i++)
						{
							TreeNode oDBNode = new TreeNode(oDbNameTable.Rows[i][0].ToString());
							try
							{
								// Switches the shared connection's current database. After the
								// loop the connection sits on the last database listed, which is
								// why MakeScript switches back before each run.
								m_oDBExec.Connection.ChangeDatabase(oDBNode.Text);

								// xtype 'U' limits the list to user tables.
								DataTable dtTableName = m_oDBExec.ExecDataTable("Select [name] from sysobjects Where xtype='U' order by [name]");
								if (dtTableName != null)
								{
									for (int j=0;j<dtTableName.Rows.Count;j++)
										oDBNode.Nodes.Add(dtTableName.Rows[j][0].ToString());
									dtTableName.Dispose();
								}
							}
							catch(Exception E)
							{
								// A database whose tables cannot be read still gets a node, with
								// no children, and its error is added to the report.
								sbErrorMessage.Append("\r\n检索数据库 " + oDBNode.Text + " 中的表信息失败，详细信息：" + E.Message);
							}
							oRootNode.Nodes.Add(oDBNode);

							// Remembers the first database node so that it alone is expanded.
							if (oSelectedNode == null)
								oSelectedNode = oDBNode;
						}
						oDbNameTable.Dispose();
						if (sbErrorMessage.Length > 0)
						{
							// Drops the leading "\r\n" so the report starts at the first error.
							sbErrorMessage.Remove(0,2);
							m_oApplicationMessage = sbErrorMessage.ToString();
						}
					}
					this.TreeMain.Nodes.Add(oRootNode);
					if (oRootNode.Nodes.Count > 0)
					{
						oRootNode.Expand();
						if (oSelectedNode != null)
							oSelectedNode.Expand();
					}
					// When errors were collected, the status text tells the user to click the
					// panel to see them.
					this.StatusMain.Panels[0].Text = 
						"连接数据库服务器、获取库表信息完成" + (m_oApplicationMessage == null ? "！" : "，但有错误，点击这里查看详情。");
				}
			}
		}
		
		/// <summary>
		/// 制作脚本
		/// </summary>
		public void MakeScript()
		{
			// A run that is still going (tree clicks and F5 reach here through DoEvents) is not
			// entered again.
			if (m_oSelectedTableNode != null && !m_bProcessing)
			{
				// Clears the last report, so clicking the status panel shows nothing stale.
				m_oApplicationMessage = null;

				// 过滤 Where 条件语句
				string sWhere = this.TxtWhere.Text;		// 条件表达式
				// The condition counts only if it holds something other than CR, LF, tab, space or
				// the ideographic space U+3000. "  \r\n" gives "", while "id>5" gives " Where
				// id>5". The untrimmed text is what gets appended.
				sWhere = sWhere.Trim("\r\n\t \x3000".ToCharArray()).Length > 0 ? 
									" Where " + this.TxtWhere.Text : "";

				// 从数据库取得要生成SQL的数据
				this.NumberedRichText.Content.Clear();
				// Retries until the connection is on the node's database. On failure the user can
				// reconnect and loop again, or answer No and return. A failed reopen also returns.
				while(m_oDBExec.Connection.Database != m_oSelectedTableNode.Parent.Text)
				{
					try
					{
						m_oDBExec.Connection.ChangeDatabase(m_oSelectedTableNode.Parent.Text);
					}
					catch
					{
						if (MessageBox.Show(this, "切换数据库失败，是否尝试重新连接数据库？", 
							this.Text, MessageBoxButtons.YesNo) == DialogResult.Yes)
						{
							m_oDBExec.Close();
							if (!m_oDBExec.Open())
							{
								MessageBox.Show(this, "打开数据库失败：" 
									+ m_oDBExec.LastException.Message);
								return;
							}
						}
						else
							return;
						continue;
					}
					break;
				}

				// 行数检查
				if (sWhere.Length == 0 && m_oScriptOption.ConfirmWhenOverRowCount)
				{
					// Reads the row count stored in sysindexes for the heap (indid 0) or the
					// clustered index (indid 1). The check runs only when there is no Where clause
					// and the option asks for it. The name is encoded and then has its quotes
					// doubled to fit inside a string literal.
					object rowNum = m_oDBExec.ExecScalar(
						"select rows from sysindexes where id = object_id('" + 
						EncodeUtility.TableNameEncode(m_oSelectedTableNode.Text).Replace("'","''") + 
						"') and indid in (0,1)");
					// With ConfirmRowCount 10000 and about 25000 rows the user is asked; Cancel
					// stops before any rows are read.
					if (rowNum != null && rowNum != DBNull.Value && Convert.ToInt32(rowNum) > m_oScriptOption.ConfirmRowCount)
					{
						if (MessageBox.Show(this, "表中记录数超过 " + m_oScriptOption.ConfirmRowCount + 
							" 行(约 " + rowNum + " 行)，生成脚本可能花费很长时间，要继续吗？",
							"提示", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
						{	
							StatusMain.Panels[0].Text = "库表中数据过多，操作已取消！";
							return ;
						}
					}
				}

				// 是否包含自增列
				bool bHasIdentity = Convert.ToString(m_oDBExec.ExecScalar(
					"SELECT OBJECTPROPERTY(object_id('" + 
					EncodeUtility.TableNameEncode(m_oSelectedTableNode.Text).Replace("'","''") + 
					"'),'TableHasIdentity')")) == "1";

				// Selects every column. A null reader means the query failed, and the else branch
				// below shows LastException and the command text.
				SqlDataReader dbReader = m_oDBExec.ExecReader("Select * from " + 
					EncodeUtility.TableNameEncode(m_oSelectedTableNode.Text) + sWhere);
				if (dbReader != null)
				{
					try
					{
						string strColumnNames = "";		// 顺序的列名
						string strColumnValues = "";	// 顺序的列值
						string strInsertCommand = "";
						// Both flags are set inside the try, so the finally always clears
						// m_bProcessing.
						m_bProcessing = true;
						m_bCanceledProcess = false;
						int cFields = dbReader.FieldCount;	// 字段的数量
						StringBuilder sbSqlScript = new StringBuilder();

						// 制作SQL脚本
						if(dbReader.HasRows)
						{
							// Builds the template once from the column names. Columns A and B give
							// "Insert Into T (A,B) Values({0},{1})" with the encoded names.
							// Substring(1) drops the leading comma.
							strInsertCommand += "Insert Into " + 
								EncodeUtility.TableNameEncode(m_oSelectedTableNode.Text) + " (";
							for (int i=0; i<cFields; i++)
							{
								strColumnNames += "," + EncodeUtility.ColumnNameEncode(dbReader.GetName(i));
								strColumnValues += ",{" + i + "}";
							}
							strInsertCommand += strColumnNames.Substring(1) + ") Values(" + 
								strColumnValues.Substring(1) + ")\r\n";
							// Puts an optional Delete ahead of the inserts, and carries the same
							// Where clause when that option is on.
							if(m_oScriptOption.HasDeleteCommand)
								this.NumberedRichText.Content.AppendText("Delete From " + 
									EncodeUtility.TableNameEncode(m_oSelectedTableNode.Text) + 
									(m_oScriptOption.HasDeleteCommandWithWhere ? sWhere : "") + "\r\n\r\n");
							// Identity values are inserted explicitly, so IDENTITY_INSERT is
							// turned ON before the rows and OFF after them.
							if (bHasIdentity)
								this.NumberedRichText.Content.AppendText("SET IDENTITY_INSERT " + 
									EncodeUtility.TableNameEncode(m_oSelectedTableNode.Text) + " ON\r\n");

							int nPrintCount = 0;
							while(dbReader.Read())
							{  
								object[] oColumnValues = new object[cFields];
								dbReader.GetValues(oColumnValues);
								// The formatted column values fill the {i} placeholders, giving
								// one Insert line per row.
								sbSqlScript.Append(String.Format(strInsertCommand, 
								ColumnValueFormatUtility.FormatSqlValuesFromArray(oColumnValues)));
								nPrintCount++;
								// 每循环250行刷新一次
								if ((nPrintCount > 0) && ( nPrintCount % 250 == 0 ))
								{
									// At rows 250, 500 and so on, the status is updated and
									// DoEvents lets keystrokes and clicks run. The cancel flag is
									// checked only at these points.
									StatusMain.Panels[0].Text = "已生成 " + nPrintCount + " 行！按 Esc 键可取消本次任务！";
									StatusMain.Refresh();
									Application.DoEvents();	//处理消息队列
									if (m_bCanceledProcess)
										break;
								}
							}
							// The script is appended to the editor in one call. After a cancel,
							// the rows read so far and the closing OFF line are still shown.
							this.NumberedRichText.Content.AppendText(sbSqlScript.ToString());
							if (bHasIdentity)
								this.NumberedRichText.Content.AppendText("SET IDENTITY_INSERT " + 
									EncodeUtility.TableNameEncode(m_oSelectedTableNode.Text) + " OFF\r\n");
							
							// The flag is reset, and the status reports how many rows were
							// produced.
							if(m_bCanceledProcess)
							{
								m_bCanceledProcess = false;
								StatusMain.Panels[0].Text = "生成 " + nPrintCount + " 行脚本时取消了本次任务！";
							}
							else
								StatusMain.Panels[0].Text = "生成 SQL 脚本成功！";
						}
						else
							StatusMain.Panels[0].Text = "该表中无数据，未能生成任何 SQL 脚本！";
					}
					catch(Exception E)
					{
						// The exception text replaces whatever the editor held.
						StatusMain.Panels[0].Text = "生成 SQL 脚本失败！";
						this.NumberedRichText.Content.Text = E.ToString() + "\r\n\r\n";
					}
					finally
					{
						// Clears the guard and disposes the reader on every path.
						m_bProcessing = false;
						dbReader.Dispose();
					}
				}
				else
				{
					StatusMain.Panels[0].Text = "生成 SQL 脚本失败！";
					this.NumberedRichText.Content.Text = m_oDBExec.LastException.ToString() 
						+ "\r\n\r\nSQL 语句：\r\n" + m_oDBExec.LastCommandText;
				}
			}
		}

		#region 窗体事件响应

		/// <summary>
		/// Shows the form first, so the login dialog opens over a visible owner.
		/// </summary>
		private void FormMain_Load(object sender, System.EventArgs e)
		{
			this.Show();
			ShowLogin();
		}
		
		private void TreeMain_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// Only third-level nodes (server, then database, then table) are tables. Selecting the
			// server or a database node, or any node while a script is being generated, does nothing.
			if (!m_bProcessing && e.Node.Parent != null && e.Node.Parent.Parent != null)
			{
				m_oSelectedTableNode = e.Node;
				// Generates the script at once only under MakeWhenSelectTable. Otherwise the run
				// waits for Refresh (F5).
				if (m_oScriptOption.MakeScript == MakeScriptEnum.MakeWhenSelectTable)
					MakeScript();
			}
				
		}
			
		/// <summary>
		/// Creates the dialog once and gives it the shared options object, which is the same
		/// instance every later time.
		/// </summary>
		private void MMToolOption_Click(object sender, System.EventArgs e)
		{
			if (m_oFormOptions == null)
			{
				m_oFormOptions = new FormOptions();
				m_oFormOptions.ScriptOption = m_oScriptOption;
			}
			if (m_oFormOptions.ShowDialog(this) == DialogResult.OK)
			{
			}
		}

		/// <summary>
		/// MakeScript does nothing when no table is selected or a run is already going.
		/// </summary>
		private void MMToolRefresh_Click(object sender, System.EventArgs e)
		{
			MakeScript();
		}

		private void MMFileConnection_Click(object sender, System.EventArgs e)
		{
			ShowLogin();
		}

		/// <summary>
		/// The timer is created once, with the clicked menu item as its state. Change(0, Infinite)
		/// fires the callback once, right away, on a pool thread. The item stays disabled until the
		/// callback turns it back on.
		/// </summary>
		private void MMHelpCheckUpdate_Click(object sender, System.EventArgs e)
		{
			MenuItem oCMHelpCheckUpdate = sender as MenuItem;
			if (m_oTimer == null)
				m_oTimer = new System.Threading.Timer(new TimerCallback(TimerCallBack), oCMHelpCheckUpdate, Timeout.Infinite, Timeout.Infinite);	//创建定时器，回调方法TimerCallBack使用无限时间等待线程池线程
			oCMHelpCheckUpdate.Enabled = false;	//禁用检查更新菜单项，避免用户在短时间的重复点击操作
			m_oTimer.Change(0, Timeout.Infinite);	//启动定时器，使计时器立即运行回调方法TimerCallBack
		}

		/// <summary>
		/// Runs on a thread-pool thread, so the network call does not block the UI. Every path ends
		/// by re-enabling the menu item. Message boxes and the menu item are handled on the form's
		/// thread.
		/// </summary>
		private void TimerCallBack(object state)
		{
			UpdateUtility oUpdateInfo = null;
			try
			{
				oUpdateInfo = UpdateUtility.GetUpdateInfo();
				if (oUpdateInfo != null)
				{
				 	// Compares the server version with this assembly's version. Only a strictly
				 	// greater version offers a download.
				 	if (oUpdateInfo.Version > Assembly.GetExecutingAssembly().GetName().Version)
					{
						// Shows the version as three parts, and the size in KB with one decimal:
						// 153600 bytes shows "150.0 KB".
						string strMsg = "检测到新版本：\r\n\r\n\t版 本 号：" + oUpdateInfo.Version.ToString(3) + "\r\n\t文件大小：" + 
							(oUpdateInfo.Size / 1024d).ToString("0.0 KB") 
							+ "\r\n\t发布时间：" + oUpdateInfo.PublishDate.ToString("yyyy-MM-dd") + "\r\n\r\n点击“确定”立即下载新版本！";
						// pShowMessage and pStartProcess both move to the form's thread
						// themselves, so they can be called from here.
						if (pShowMessage(strMsg, "下载新版本", MessageBoxButtons.OKCancel) == DialogResult.OK)
							pStartProcess(oUpdateInfo.DownloadUrl);
					}
					else
						pShowMessage("您所使用的 " + this.Text + " 已是最新版本！", "", MessageBoxButtons.OK);
				}
				else
					pShowMessage("未能从服务器检索到该软件的版本信息！", "", MessageBoxButtons.OK);
			}
			catch (WebException e)
			{
				string strErrorMessage = null;
				if (e.Response != null)
				{
					try
					{
						StreamReader reader = new StreamReader(e.Response.GetResponseStream(), Encoding.GetEncoding("gb2312"));
						strErrorMessage = reader.ReadToEnd();
						reader.Close();
					}
					catch{}
				}
				// Shows only the exception message.
				pShowMessage("获取新版本信息失败：\r\n    " + e.Message, "", MessageBoxButtons.OK);
			}
			catch
			{
				pShowMessage("获取新版本信息失败，请检查你的网络连接是否正常！", "", MessageBoxButtons.OK);
				
			}
			// Invoke runs the re-enable on the form's thread. The catch-all blocks let every path
			// reach this line.
			this.Invoke(new MethodInvoker(delegate { (state as MenuItem).Enabled = true; }));
		}

		/// <summary>
		/// Shows a message box owned by the form on the form's thread.
		/// </summary>
		private DialogResult pShowMessage(string text, string caption, MessageBoxButtons buttons)
		{
			// On a pool thread, the call goes to the form's thread and the caller waits for the
			// dialog result.
			if (this.InvokeRequired)
				return (DialogResult)this.Invoke(new Func<string, string, MessageBoxButtons, DialogResult>(pShowMessage), new object[]{text, caption, buttons});
			return MessageBox.Show(this, text, caption, buttons);
		}
		
		/// <summary>
		/// 下载新版本，并运行
		/// </summary>
		/// <param name="fileName">文件名称</param>
		private void pStartProcess(string fileName)
		{
			// Downloading and starting the helper happen on the form's thread, so error boxes have
			// the form as their owner.
			if (this.InvokeRequired)
				this.Invoke(new StartProcessInvokeEventHandler(pStartProcess), new object[]{fileName});
			else
			{
				try
				{
					// The helper program is taken from an embedded resource and written over any
					// earlier copy in the config folder.
					string sExePath = Path.Combine(m_sCfgFolderPath, "RalrozoUpdate.exe");
					Stream stream = null;
					byte[] bytes = null;
					try
					{
						if(!Directory.Exists(m_sCfgFolderPath))
							Directory.CreateDirectory(m_sCfgFolderPath);
						stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Ralrozo.Win.SqlDataToScript.RalrozoUpdate.exe");
						bytes = new byte[stream.Length];
						stream.Read(bytes, 0, bytes.Length);
					}
					finally
					{
						if (stream != null)
						{
							stream.Close();
							stream = null;
						}
					}
					
					FileStream fileStream = null;
					if (bytes != null)
					{
						try
						{
							fileStream = new FileStream(sExePath, FileMode.Create, FileAccess.Write);
							fileStream.Write(bytes, 0, bytes.Length);
						}
						finally
						{
							if(fileStream != null)
							{
								fileStream.Close();
								fileStream = null;
							}
						}
					}
					// Starts the helper with three quoted arguments: this executable's name
					// without extension, its full path, and the download URL.
					if (File.Exists(sExePath))
						Process.Start(sExePath, "\"" + 
							Path.GetFileNameWithoutExtension(Application.ExecutablePath) + 
							"\" \"" + Application.ExecutablePath + "\" \"" + fileName + "\"");
				}
				catch(Exception E)
				{
					MessageBox.Show(this, "下载新版本失败，详细信息：\r\n    " + E.Message);
				}
			}
		}

		private void MMHelpAbout_Click(object sender, System.EventArgs e)
		{
			pShowAboutDlg();
		}

		//关闭数据库连接
		private void pCloseConnection()
		{
			// Clears the tree, the report, the connection and the selection, so Refresh and Close
			// Connection are disabled the next time their menus open.
			m_oApplicationMessage = null;
			this.TreeMain.Nodes.Clear();
			if (m_oDBExec != null)
			{
				m_oDBExec.Dispose();
				m_oDBExec = null;
			}
			if (m_oSelectedTableNode != null)
			{
				m_oSelectedTableNode = null;
			}
			this.StatusMain.Panels[0].Text = "数据库连接已关闭！";
		}

		//显示关于对话框
		private void pShowAboutDlg()
		{
			if(FormAboutApp == null)
			{
				FormAboutApp = new AboutApp();
				FormAboutApp.BtnOK.Select();
			}
			FormAboutApp.ShowDialog(this);
		}
		
		//托盘图标点击事件
		private void NotiIcon_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// A left click toggles visibility only while OwnedForms is empty.
			if (e.Button == MouseButtons.Left && this.OwnedForms.Length == 0)
			{
				this.Visible = !this.Visible;
				// SizeChanged hid the window when it was minimized, so showing it again also
				// restores it from Minimized.
				if (this.Visible && m_oScriptOption.MinimizeHideWindow && this.WindowState == FormWindowState.Minimized)
					this.WindowState = FormWindowState.Normal;
			}
		}
		
		private void NotiCtxMenu_Popup(object sender, System.EventArgs e)
		{
			// Display and Hide follow the current visibility. When OwnedForms is not empty, every
			// item except the separators is disabled.
			if (this.OwnedForms.Length == 0)
			{
				NotiCMDisplay.Enabled = !Visible;
				NotiCMHide.Enabled = Visible;
				NotiCMHelp.Enabled = true;
				NotiCMExit.Enabled = true;
			}
			else
			{
				for (int i=0;i<NotiCtxMenu.MenuItems.Count;i++)
					if(NotiCtxMenu.MenuItems[i].Text != "-")
						NotiCtxMenu.MenuItems[i].Enabled = false;
			}
		}

		private void NotiCMDisplay_Click(object sender, System.EventArgs e)
		{
			Visible = true;
			// Same restore as a left click on the tray icon.
			if (m_oScriptOption.MinimizeHideWindow && this.WindowState == FormWindowState.Minimized)
				this.WindowState = FormWindowState.Normal;
		}

		private void NotiCMHide_Click(object sender, System.EventArgs e)
		{
			Visible = false;
		}

		private void NotiCMExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void NotiCMHelpAbout_Click(object sender, System.EventArgs e)
		{
			pShowAboutDlg();
		}

		private void FormMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Asks for confirmation only when the Where box or the editor holds text. Any answer
			// other than OK cancels the close.
			if((this.TxtWhere.TextLength > 0 || this.NumberedRichText.Content.TextLength > 0) 
				&& MessageBox.Show(this, "退出 " + this.Text + " ？", "退出 " + this.Text, 
									MessageBoxButtons.OKCancel) != DialogResult.OK)
				e.Cancel = true;
		}

		private void MMToolTopMost_Click(object sender, System.EventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			// The item's Checked state is not changed here. MMTool_Popup reads it back from the
			// options each time the menu opens.
			m_oScriptOption.TopWindow = !mi.Checked;
			base.TopMost = m_oScriptOption.TopWindow;
		}

		private void MMToolMinimizeHide_Click(object sender, System.EventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			// The new value takes effect at the next minimize, through FormMain_SizeChanged.
			m_oScriptOption.MinimizeHideWindow = !mi.Checked;
		}

		private void MMTool_Popup(object sender, System.EventArgs e)
		{
			// Refresh is offered only after a table has been selected.
			MMToolRefresh.Enabled = (m_oSelectedTableNode != null);
			MMToolMinimizeHide.Checked = m_oScriptOption.MinimizeHideWindow;
			MMToolTopMost.Checked = m_oScriptOption.TopWindow;
		}

		private void FormMain_SizeChanged(object sender, System.EventArgs e)
		{
			// When the option is on, minimizing hides the window, leaving only the tray icon.
			if (m_oScriptOption.MinimizeHideWindow && this.WindowState == FormWindowState.Minimized)
				this.Hide();
		}

		private void FormMain_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Any key other than Esc sets the flag back to false, so only an Esc pressed last
			// before a 250-row checkpoint cancels. Each run clears it when it starts.
			m_bCanceledProcess = e.KeyCode == Keys.Escape;
		}

		private void MMFileExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void MMFile_Popup(object sender, System.EventArgs e)
		{
			MMFileClose.Enabled = (m_oDBExec != null);
			// Connect and Exit cannot be chosen while a run is pumping messages through DoEvents.
			MMFileExit.Enabled = MMFileConnection.Enabled = !m_bProcessing;
		}

		#endregion

		private void EditorMMCut_Click(object sender, System.EventArgs e)
		{
			this.NumberedRichText.RichTextBoxMain.Cut();
		}

		private void EditorMMCopy_Click(object sender, System.EventArgs e)
		{
			this.NumberedRichText.RichTextBoxMain.Copy();
		}

		private void EditorMMPaste_Click(object sender, System.EventArgs e)
		{
			// Pastes as plain text only, dropping any formatting.
			this.NumberedRichText.RichTextBoxMain.Paste(DataFormats.GetFormat(DataFormats.Text));
		}

		private void EditorMMSelectAll_Click(object sender, System.EventArgs e)
		{
			this.NumberedRichText.RichTextBoxMain.SelectAll();
		}

		private void EditorCtxMenu_Popup(object sender, System.EventArgs e)
		{
			this.EditorMMCut.Enabled = this.EditorMMCopy.Enabled 
				= this.NumberedRichText.RichTextBoxMain.SelectionLength > 0;
			// Paste is enabled only when the clipboard holds text.
			IDataObject clipboardData = Clipboard.GetDataObject();
			this.EditorMMPaste.Enabled = clipboardData != null 
				&& clipboardData.GetDataPresent(DataFormats.Text);	
			this.EditorMMSelectAll.Enabled = this.NumberedRichText.RichTextBoxMain.TextLength > 0;
		}

		private void EditorMMDelete_Click(object sender, System.EventArgs e)
		{
			// Sends a Del keystroke, which acts on the control that has focus.
			SendKeys.Send("{Del}");
		}

		private void StatusMain_PanelClick(object sender, StatusBarPanelClickEventArgs e)
		{
			// Reacts only to the first panel, and only when a load report exists.
			if (this.StatusMain.Panels[0].Equals(e.StatusBarPanel)
				&& m_oApplicationMessage != null)
				MessageBox.Show(this, m_oApplicationMessage.ToString());
		}

		private void MMFileClose_Click(object sender, System.EventArgs e)
		{
			pCloseConnection();
		}
	}
}

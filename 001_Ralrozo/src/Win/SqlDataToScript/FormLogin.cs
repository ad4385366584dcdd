/*
 * Shows a modal SQL Server login dialog and builds a connection string to the master database from
 * the chosen server and authentication mode. The server combo box is filled from
 * SqlLocator.GetServers on its first drop-down or whenever Refresh is clicked. The user name and
 * password panel is enabled only while SQL Server authentication is selected. Callers read
 * ConnectionString after the dialog returns OK.
 */
namespace Ralrozo.Win.SqlDataToScript
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
    public class FormLogin : System.Windows.Forms.Form
    {

        #region "Controls"
        private System.Windows.Forms.Label LblServer;

        private System.Windows.Forms.ComboBox CbxSqlServer;

        private System.Windows.Forms.Label LblConnection;

        private System.Windows.Forms.RadioButton RdoWindows;

        private System.Windows.Forms.Label LblUserName;

        private System.Windows.Forms.Label LblUserPwd;

        private System.Windows.Forms.TextBox TxtUserName;

        private System.Windows.Forms.TextBox TxtUserPwd;

        private System.Windows.Forms.Button BtnOK;

        private System.Windows.Forms.Button BtnCancel;

        private System.Windows.Forms.Panel PnlLogin;

        private System.Windows.Forms.RadioButton RdoSqlServer;

        private System.Windows.Forms.Button BtnRefresh;
        #endregion


        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.Container components = null;

        public FormLogin()
        {
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();

            // InitializeComponent adds no items, so the combo box always starts with "(local)" as
            // its text.
            if (this.CbxSqlServer.Items.Count == 0)
            {
                this.CbxSqlServer.Text = "(local)";
            }

            // CheckedChanged fires only on later changes, so the panel must be synced here;
            // Windows authentication is checked by default, so the panel starts disabled.
            this.PnlLogin.Enabled = this.RdoSqlServer.Checked;
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        #region Windows 窗体设计器生成的代码
        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.LblServer = new System.Windows.Forms.Label();
            this.CbxSqlServer = new System.Windows.Forms.ComboBox();
            this.LblConnection = new System.Windows.Forms.Label();
            this.RdoWindows = new System.Windows.Forms.RadioButton();
            this.RdoSqlServer = new System.Windows.Forms.RadioButton();
            this.PnlLogin = new System.Windows.Forms.Panel();
            this.TxtUserPwd = new System.Windows.Forms.TextBox();
            this.TxtUserName = new System.Windows.Forms.TextBox();
            this.LblUserPwd = new System.Windows.Forms.Label();
            this.LblUserName = new System.Windows.Forms.Label();
            this.BtnOK = new System.Windows.Forms.Button();
            this.BtnCancel = new System.Windows.Forms.Button();
            this.BtnRefresh = new System.Windows.Forms.Button();
            this.PnlLogin.SuspendLayout();
            this.SuspendLayout();
            // 
            // LblServer
            // 
            this.LblServer.Location = new System.Drawing.Point(32, 16);
            this.LblServer.Name = "LblServer";
            this.LblServer.Size = new System.Drawing.Size(72, 23);
            this.LblServer.TabIndex = 0;
            this.LblServer.Text = "SQL SERVER:";
            this.LblServer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CbxSqlServer
            // 
            this.CbxSqlServer.Location = new System.Drawing.Point(104, 16);
            this.CbxSqlServer.Name = "CbxSqlServer";
            this.CbxSqlServer.Size = new System.Drawing.Size(120, 20);
            this.CbxSqlServer.TabIndex = 1;
            this.CbxSqlServer.DropDown += new System.EventHandler(this.CbxSqlServer_DropDown);
            // 
            // LblConnection
            // 
            this.LblConnection.Location = new System.Drawing.Point(32, 48);
            this.LblConnection.Name = "LblConnection";
            this.LblConnection.Size = new System.Drawing.Size(64, 23);
            this.LblConnection.TabIndex = 2;
            this.LblConnection.Text = "连接使用:";
            // 
            // RdoWindows
            // 
            this.RdoWindows.Checked = true;
            this.RdoWindows.Location = new System.Drawing.Point(56, 72);
            this.RdoWindows.Name = "RdoWindows";
            this.RdoWindows.Size = new System.Drawing.Size(144, 24);
            this.RdoWindows.TabIndex = 3;
            this.RdoWindows.TabStop = true;
            this.RdoWindows.Text = "Windows身份认证";
            // 
            // RdoSqlServer
            // 
            this.RdoSqlServer.Location = new System.Drawing.Point(56, 104);
            this.RdoSqlServer.Name = "RdoSqlServer";
            this.RdoSqlServer.Size = new System.Drawing.Size(136, 24);
            this.RdoSqlServer.TabIndex = 4;
            this.RdoSqlServer.Text = "SQL SERVER身份认证";
            this.RdoSqlServer.CheckedChanged += new System.EventHandler(this.RdoSqlServer_CheckedChanged);
            // 
            // PnlLogin
            // 
            this.PnlLogin.Controls.Add(this.TxtUserPwd);
            this.PnlLogin.Controls.Add(this.TxtUserName);
            this.PnlLogin.Controls.Add(this.LblUserPwd);
            this.PnlLogin.Controls.Add(this.LblUserName);
            this.PnlLogin.Location = new System.Drawing.Point(64, 136);
            this.PnlLogin.Name = "PnlLogin";
            this.PnlLogin.Size = new System.Drawing.Size(200, 72);
            this.PnlLogin.TabIndex = 5;
            // 
            // TxtUserPwd
            // 
            this.TxtUserPwd.Location = new System.Drawing.Point(64, 40);
            this.TxtUserPwd.Name = "TxtUserPwd";
            this.TxtUserPwd.PasswordChar = '*';
            this.TxtUserPwd.Size = new System.Drawing.Size(128, 21);
            this.TxtUserPwd.TabIndex = 3;
            this.TxtUserPwd.Text = "";
            // 
            // TxtUserName
            // 
            this.TxtUserName.Location = new System.Drawing.Point(64, 8);
            this.TxtUserName.Name = "TxtUserName";
            this.TxtUserName.Size = new System.Drawing.Size(128, 21);
            this.TxtUserName.TabIndex = 2;
            this.TxtUserName.Text = "";
            // 
            // LblUserPwd
            // 
            this.LblUserPwd.Location = new System.Drawing.Point(8, 40);
            this.LblUserPwd.Name = "LblUserPwd";
            this.LblUserPwd.Size = new System.Drawing.Size(56, 23);
            this.LblUserPwd.TabIndex = 1;
            this.LblUserPwd.Text = "密码";
            // 
            // LblUserName
            // 
            this.LblUserName.Location = new System.Drawing.Point(8, 8);
            this.LblUserName.Name = "LblUserName";
            this.LblUserName.Size = new System.Drawing.Size(56, 23);
            this.LblUserName.TabIndex = 0;
            this.LblUserName.Text = "登录名";
            // 
            // BtnOK
            // 
            this.BtnOK.Location = new System.Drawing.Point(104, 224);
            this.BtnOK.Name = "BtnOK";
            this.BtnOK.Size = new System.Drawing.Size(40, 23);
            this.BtnOK.TabIndex = 6;
            this.BtnOK.Text = "确定";
            this.BtnOK.Click += new System.EventHandler(this.BtnOK_Click);
            // 
            // BtnCancel
            // 
            this.BtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BtnCancel.Location = new System.Drawing.Point(160, 224);
            this.BtnCancel.Name = "BtnCancel";
            this.BtnCancel.Size = new System.Drawing.Size(40, 23);
            this.BtnCancel.TabIndex = 7;
            this.BtnCancel.Text = "取消";
            this.BtnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // BtnRefresh
            // 
            this.BtnRefresh.Location = new System.Drawing.Point(232, 16);
            this.BtnRefresh.Name = "BtnRefresh";
            this.BtnRefresh.Size = new System.Drawing.Size(40, 23);
            this.BtnRefresh.TabIndex = 8;
            this.BtnRefresh.Text = "刷新";
            this.BtnRefresh.Click += new System.EventHandler(this.BtnRefresh_Click);
            // 
            // FormLogin
            // 
            this.AcceptButton = this.BtnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.CancelButton = this.BtnCancel;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this.BtnRefresh);
            this.Controls.Add(this.BtnCancel);
            this.Controls.Add(this.BtnOK);
            this.Controls.Add(this.PnlLogin);
            this.Controls.Add(this.RdoSqlServer);
            this.Controls.Add(this.RdoWindows);
            this.Controls.Add(this.LblConnection);
            this.Controls.Add(this.CbxSqlServer);
            this.Controls.Add(this.LblServer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormLogin";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SQL SERVER 登录";
            this.PnlLogin.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        #region connection string
        public string ConnectionString
        {
            get { return m_sConnectionString; }
        }
        #endregion

        #region events
        private void RdoSqlServer_CheckedChanged(object sender, System.EventArgs e)
        {
            // This handler is wired only to RdoSqlServer, so the panel is enabled exactly while
            // SQL Server authentication is chosen.
            this.PnlLogin.Enabled = (sender as System.Windows.Forms.RadioButton).Checked;
        }

        private void BtnOK_Click(object sender, System.EventArgs e)
        {
            System.Data.SqlClient.SqlConnectionStringBuilder builder = new System.Data.SqlClient.SqlConnectionStringBuilder();
            builder.DataSource = this.CbxSqlServer.Text;
            builder.InitialCatalog = "master";

            // With Windows authentication, anything typed in the user name and password boxes is
            // ignored.
            if (this.RdoWindows.Checked)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = this.TxtUserName.Text;
                builder.Password = this.TxtUserPwd.Text;
            }

            // A semicolon is appended to the builder output, e.g. "Data Source=(local);Initial
            // Catalog=master;Integrated Security=True;".
            m_sConnectionString = builder.ConnectionString + ";";

            // Setting DialogResult closes the modal dialog and makes ShowDialog return OK.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void BtnCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }
        /// <summary>
        /// Stays null until OK is clicked.
        /// </summary>
        private string m_sConnectionString = null;

        private void CbxSqlServer_DropDown(object sender, System.EventArgs e)
        {
            // Tag serves as a one-time flag: only the first drop-down triggers a refresh. Because
            // BtnRefresh_Click catches its own exceptions, Tag is set even when loading fails, so
            // later drop-downs will not retry.
            if (this.CbxSqlServer.Tag == null)
            {
                this.BtnRefresh.PerformClick();
                this.CbxSqlServer.Tag = "Inited";
            }
        }

        private void BtnRefresh_Click(object sender, System.EventArgs e)
        {
            try
            {
                // On an exception the previous list is kept and only the message is shown.
                this.CbxSqlServer.DataSource = SqlLocator.GetServers();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message);
            }
        }
        #endregion
    }
}

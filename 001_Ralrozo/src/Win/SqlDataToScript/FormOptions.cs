/*
 * Shows and edits a ScriptOptions object as a modal dialog. The constructor fills the controls
 * from a fresh ScriptOptions, and assigning ScriptOption reloads them from the given object. OK
 * copies the control values back into that same object, changing the caller's instance. Cancel
 * reloads the controls from it, throwing away unsaved edits. The row-count box must hold a
 * positive integer before focus can leave it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Ralrozo.Win.SqlDataToScript
{
    public class FormOptions : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Panel PnlBottoms;
        private System.Windows.Forms.TabControl TabMain;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.GroupBox GroupMakeOption;
        private System.Windows.Forms.Button BtnOK;
        private System.Windows.Forms.Button BtnCancel;
        private System.Windows.Forms.RadioButton RdoMakeWhenSelect;
        private System.Windows.Forms.RadioButton RdoMakeWhenRefresh;
        private System.Windows.Forms.GroupBox GroupWhereOption;
        private System.Windows.Forms.Panel PnlTab1Fill;
        private System.Windows.Forms.CheckBox CbxHasDelete;
        private System.Windows.Forms.CheckBox CbxDeleteWithWhere;
        private System.Windows.Forms.GroupBox GroupConfirmOption;
        private System.Windows.Forms.TextBox TxtConfirmRowCount;
        private System.Windows.Forms.Label LblConfirmRowCount1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox CbxHasConfirm;

        #region private members

        private ScriptOptions m_oScriptOption;
        #endregion

        private System.ComponentModel.Container components = null;

        public FormOptions()
        {
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();

            pInitFormOptions();
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.PnlBottoms = new System.Windows.Forms.Panel();
            this.BtnCancel = new System.Windows.Forms.Button();
            this.BtnOK = new System.Windows.Forms.Button();
            this.TabMain = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.PnlTab1Fill = new System.Windows.Forms.Panel();
            this.GroupConfirmOption = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.LblConfirmRowCount1 = new System.Windows.Forms.Label();
            this.TxtConfirmRowCount = new System.Windows.Forms.TextBox();
            this.CbxHasConfirm = new System.Windows.Forms.CheckBox();
            this.GroupWhereOption = new System.Windows.Forms.GroupBox();
            this.CbxDeleteWithWhere = new System.Windows.Forms.CheckBox();
            this.CbxHasDelete = new System.Windows.Forms.CheckBox();
            this.GroupMakeOption = new System.Windows.Forms.GroupBox();
            this.RdoMakeWhenRefresh = new System.Windows.Forms.RadioButton();
            this.RdoMakeWhenSelect = new System.Windows.Forms.RadioButton();
            this.PnlBottoms.SuspendLayout();
            this.TabMain.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.PnlTab1Fill.SuspendLayout();
            this.GroupConfirmOption.SuspendLayout();
            this.GroupWhereOption.SuspendLayout();
            this.GroupMakeOption.SuspendLayout();
            this.SuspendLayout();
            // 
            // PnlBottoms
            // 
            this.PnlBottoms.CausesValidation = false;
            this.PnlBottoms.Controls.Add(this.BtnCancel);
            this.PnlBottoms.Controls.Add(this.BtnOK);
            this.PnlBottoms.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PnlBottoms.Location = new System.Drawing.Point(0, 272);
            this.PnlBottoms.Name = "PnlBottoms";
            this.PnlBottoms.Size = new System.Drawing.Size(322, 36);
            this.PnlBottoms.TabIndex = 1;
            // 
            // BtnCancel
            // 
            this.BtnCancel.CausesValidation = false;
            this.BtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BtnCancel.Location = new System.Drawing.Point(172, 7);
            this.BtnCancel.Name = "BtnCancel";
            this.BtnCancel.Size = new System.Drawing.Size(48, 23);
            this.BtnCancel.TabIndex = 1;
            this.BtnCancel.Text = "取消";
            this.BtnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // BtnOK
            // 
            this.BtnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.BtnOK.Location = new System.Drawing.Point(108, 8);
            this.BtnOK.Name = "BtnOK";
            this.BtnOK.Size = new System.Drawing.Size(48, 23);
            this.BtnOK.TabIndex = 0;
            this.BtnOK.Text = "确定";
            this.BtnOK.Click += new System.EventHandler(this.BtnOK_Click);
            // 
            // TabMain
            // 
            this.TabMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.TabMain.Controls.Add(this.tabPage1);
            this.TabMain.Location = new System.Drawing.Point(4, 4);
            this.TabMain.Name = "TabMain";
            this.TabMain.SelectedIndex = 0;
            this.TabMain.Size = new System.Drawing.Size(312, 268);
            this.TabMain.TabIndex = 2;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.PnlTab1Fill);
            this.tabPage1.Controls.Add(this.GroupMakeOption);
            this.tabPage1.Location = new System.Drawing.Point(4, 21);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(304, 243);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "常规";
            // 
            // PnlTab1Fill
            // 
            this.PnlTab1Fill.Controls.Add(this.GroupConfirmOption);
            this.PnlTab1Fill.Controls.Add(this.GroupWhereOption);
            this.PnlTab1Fill.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PnlTab1Fill.Location = new System.Drawing.Point(0, 80);
            this.PnlTab1Fill.Name = "PnlTab1Fill";
            this.PnlTab1Fill.Size = new System.Drawing.Size(304, 163);
            this.PnlTab1Fill.TabIndex = 2;
            // 
            // GroupConfirmOption
            // 
            this.GroupConfirmOption.Controls.Add(this.label1);
            this.GroupConfirmOption.Controls.Add(this.LblConfirmRowCount1);
            this.GroupConfirmOption.Controls.Add(this.TxtConfirmRowCount);
            this.GroupConfirmOption.Controls.Add(this.CbxHasConfirm);
            this.GroupConfirmOption.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GroupConfirmOption.Location = new System.Drawing.Point(0, 84);
            this.GroupConfirmOption.Name = "GroupConfirmOption";
            this.GroupConfirmOption.Size = new System.Drawing.Size(304, 79);
            this.GroupConfirmOption.TabIndex = 2;
            this.GroupConfirmOption.TabStop = false;
            this.GroupConfirmOption.Text = "数据提示";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(200, 48);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(40, 23);
            this.label1.TabIndex = 3;
            this.label1.Text = "行";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LblConfirmRowCount1
            // 
            this.LblConfirmRowCount1.Location = new System.Drawing.Point(40, 48);
            this.LblConfirmRowCount1.Name = "LblConfirmRowCount1";
            this.LblConfirmRowCount1.Size = new System.Drawing.Size(104, 23);
            this.LblConfirmRowCount1.TabIndex = 2;
            this.LblConfirmRowCount1.Text = "当表中记录数超过";
            this.LblConfirmRowCount1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // TxtConfirmRowCount
            // 
            this.TxtConfirmRowCount.Location = new System.Drawing.Point(148, 48);
            this.TxtConfirmRowCount.Name = "TxtConfirmRowCount";
            this.TxtConfirmRowCount.Size = new System.Drawing.Size(40, 21);
            this.TxtConfirmRowCount.TabIndex = 1;
            this.TxtConfirmRowCount.Text = "3000";
            this.TxtConfirmRowCount.Validating += new CancelEventHandler(this.TxtConfirmRowCount_Validating);
            // 
            // CbxHasConfirm
            // 
            this.CbxHasConfirm.Checked = true;
            this.CbxHasConfirm.CheckState = System.Windows.Forms.CheckState.Checked;
            this.CbxHasConfirm.Location = new System.Drawing.Point(24, 20);
            this.CbxHasConfirm.Name = "CbxHasConfirm";
            this.CbxHasConfirm.Size = new System.Drawing.Size(272, 24);
            this.CbxHasConfirm.TabIndex = 0;
            this.CbxHasConfirm.Text = "数据过多时提示(Where语句为空时生效)";
            // 
            // GroupWhereOption
            // 
            this.GroupWhereOption.Controls.Add(this.CbxDeleteWithWhere);
            this.GroupWhereOption.Controls.Add(this.CbxHasDelete);
            this.GroupWhereOption.Dock = System.Windows.Forms.DockStyle.Top;
            this.GroupWhereOption.Location = new System.Drawing.Point(0, 0);
            this.GroupWhereOption.Name = "GroupWhereOption";
            this.GroupWhereOption.Size = new System.Drawing.Size(304, 84);
            this.GroupWhereOption.TabIndex = 1;
            this.GroupWhereOption.TabStop = false;
            this.GroupWhereOption.Text = "DELETE 前缀";
            // 
            // CbxDeleteWithWhere
            // 
            this.CbxDeleteWithWhere.Location = new System.Drawing.Point(44, 52);
            this.CbxDeleteWithWhere.Name = "CbxDeleteWithWhere";
            this.CbxDeleteWithWhere.Size = new System.Drawing.Size(252, 24);
            this.CbxDeleteWithWhere.TabIndex = 1;
            this.CbxDeleteWithWhere.Text = "包含 WHERE 条件";
            // 
            // CbxHasDelete
            // 
            this.CbxHasDelete.Location = new System.Drawing.Point(24, 24);
            this.CbxHasDelete.Name = "CbxHasDelete";
            this.CbxHasDelete.Size = new System.Drawing.Size(272, 24);
            this.CbxHasDelete.TabIndex = 0;
            this.CbxHasDelete.Text = "生成 DELETE 前缀";
            // 
            // GroupMakeOption
            // 
            this.GroupMakeOption.Controls.Add(this.RdoMakeWhenRefresh);
            this.GroupMakeOption.Controls.Add(this.RdoMakeWhenSelect);
            this.GroupMakeOption.Dock = System.Windows.Forms.DockStyle.Top;
            this.GroupMakeOption.Location = new System.Drawing.Point(0, 0);
            this.GroupMakeOption.Name = "GroupMakeOption";
            this.GroupMakeOption.Size = new System.Drawing.Size(304, 80);
            this.GroupMakeOption.TabIndex = 0;
            this.GroupMakeOption.TabStop = false;
            this.GroupMakeOption.Text = "脚本生成";
            // 
            // RdoMakeWhenRefresh
            // 
            this.RdoMakeWhenRefresh.Location = new System.Drawing.Point(24, 48);
            this.RdoMakeWhenRefresh.Name = "RdoMakeWhenRefresh";
            this.RdoMakeWhenRefresh.Size = new System.Drawing.Size(272, 24);
            this.RdoMakeWhenRefresh.TabIndex = 1;
            this.RdoMakeWhenRefresh.Text = "手动刷新时生成";
            // 
            // RdoMakeWhenSelect
            // 
            this.RdoMakeWhenSelect.Checked = true;
            this.RdoMakeWhenSelect.Location = new System.Drawing.Point(24, 20);
            this.RdoMakeWhenSelect.Name = "RdoMakeWhenSelect";
            this.RdoMakeWhenSelect.Size = new System.Drawing.Size(272, 24);
            this.RdoMakeWhenSelect.TabIndex = 0;
            this.RdoMakeWhenSelect.TabStop = true;
            this.RdoMakeWhenSelect.Text = "选择表名时自动生成";
            // 
            // FormOptions
            // 
            this.AcceptButton = this.BtnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.CancelButton = this.BtnCancel;
            this.ClientSize = new System.Drawing.Size(322, 308);
            this.Controls.Add(this.TabMain);
            this.Controls.Add(this.PnlBottoms);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormOptions";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "选项";
            this.PnlBottoms.ResumeLayout(false);
            this.TabMain.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.PnlTab1Fill.ResumeLayout(false);
            this.GroupConfirmOption.ResumeLayout(false);
            this.GroupWhereOption.ResumeLayout(false);
            this.GroupMakeOption.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        public ScriptOptions ScriptOption
        {
            get
            {
                return m_oScriptOption;
            }
            set
            {
                // Assigning an object that Equals the current one skips the reload, so the
                // controls keep whatever the user last typed.
                if (m_oScriptOption==null || value==null || ! m_oScriptOption.Equals(value)){
                    m_oScriptOption = value;

                    pInitFormOptions();
                }
            }
        }
        private void pInitFormOptions(){
            // With nothing assigned, the controls show the defaults of a new ScriptOptions, but
            // pSetOptions then has no object to write to, so OK keeps nothing.
            ScriptOptions oOption = (m_oScriptOption==null) ? new ScriptOptions() : m_oScriptOption;
            // Only the "on select" radio is set; any MakeScript value other than
            // MakeWhenSelectTable leaves it unchecked.
            RdoMakeWhenSelect.Checked  = (oOption.MakeScript==MakeScriptEnum.MakeWhenSelectTable);
            CbxHasDelete.Checked       = oOption.HasDeleteCommand;
            CbxDeleteWithWhere.Checked = oOption.HasDeleteCommandWithWhere;
            CbxHasConfirm.Checked      = oOption.ConfirmWhenOverRowCount;
            TxtConfirmRowCount.Text    = oOption.ConfirmRowCount.ToString();
        }

        private void pSetOptions(){
            if (m_oScriptOption != null){
                // RdoMakeWhenRefresh is the only other choice in the group, so anything but
                // RdoMakeWhenSelect means MakeWhenRefresh.
                m_oScriptOption.MakeScript                 = RdoMakeWhenSelect.Checked ? MakeScriptEnum.MakeWhenSelectTable : MakeScriptEnum.MakeWhenRefresh;
                m_oScriptOption.HasDeleteCommand           = CbxHasDelete.Checked;
                m_oScriptOption.HasDeleteCommandWithWhere  = CbxDeleteWithWhere.Checked;
                m_oScriptOption.ConfirmWhenOverRowCount    = CbxHasConfirm.Checked;
                // Relies on TxtConfirmRowCount_Validating having already accepted the text; a
                // non-numeric string would make Convert.ToInt32 throw here.
                m_oScriptOption.ConfirmRowCount            = Convert.ToInt32(TxtConfirmRowCount.Text);
            }
        }
        private void BtnOK_Click(object sender, System.EventArgs e)
        {
            pSetOptions();
        }

        private void TxtConfirmRowCount_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Starts at -1 so that text which fails to parse falls into the rejecting branch. For
            // example, "abc" gives -1, "0" gives 0 and both are refused, while "3000" is accepted.
            int nCount = -1;
            try{
                nCount = Convert.ToInt32((sender as TextBox).Text);
            }catch{

            }
            if (nCount > 0){
                e.Cancel = false;
            }else{
                MessageBox.Show(this,"记录数必须是一个正整数！");
                // Cancelling keeps focus in the text box until the value is valid; Cancel still
                // works because BtnCancel and its panel have CausesValidation off.
                e.Cancel = true;
            }

        }

        private void BtnCancel_Click(object sender, System.EventArgs e)
        {
            // Restores the controls from the stored options, so the next time the dialog opens it
            // shows the saved values rather than the abandoned edits.
            pInitFormOptions();
        }
    }
}

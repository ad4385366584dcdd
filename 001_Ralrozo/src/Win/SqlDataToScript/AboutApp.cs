using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Ralrozo.Win.SqlDataToScript
{
    /// <summary>
    /// 关于对话框
    /// </summary>
    public class AboutApp : System.Windows.Forms.Form
    {
        public System.Windows.Forms.Button BtnOK;
        private System.Windows.Forms.Label LblProduct;
        private System.Windows.Forms.Label LblVersion;
        private System.Windows.Forms.Label LblCopyright;

        /// <summary>
        /// InitializeComponent never assigns this, so Dispose finds it null and skips it.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public AboutApp()
        {
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();

            // The texts are read from this program's own assembly attributes.
            Assembly oAssembly = Assembly.GetExecutingAssembly();
            this.LblProduct.Text = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(oAssembly, typeof(AssemblyProductAttribute))).Product;
            this.LblVersion.Text = "版本 " + oAssembly.GetName().Version.ToString();
            this.LblCopyright.Text = ((AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(oAssembly, typeof(AssemblyCopyrightAttribute))).Copyright;
            // The title reuses the product label, so it must follow the assignment two lines up.
            this.Text = "关于 " + this.LblProduct.Text;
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
            this.LblProduct = new System.Windows.Forms.Label();
            this.LblVersion = new System.Windows.Forms.Label();
            this.LblCopyright = new System.Windows.Forms.Label();
            this.BtnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // LblProduct
            // 
            this.LblProduct.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold);
            this.LblProduct.Location = new System.Drawing.Point(16, 16);
            this.LblProduct.Name = "LblProduct";
            this.LblProduct.Size = new System.Drawing.Size(264, 23);
            this.LblProduct.TabIndex = 0;
            // 
            // LblVersion
            // 
            this.LblVersion.Location = new System.Drawing.Point(16, 44);
            this.LblVersion.Name = "LblVersion";
            this.LblVersion.Size = new System.Drawing.Size(264, 23);
            this.LblVersion.TabIndex = 1;
            // 
            // LblCopyright
            // 
            this.LblCopyright.Location = new System.Drawing.Point(16, 72);
            this.LblCopyright.Name = "LblCopyright";
            this.LblCopyright.Size = new System.Drawing.Size(264, 23);
            this.LblCopyright.TabIndex = 2;
            // 
            // BtnOK
            // 
            this.BtnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.BtnOK.Location = new System.Drawing.Point(124, 104);
            this.BtnOK.Name = "BtnOK";
            this.BtnOK.Size = new System.Drawing.Size(48, 23);
            this.BtnOK.TabIndex = 3;
            this.BtnOK.Text = "确定";
            // 
            // AboutApp
            // 
            this.AcceptButton = this.BtnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.CancelButton = this.BtnOK;
            this.ClientSize = new System.Drawing.Size(296, 140);
            this.Controls.Add(this.BtnOK);
            this.Controls.Add(this.LblCopyright);
            this.Controls.Add(this.LblVersion);
            this.Controls.Add(this.LblProduct);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutApp";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);

        }
        #endregion
    }
}

/*
 * Provides a rich text editor with a line-number gutter. A left-docked panel draws the numbers for
 * the RichTextBoxEx beside it. Each time the panel paints, it first measures the visible range and
 * the gutter width into a shared LineNumberInfo, then draws from those values, so the two steps
 * must run in that order. Resizing, scrolling and some text changes in the editor invalidate the
 * panel to trigger a new paint. The border style is applied through the window styles in
 * CreateParams.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Ralrozo.Win.SqlDataToScript
{
	/// <summary>
	/// 行号信息 
	/// </summary>
	public class LineNumberInfo{
        /// <summary>
        /// Line pitch used for both layout and drawing: the editor font's height.
        /// </summary>
        public int FontHeight;
        /// <summary>
        /// Character index at the top-left of the visible area, used to find the first visible line
        /// and its pixel offset.
        /// </summary>
        public int FirstIndex;
		/// <summary>
		/// Zero-based line index of FirstIndex.
		/// </summary>
		public int FirstLine;
		/// <summary>
		/// Compared against the current line count in RichTextBoxMain_TextChanged to decide whether
		/// to repaint.
		/// </summary>
		public int TotalLines;
		/// <summary>
		/// Number of digits the labels are padded to, so the numbers line up on the right.
		/// </summary>
		public int MaxRowNumberLength = 1;
	}
	/// <summary>
	/// 带行号的 RichTextBox 控件。
	/// </summary>
	public class NumberedRichTextBox : System.Windows.Forms.UserControl
	{
		public System.Windows.Forms.Panel PnlNumber;
		public RichTextBoxEx RichTextBoxMain;
        private System.ComponentModel.Container components = null;
		private BorderStyle borderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
		
		//行号信息 
		private LineNumberInfo m_oLineNumberInfo;
		/// <summary>
		/// 控件的边框风格
		/// </summary>
		[Bindable(false), Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		public BorderStyle BorderStyle{
			get { return borderStyle; }
			set
			{
				if (borderStyle != value){
					// Rejects values outside the enum, such as (BorderStyle)7, before they reach
					// CreateParams.
					if (!Enum.IsDefined(typeof(System.Windows.Forms.BorderStyle), value)){
						throw new InvalidEnumArgumentException("value", (int) value, typeof(System.Windows.Forms.BorderStyle));
					}
					borderStyle = value;
					// UpdateStyles makes the window re-read CreateParams, which is where the
					// border is actually applied.
					this.UpdateStyles();
				}
			}
		}
		public RichTextBox Content{
			get{
				return this.RichTextBoxMain;
			}
		}
		public NumberedRichTextBox()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();

			m_oLineNumberInfo = new LineNumberInfo();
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

        /// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.PnlNumber = new System.Windows.Forms.Panel();
			this.RichTextBoxMain = new SqlDataToScript.RichTextBoxEx();
			this.SuspendLayout();
			// 
			// PnlNumber
			// 
			this.PnlNumber.Dock = System.Windows.Forms.DockStyle.Left;
			this.PnlNumber.Location = new System.Drawing.Point(0, 0);
			this.PnlNumber.Name = "PnlNumber";
			this.PnlNumber.Size = new System.Drawing.Size(40, 150);
			this.PnlNumber.TabIndex = 0;
			this.PnlNumber.Paint += new System.Windows.Forms.PaintEventHandler(this.PnlNumber_Paint);
			// 
			// RichTextBoxMain
			// 
			this.RichTextBoxMain.AcceptsTab = true;
			this.RichTextBoxMain.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.RichTextBoxMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.RichTextBoxMain.Location = new System.Drawing.Point(40, 0);
			this.RichTextBoxMain.Name = "RichTextBoxMain";
			this.RichTextBoxMain.Size = new System.Drawing.Size(110, 150);
			this.RichTextBoxMain.TabIndex = 0;
			this.RichTextBoxMain.Text = "";
			this.RichTextBoxMain.WordWrap = false;
			this.RichTextBoxMain.Resize += new System.EventHandler(this.RichTextBoxMain_Resize);
			this.RichTextBoxMain.VScroll += new System.EventHandler(this.RichTextBoxMain_VScroll);
			this.RichTextBoxMain.TextChanged += new System.EventHandler(this.RichTextBoxMain_TextChanged);
			// 
			// NumberedRichTextBox
			// 
			this.Controls.Add(this.RichTextBoxMain);
			this.Controls.Add(this.PnlNumber);
			this.Name = "NumberedRichTextBox";
			this.ResumeLayout(false);

		}
		#endregion
		protected override CreateParams CreateParams{
			get{
				CreateParams createParams = base.CreateParams;
				// Both border flags are cleared first, so switching styles never leaves the old
				// border set; None keeps both cleared.
				createParams.ExStyle |= 0x00010000;  // WS_EX_CONTROLPARENT
				createParams.ExStyle &= -513;   // ~ WS_EX_CLIENTEDGE
				createParams.Style &= -8388609;   // ~WS_BORDER
				switch (this.borderStyle){
					case System.Windows.Forms.BorderStyle.FixedSingle:
						createParams.Style |= 8388608;   // WS_BORDER
						break;
					case System.Windows.Forms.BorderStyle.Fixed3D:
						createParams.ExStyle |= 512;   // WS_EX_CLIENTEDGE
						break;
					default:
						break;
				}
				return createParams;
			}
		}

		//计算行号信息
		private void pSetLineNumberWidth(Graphics g){
			m_oLineNumberInfo.FontHeight = this.RichTextBoxMain.Font.Height;
			//根据垂直滚动条的位置计算首行下标
			Point p				= new Point(0,(int)(g.VisibleClipBounds.Y + m_oLineNumberInfo.FontHeight/3));
			m_oLineNumberInfo.FirstIndex	= RichTextBoxMain.GetCharIndexFromPosition(p);
			m_oLineNumberInfo.FirstLine	= RichTextBoxMain.GetLineFromCharIndex(m_oLineNumberInfo.FirstIndex);
			//根据可见区域的高度计算可见的行数
			int nLinesVisible	= (RichTextBoxMain.Height-1)/m_oLineNumberInfo.FontHeight + 1;
			//计算行号的总位数
			int nTotalRow		= m_oLineNumberInfo.FirstLine + 1 + nLinesVisible;
			m_oLineNumberInfo.MaxRowNumberLength	= nTotalRow.ToString().Length;
			//根据行号的位数设置行号区域的宽度
			PnlNumber.Width	= Convert.ToInt32(g.MeasureString(nTotalRow.ToString(),RichTextBoxMain.Font).Width) + 2;
		}
		//绘制行号
		private void DrawRichTextBoxLineNumbers(Graphics g){
			g.Clear(Control.DefaultBackColor);
			float lineY=0;
			int lineNumber=this.m_oLineNumberInfo.FirstLine;
			//计算总行数
			int totalFileLines = RichTextBoxMain.GetLineFromCharIndex(Int32.MaxValue)+1;

			//基于首行下标计算首行Y坐标
			int firstLineY = RichTextBoxMain.GetPositionFromCharIndex(this.m_oLineNumberInfo.FirstIndex).Y;
			//Drawing starts
			while(lineY < g.VisibleClipBounds.Y + g.VisibleClipBounds.Height){
				// The loop starts one row above the first visible line with label FirstLine, which
				// is that earlier line's one-based number. With FirstLine 5, "5" is drawn at
				// firstLineY+2-FontHeight and "6" at firstLineY+2.
				lineY = firstLineY + 2 + m_oLineNumberInfo.FontHeight*(lineNumber-m_oLineNumberInfo.FirstLine-1);
				// Rows past the end of the text get no label, so a three-line text shows only 1 to
				// 3.
				if (lineNumber <= totalFileLines)
					g.DrawString(lineNumber.ToString().PadLeft(m_oLineNumberInfo.MaxRowNumberLength,' '),this.RichTextBoxMain.Font,Brushes.DarkBlue,2,lineY);
				lineNumber++;
			}
		}

		private void PnlNumber_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			//计算行号信息
			pSetLineNumberWidth(e.Graphics);
			DrawRichTextBoxLineNumbers(e.Graphics);
		}

		private void RichTextBoxMain_Resize(object sender, System.EventArgs e)
		{
			//行号区域应与编辑区同步刷新
			this.PnlNumber.Invalidate();
		}

		private void RichTextBoxMain_VScroll(object sender, System.EventArgs e)
		{
			this.PnlNumber.Invalidate();
		}

		private void RichTextBoxMain_TextChanged(object sender, System.EventArgs e)
		{
			// Plain edits within a line don't repaint the gutter; only a line count different from
			// TotalLines does.
			if ((this.RichTextBoxMain.GetLineFromCharIndex(Int32.MaxValue)+1) != this.m_oLineNumberInfo.TotalLines)
				this.PnlNumber.Invalidate();
		}

		private void MMCut_Click(object sender, System.EventArgs e)
		{
			this.RichTextBoxMain.Cut();
		}

		private void MMCopy_Click(object sender, System.EventArgs e)
		{
			this.RichTextBoxMain.Copy();
		}

		private void MMPaste_Click(object sender, System.EventArgs e)
		{
			this.RichTextBoxMain.Paste();
		}

		private void MMDelete_Click(object sender, System.EventArgs e)
		{
			// SendKeys goes to whichever control has focus, so this deletes in the editor only
			// while it is focused.
			SendKeys.Send("{DEL}");
		}

		private void MMSelectAll_Click(object sender, System.EventArgs e)
		{
			this.RichTextBoxMain.SelectAll();
		}
    }
}

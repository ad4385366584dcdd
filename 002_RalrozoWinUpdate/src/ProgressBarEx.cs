/*
 * A custom-drawn progress bar with a gradient fill, optional segments, and text that switches
 * colour where the bar covers it. All drawing goes into a cached bitmap that OnPaint builds only
 * when the cache is empty. Every property setter and every size or back-colour change calls
 * pUpdateControl, which drops the cache and invalidates the control, so the next paint rebuilds
 * it. The layers are drawn in this order: border, tiled background image, text in ForeColor, then
 * gradient, optional tiled image and highlight-coloured text, clipped to the filled segments.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace Ralrozo.Win.Update
{
	public class ProgressBarEx : System.Windows.Forms.UserControl
	{
		private Color m_oBorderColor;
		private Color m_oBeginColor;
		private Color m_oEndColor;
		private Color m_oHighLightColor;
		private int m_iBorderWidth;
		private int m_iMaximum;
		private int m_iMinimum;
		private int m_iValue;
		private int m_iPadding;
		private int m_iStepWidth;
		private int m_iStepDistance;
		private Image m_oImage;
		/// <summary>
		/// The cached rendering; null means it is stale and will be rebuilt on the next paint.
		/// </summary>
		private Bitmap m_oBufferBmp ;
		private GradientMode m_oGradientStyle;

		public ProgressBarEx() : base()
		{
			// All painting is done here from the cached bitmap, so the control paints itself fully
			// in WM_PAINT.
			SetStyle(ControlStyles.OptimizedDoubleBuffer 
				| ControlStyles.UserPaint 
				| ControlStyles.SupportsTransparentBackColor 
				| ControlStyles.AllPaintingInWmPaint, true);
			// Resize repaint is handled in OnSizeChanged instead, which must also drop the cached
			// bitmap because it was built at the old size.
			SetStyle(ControlStyles.ResizeRedraw,false);

			// These defaults match the DefaultValue attributes on the properties below.
			m_iMaximum = 100;
			m_iMinimum = 0;
			m_oBorderColor = Color.Black;
			m_oBeginColor =  Color.FromArgb(171,237,172);
			m_oEndColor = Color.FromArgb(40,210,43);
			m_oHighLightColor = Color.White;
			m_oGradientStyle = GradientMode.VerticalCenter;
			m_iPadding = 1 ;
			m_iBorderWidth = 1 ;
			m_iStepDistance = 2;
			m_iStepWidth = 5;
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if( m_oBufferBmp != null )
					m_oBufferBmp.Dispose ();
			}
			base.Dispose (disposing);
		}

		#region 重载

		protected override ImeMode DefaultImeMode
		{
			get
			{
				return ImeMode.Disable;
			}
		}

		protected override Size DefaultSize
		{
			get
			{
				return new Size(100,20);
			}
		}

		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public override Image BackgroundImage
		{
			get
			{
				return base.BackgroundImage;
			}
			set
			{
				// Skips rebuilding the cache when the same image is assigned again.
				if ( base.BackgroundImage != value )
				{
					base.BackgroundImage = value;
					pUpdateControl();
				}
			}
		}

		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font =value;
				pUpdateControl();
			}
		}

		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Description("获取或设置控件的前景色")]
		public override Color ForeColor
		{
			// Only the setter is overridden; the inherited getter still applies.
			set
			{
				if ( base.ForeColor != value )
				{
					base.ForeColor = value;
					pUpdateControl();
				}
			}
		}

		/// <summary>
		/// Hidden from the designer; painting always fills from the left regardless of this value.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override RightToLeft RightToLeft
		{
			get
			{
				return base.RightToLeft;
			}
			set
			{
				base.RightToLeft = value;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new bool TabStop
		{
			get
			{
				return base.TabStop;
			}
			set
			{
				base.TabStop =value;
			}
		}

		/// <summary>
		/// The text is drawn centred, and only when it fits inside the area within border and
		/// padding.
		/// </summary>
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public override string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				base.Text =value;
				pUpdateControl();
			}
		}

		#endregion
		#region 属性

		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Description("获取或设置进度条的起始颜色")]
		[DefaultValue(typeof(Color),"171,237,172")]
		public Color BeginColor
		{
			get
			{
				return m_oBeginColor;
			}
			set
			{
				if ( m_oBeginColor != value )
				{
					m_oBeginColor = value;
					pUpdateControl();
				}
			}
		}
		

		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[DefaultValue(typeof(Color),"40,210,43")]
		[Description("获取或设置进度条的边缘色彩")]
		public Color EndColor
		{
			get
			{
				return m_oEndColor;
			}
			set
			{
				if ( m_oEndColor != value )
				{
					m_oEndColor = value;
					pUpdateControl();
				}
			}
		}

		/// <summary>
		/// The two centre styles build the brush over only half the inner rectangle, and the wrap
		/// mode set in OnPaint repeats it over the rest.
		/// </summary>
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[DefaultValue(typeof(GradientMode),"VerticalCenter")]
		[Description("获取或设置进度条的进度样式")]
		public GradientMode GradientStyle
		{
			get
			{
				return m_oGradientStyle;
			}
			set
			{
				if ( m_oGradientStyle != value )
				{
					m_oGradientStyle = value;
					pUpdateControl();
				}
			}
		}

		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Description("获取或设置进度条的高亮文本颜色")]
		[DefaultValue("White")]
		public Color HighLightColor
		{
			get
			{
				return m_oHighLightColor;
			}
			set
			{
				if ( m_oHighLightColor != value )
				{
					m_oHighLightColor = value;
					pUpdateControl();
				}
			}
		}

		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public Image Image
		{
			get
			{
				return m_oImage;
			}
			set
			{
				if ( m_oImage != value )
				{
					m_oImage = value;
					pUpdateControl();
				}
			}
		}

		/// <summary>
		/// Zero or less leaves the clip region unbounded, giving a solid bar instead of separate
		/// segments.
		/// </summary>
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Description("获取或设置进度条两个显示单元的距离")]
		[DefaultValue(2)]
		public int StepDistance
		{
			get
			{
				return m_iStepDistance;
			}
			set
			{
				if ( m_iStepDistance != value )
				{
					m_iStepDistance = value;
					pUpdateControl();
				}
			}
		}


		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Description("获取或设置进度条显示单元的宽度")]
		[DefaultValue(5)]
		public int StepWidth
		{
			get
			{
				return m_iStepWidth;
			}
			set
			{
				if ( m_iStepWidth != value )
				{
					m_iStepWidth = value;
					pUpdateControl();
				}
			}
		}

		[Description("获取或设置控件的边框颜色")]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Browsable(true)]
		[DefaultValue("Black")]
		public Color BorderColor
		{
			get
			{
				return m_oBorderColor;
			}
			set
			{
				if ( m_oBorderColor != value )
				{
					m_oBorderColor = value;
					pUpdateControl();
				}
			}
		}

		/// <summary>
		/// Zero is allowed and draws no border; negative values throw.
		/// </summary>
		[Description("边框宽度不得小于0。")]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Browsable(true)]
		[DefaultValue(1)]
		public int BorderWidth
		{
			get
			{
				return m_iBorderWidth;
			}
			set
			{
				if ( value < 0)
					throw new ArgumentException("边框宽度不得小于0。","BorderWidth");
				if ( m_iBorderWidth != value )
				{
					m_iBorderWidth = value;
					pUpdateControl();
				}
			}
		}

		[Description("进度条空白距离不能小于0。")]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Browsable(true)]
		[DefaultValue(1)]
		public int Padding
		{
			get
			{
				return m_iPadding;
			}
			set
			{
				if ( value < 0)
					throw new ArgumentException("进度条空白距离不能小于0。","Padding");
				if ( m_iPadding != value )
				{
					m_iPadding = value;
					pUpdateControl();
				}
			}
		}

		/// <summary>
		/// Raising the minimum pushes Maximum and Value up with it, so Mininum &lt;= Value &lt;=
		/// Maximum always holds.
		/// </summary>
		[Description("获取或设置控件范围的最小值。")]
		[Browsable(true)]
		[DefaultValue(0)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public int Mininum
		{
			get
			{
				return m_iMinimum;
			}
			set
			{
				if ( value < 0 )
					throw new ArgumentException("不正确的属性值：Mininum属性不得小于0！","Mininum");
				if ( m_iMaximum < value )
					m_iMaximum = value;
				if ( m_iValue < value )
					m_iValue = value;
				if ( m_iMinimum != value )
				{
					m_iMinimum = value;
					pUpdateControl();
				}
			}
		}

		/// <summary>
		/// Lowering the maximum pulls Mininum and Value down with it, keeping the same ordering.
		/// </summary>
		[Description("获取或设置控件范围的最大值。")]
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[DefaultValue(100)]
		public int Maximum
		{
			get
			{
				return m_iMaximum;
			}
			set
			{
				if ( value < 0 )
					throw new ArgumentException("不正确的属性值：Maximum属性不得小于0！","Mininum");
				if ( m_iMinimum > value )
					m_iMinimum = value;
				if ( m_iValue > value )
					m_iValue = value;
				if ( m_iMaximum != value )
				{
					m_iMaximum = value;
					pUpdateControl();
				}
			}
		}

		/// <summary>
		/// Out-of-range values throw instead of being clamped; there is no unchanged check, so
		/// every assignment rebuilds the bitmap.
		/// </summary>
		[Description("获取或设置进度栏的当前进度。")]
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[DefaultValue(0)]
		public int Value
		{
			get
			{
				return m_iValue;
			}
			set
			{
				if ( value > m_iMaximum )
					throw new ArgumentException("指定的属性值超出范围！","Value");
				if ( value < m_iMinimum )
					throw new ArgumentException("指定的属性值超出范围！","Value");
				m_iValue = value;
				pUpdateControl();
			}
		}
		#endregion
		#region 事件响应

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			if ( m_oBufferBmp == null )
			{
				// The bitmap takes the control's current size.
				m_oBufferBmp = new Bitmap(this.Width, this.Height);
				Graphics oGraphics = Graphics.FromImage( m_oBufferBmp );
				oGraphics.CompositingQuality = CompositingQuality.HighQuality;
				oGraphics.Clear(this.BackColor);
				if ( m_iBorderWidth > 0 )
					using (Pen oPen = new Pen(this.BorderColor,this.m_iBorderWidth)) oGraphics.DrawRectangle(oPen, this.m_iBorderWidth/2, this.m_iBorderWidth/2, Math.Max(0, this.Width - this.m_iBorderWidth), Math.Max(0, this.Height - this.m_iBorderWidth));
				// Nothing inside the border is drawn when the border takes up the whole control.
				if ( this.Width > 2 * this.m_iBorderWidth && this.Height > 2 * this.m_iBorderWidth )
				{
					if ( this.BackgroundImage != null )
						using (TextureBrush oBackBrush = new TextureBrush(this.BackgroundImage,WrapMode.TileFlipXY)) oGraphics.FillRectangle(oBackBrush, this.m_iBorderWidth, this.m_iBorderWidth, this.Width - 2 * this.m_iBorderWidth, this.Height - 2 * this.m_iBorderWidth);
					// The inner rectangle lies inside border plus padding: for Width 260, border 1
					// and padding 1 it starts at x=2 and is 256 wide.
					if ( this.Width > 2 * (this.m_iBorderWidth + this.m_iPadding) && this.Height > 2 * (this.m_iBorderWidth + this.m_iPadding) )
					{
						Rectangle oRectangle = new Rectangle(this.m_iBorderWidth + this.m_iPadding , this.m_iBorderWidth + this.m_iPadding, this.Width - 2 * (this.m_iBorderWidth + this.m_iPadding), this.Height - 2 * (this.m_iBorderWidth + this.m_iPadding));
						Rectangle oRectangle2;
						LinearGradientBrush oBrush = null;
						Region oRegion = null;
						PointF oDrawPoint = new PointF(-1, -1);
						// oDrawPoint stays at (-1,-1) when there is no text or it does not fit,
						// and the highlight pass below checks this to skip the second draw.
						if ( this.Text != null && this.Text.Length > 0 )
						{
							Size oTextSize = Size.Ceiling(oGraphics.MeasureString(this.Text,this.Font));
							if ( oRectangle.Width >= oTextSize.Width && oRectangle.Height >= oTextSize.Height )
							{
								oDrawPoint = new PointF((oRectangle.Left + (oRectangle.Width - oTextSize.Width)/2), oRectangle.Top + (oRectangle.Height - oTextSize.Height)/2);
								// This first pass colours the text where the bar will not cover
								// it.
								using (SolidBrush oTextBrush = new SolidBrush(this.ForeColor)) oGraphics.DrawString(this.Text, this.Font, oTextBrush,oDrawPoint);
							}
						}
						switch( this.m_oGradientStyle )
						{
							case GradientMode.HorizontalCenter:
								// Left half only: for width 256 the brush rectangle is 256 - 128 =
								// 128 wide.
								oRectangle2 = new Rectangle(oRectangle.Left , oRectangle.Top, oRectangle.Width - oRectangle.Width/2, oRectangle.Height);
								oBrush = new LinearGradientBrush(oRectangle2, this.m_oBeginColor, this.m_oEndColor, LinearGradientMode.Horizontal);
								break;
							case GradientMode.Vertical:
								oRectangle2 = oRectangle;
								oBrush = new LinearGradientBrush(oRectangle2, this.m_oBeginColor, this.m_oEndColor, LinearGradientMode.Vertical);
								break;
							case GradientMode.VerticalCenter:
								oRectangle2 = new Rectangle(oRectangle.Left , oRectangle.Top, oRectangle.Width, oRectangle.Height - oRectangle.Height/2);
								oBrush = new LinearGradientBrush(oRectangle2, this.m_oBeginColor, this.m_oEndColor, LinearGradientMode.Vertical);
								break;
							default:
								oRectangle2 = oRectangle;
								oBrush = new LinearGradientBrush(oRectangle2, this.m_oBeginColor, this.m_oEndColor, LinearGradientMode.Horizontal);
								break;
						}
						// A new Region is infinite, so without segments the intersection below
						// yields exactly the filled rectangle.
						oRegion = new Region();
						if (this.m_iStepDistance > 0)
						{
							oRegion.MakeEmpty();
							// Builds enough segments to reach past the right edge. For an inner
							// width of 256 and step 5+2: 255/7+1 = 37, so i runs 0..37, giving 38
							// segments spanning 266 pixels; the overhang is clipped by the
							// intersection.
							for(int i=0 ; i <= ((oRectangle.Width -1 )/(this.m_iStepWidth + this.m_iStepDistance)+1); i++)
							{
								oRectangle2 = new Rectangle(this.m_iBorderWidth + this.m_iPadding + i * ( this.m_iStepWidth + this.m_iStepDistance), this.m_iBorderWidth + this.m_iPadding, this.m_iStepWidth, this.Height - (m_iBorderWidth + m_iPadding));
								oRegion.Union(oRectangle2);
							}
						}
						// Filled width = inner width*(Value-Mininum)/(Maximum-Mininum):
						// 256*(25-0)/100 = 64. When Maximum equals Mininum the width is 0, which
						// avoids dividing by zero.
						oRegion.Intersect (new Rectangle(this.m_iBorderWidth + this.m_iPadding , this.m_iBorderWidth + this.m_iPadding , (this.m_iMaximum > this.m_iMinimum ? (this.Width - 2 * ( this.m_iBorderWidth + this.m_iPadding )) * (this.m_iValue - this.m_iMinimum) / (this.m_iMaximum - this.m_iMinimum) : 0) ,(this.Width - (this.m_iBorderWidth + this.m_iPadding))));
						// From here on the gradient, the image and the highlight text land only
						// inside the filled segments.
						oGraphics.Clip = oRegion;
						oBrush.WrapMode = WrapMode.TileFlipX;

						oGraphics.FillRectangle(oBrush, oRectangle);
						if ( this.m_oImage != null && this.m_oImage.Width > 0)
							using (TextureBrush oImageBrush = new TextureBrush(this.m_oImage,WrapMode.Tile)) oGraphics.FillRectangle(oImageBrush, oRectangle);
						// Redrawing the text under the clip makes the part over the filled bar
						// appear in HighLightColor.
						if ( oDrawPoint.X >= 0 )
							using (SolidBrush oHighLightBrush = new SolidBrush(this.m_oHighLightColor)) oGraphics.DrawString(this.Text,this.Font, oHighLightBrush,oDrawPoint);
						oBrush.Dispose ();
						oRegion.Dispose ();
					}
				}
				oGraphics.Dispose ();
			}
			// Every paint copies the cached bitmap; the expensive drawing above runs only after
			// the cache has been cleared.
			e.Graphics.DrawImage(this.m_oBufferBmp,0,0);
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged (e);
			pUpdateControl();
		}

		/// <summary>
		/// Needed because ResizeRedraw is off: without it the old-size bitmap would still be drawn.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged (e);
			pUpdateControl();
		}
		#endregion
		#region 方法

		/// <summary>
		/// Disposing and nulling the cache makes the next OnPaint rebuild it; Invalidate schedules
		/// that paint.
		/// </summary>
		private void pUpdateControl()
		{
			if( m_oBufferBmp != null )
			{
				m_oBufferBmp.Dispose ();
				m_oBufferBmp = null;
			}
			this.Invalidate ();
		}
		#endregion
	}
}

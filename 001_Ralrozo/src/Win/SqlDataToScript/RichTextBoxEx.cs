/*
 * Raises the RichTextBox horizontal and vertical scroll events from the raw Windows scroll
 * messages before normal message handling runs.
 */
using System;
using System.Windows.Forms;

namespace Ralrozo.Win.SqlDataToScript {

	/// <summary>
	/// Make the RichTextBox with extended features. Now it support horizontal scroll event.
	/// </summary>
	public class RichTextBoxEx : RichTextBox {
		private const int WM_VSCROLL = 0x115;
		private const int WM_HSCROLL = 0x114;

		protected override void WndProc(ref System.Windows.Forms.Message m) {
			if(m.Msg == WM_HSCROLL)
				OnHScroll(EventArgs.Empty);
			else if(m.Msg == WM_VSCROLL)
				OnVScroll(EventArgs.Empty);
			
			// Passing the message on keeps default scrolling working.
			base.WndProc(ref m);
		}
	}
}

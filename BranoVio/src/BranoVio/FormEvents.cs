/*
 * An invisible borderless 20x20 form, kept out of the taskbar at zero opacity, whose window
 * receives message 0x800A and forwards it to Parent.ReceiveGraphEvent before default handling.
 * Parent must be assigned before such a message arrives, since it is called without a null check.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BranoVio;

namespace BranoVio
{
	public class FormEvents : System.Windows.Forms.Form
	{
		private TimelineBuilderNET parent;

		public TimelineBuilderNET Parent
		{
			set{ parent = value; }
			get{ return parent; }
		}

		public FormEvents()
		{
			try
			{
				parent = null;
				InitializeComponent();
			}
			catch
			{	base.Dispose(true);
				throw;
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// Resolves to the private parameterless Dispose below, which releases the
					// designer container.
					Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

			#region Windows Form Designer generated code
		private System.ComponentModel.Container components = null;

		private void Dispose()
		{
			if (components != null)
			{
				components.Dispose();
			}
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// FormEvents
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(20, 20);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "FormEvents";
			this.ShowInTaskbar = false;
			this.Text = "FormEvents";
			this.Opacity = 0;
			this.ResumeLayout(false);

		}
		#endregion

		protected override void WndProc(ref Message m)
		{
			switch(m.Msg)
			{
			case 0x800A:         // VideoCaptureSource.WM_GRAPHEVENT:
				{
					parent.ReceiveGraphEvent();
					break;
				}
			}
			base.WndProc (ref m);
		}
	}
}

/*
 * Recomputes the virtual-folder grouping of MainForm.MapFiles as soon as the dialog is first
 * shown, counting moves as they happen. The constructor sizes the progress bar to
 * MapFiles.CountAll, and each VirtualFileReset event advances the bar by one step and updates the
 * moved-file label. The handler is attached only for the length of the ResetVirtualFolders call.
 * The finally block detaches it and restores the cursor even if the reset throws, and only a
 * normal return sets DialogResult.OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Norsavo.RapidSitemaps
{
	/// <summary>
	/// Regroups every folder of MainForm.MapFiles into virtual folders of the current size,
	/// showing each moved file, and closes itself when done.
	/// </summary>
	public class ResetVirtualFilesDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblInstruction;
		private System.Windows.Forms.Label lblfm;
		private System.Windows.Forms.Label lblMoved;
		private System.Windows.Forms.ProgressBar prgProgress;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Counts the VirtualFileReset events received while this dialog runs.
		/// </summary>
		private int c_moved = 0;

		public ResetVirtualFilesDialog()
		{
			InitializeComponent();

			// Step is 1, so if fewer events arrive than CountAll, the bar stops short of full when
			// the dialog closes.
			prgProgress.Maximum = MainForm.MapFiles.CountAll;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblInstruction = new System.Windows.Forms.Label();
			this.lblfm = new System.Windows.Forms.Label();
			this.lblMoved = new System.Windows.Forms.Label();
			this.prgProgress = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// lblInstruction
			// 
			this.lblInstruction.Location = new System.Drawing.Point(8, 8);
			this.lblInstruction.Name = "lblInstruction";
			this.lblInstruction.Size = new System.Drawing.Size(368, 16);
			this.lblInstruction.TabIndex = 0;
			this.lblInstruction.Text = "Recalculating virtual folders";
			// 
			// lblfm
			// 
			this.lblfm.Location = new System.Drawing.Point(8, 32);
			this.lblfm.Name = "lblfm";
			this.lblfm.Size = new System.Drawing.Size(72, 16);
			this.lblfm.TabIndex = 1;
			this.lblfm.Text = "Files Moved:";
			// 
			// lblMoved
			// 
			this.lblMoved.Location = new System.Drawing.Point(80, 32);
			this.lblMoved.Name = "lblMoved";
			this.lblMoved.Size = new System.Drawing.Size(64, 16);
			this.lblMoved.TabIndex = 2;
			this.lblMoved.Text = "0";
			// 
			// prgProgress
			// 
			this.prgProgress.Location = new System.Drawing.Point(8, 56);
			this.prgProgress.Name = "prgProgress";
			this.prgProgress.Size = new System.Drawing.Size(368, 16);
			this.prgProgress.Step = 1;
			this.prgProgress.TabIndex = 3;
			// 
			// ResetVirtualFilesDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(384, 80);
			this.ControlBox = false;
			this.Controls.Add(this.lblInstruction);
			this.Controls.Add(this.lblfm);
			this.Controls.Add(this.lblMoved);
			this.Controls.Add(this.prgProgress);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ResetVirtualFilesDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Virtual Folders";
			this.Shown += new System.EventHandler(this.ResetVirtualFilesDialog_Shown);
			this.ResumeLayout(false);

		}
		#endregion

		private void ResetVirtualFilesDialog_Shown(object sender, System.EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			MainForm.MapFiles.VirtualFileReset += new EventHandler(MapFiles_VirtualFileReset);
			try
			{
				MainForm.MapFiles.ResetVirtualFolders();
			}
			finally
			{
				// A new delegate removes the earlier one, because delegates with the same target
				// and method compare equal.
				MainForm.MapFiles.VirtualFileReset -= new EventHandler(MapFiles_VirtualFileReset);
				this.Cursor = Cursors.Default;
			}
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Raised once for each moved file.
		/// </summary>
		private void MapFiles_VirtualFileReset(object sender, EventArgs e)
		{
			c_moved++;
			prgProgress.PerformStep();
			lblMoved.Text = c_moved.ToString();
			// ResetVirtualFolders runs on the UI thread, so without DoEvents the label and bar
			// would not repaint until the whole reset had finished.
			Application.DoEvents();
		}
	}
}

/*
 * Does its work in the Shown handler on the interface thread: each MapFile from the list passed in
 * is appended to MainForm.MapFiles, the bar and counter advance, and Application.DoEvents lets the
 * window repaint and react to Cancel before the next entry.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Norsavo.RapidSitemaps
{
	/// <summary>
	/// Adds a large sitemap's entries to MainForm.MapFiles one at a time, showing the progress,
	/// and closes itself when all are in. Cancel stops the adding.
	/// </summary>
	public class ImportSitemapFilesDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblInstruction;
		private System.Windows.Forms.Label lblfa;
		private System.Windows.Forms.Label lblAdded;
		private System.Windows.Forms.ProgressBar prgProgress;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private ArrayList c_mapfiles;

		public ImportSitemapFilesDialog(ArrayList mapfiles)
		{
			InitializeComponent();

			c_mapfiles = mapfiles;
			// With Step set to 1 the bar fills exactly at the last entry: for 250 entries Maximum
			// is 250 and each PerformStep adds one.
			prgProgress.Maximum = mapfiles.Count;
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
			this.lblfa = new System.Windows.Forms.Label();
			this.lblAdded = new System.Windows.Forms.Label();
			this.prgProgress = new System.Windows.Forms.ProgressBar();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblInstruction
			// 
			this.lblInstruction.Location = new System.Drawing.Point(8, 8);
			this.lblInstruction.Name = "lblInstruction";
			this.lblInstruction.Size = new System.Drawing.Size(368, 16);
			this.lblInstruction.TabIndex = 0;
			this.lblInstruction.Text = "Adding the sitemap\'s urls";
			// 
			// lblfa
			// 
			this.lblfa.Location = new System.Drawing.Point(8, 32);
			this.lblfa.Name = "lblfa";
			this.lblfa.Size = new System.Drawing.Size(72, 16);
			this.lblfa.TabIndex = 1;
			this.lblfa.Text = "Urls Added:";
			// 
			// lblAdded
			// 
			this.lblAdded.Location = new System.Drawing.Point(80, 32);
			this.lblAdded.Name = "lblAdded";
			this.lblAdded.Size = new System.Drawing.Size(64, 16);
			this.lblAdded.TabIndex = 2;
			this.lblAdded.Text = "0";
			// 
			// prgProgress
			// 
			this.prgProgress.Location = new System.Drawing.Point(8, 56);
			this.prgProgress.Name = "prgProgress";
			this.prgProgress.Size = new System.Drawing.Size(368, 16);
			this.prgProgress.Step = 1;
			this.prgProgress.TabIndex = 3;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(304, 80);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// 
			// ImportSitemapFilesDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(384, 112);
			this.Controls.Add(this.lblInstruction);
			this.Controls.Add(this.lblfa);
			this.Controls.Add(this.lblAdded);
			this.Controls.Add(this.prgProgress);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ImportSitemapFilesDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Import Sitemap";
			this.Shown += new System.EventHandler(this.ImportSitemapFilesDialog_Shown);
			this.ResumeLayout(false);

		}
		#endregion

		private void ImportSitemapFilesDialog_Shown(object sender, System.EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			int added = 0;
			foreach (MapFile map in c_mapfiles)
			{
				// DoEvents lets the Cancel button set DialogResult mid-way.
				if (DialogResult == DialogResult.Cancel)
					break;
				// Entries added before Cancel stay in MainForm.MapFiles; stopping does not take
				// them out.
				MainForm.MapFiles.Add(map);
				added++;
				prgProgress.PerformStep();
				lblAdded.Text = added.ToString();
				Application.DoEvents();
			}
			this.Cursor = Cursors.Default;
			// Setting DialogResult on the shown dialog closes it; with no entries the loop is
			// skipped and it closes at once with OK.
			if (DialogResult != DialogResult.Cancel)
				DialogResult = DialogResult.OK;
		}
	}
}

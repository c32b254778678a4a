/*
 * Builds a Google XML sitemap and a plain URL list from MainForm.MapFiles in a modal WinForms
 * dialog, then writes them to disk, gzip-compressed or not. The constructor pre-fills the targets
 * from MainForm's last folders and names. The folder buttons pick paths, and CheckSaveStatus
 * enables Save only when every checked output has one. btnSave_Click first builds all content in
 * memory as byte lists, splitting the sitemap into parts by URL count or size. It then saves each
 * output and, for a split sitemap, an index file. The read-only properties return the folders and
 * file names recorded during that save.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

namespace Norsavo.RapidSitemaps
{
	public class SaveSitemapDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox picGlobe;
		private System.Windows.Forms.Label lblInstruction;
		private System.Windows.Forms.Label lblfa;
		private System.Windows.Forms.Label lblAdded;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.ProgressBar prgProgress;
		private System.Windows.Forms.TextBox txtGoogleFile;
		private System.Windows.Forms.Label lblLocal;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox chkSaveGoogle;
		private System.Windows.Forms.CheckBox chkCompressGoogle;
		private System.Windows.Forms.CheckBox chkCompressYahoo;
		private System.Windows.Forms.CheckBox chkSaveYahoo;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnYahooFolder;
		private System.Windows.Forms.TextBox txtYahooFile;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.SaveFileDialog dlgSave;
		private System.Windows.Forms.Button btnGoogleFolder;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label lblFilesAdded;
		private System.Windows.Forms.GroupBox grpSaveFile;
		private System.Windows.Forms.GroupBox grpGoogle;
		private System.Windows.Forms.GroupBox grpYahoo;
		/// <summary>
		/// Base URL copied from MainForm.BaseSite and put before each part's file name in the
		/// sitemap index.
		/// </summary>
		private string c_basesite;
		/// <summary>
		/// The folder and file-name fields stay null until btnSave_Click reaches the save step for
		/// that output.
		/// </summary>
		private string c_googlebasefolder;
		private string c_googlesitemapfile;
		/// <summary>
		/// Part file names listed in the sitemap index; filled only when the sitemap is split.
		/// </summary>
		private ArrayList c_googlefiles;
		private string c_yahoobasefolder;
		private string c_yahoofile;
		/// <summary>
		/// A sitemap part takes at most this many URLs before a new part starts.
		/// </summary>
		private const int MAXURLS = 50000;
		/// <summary>
		/// Compared with the uncompressed bytes of the current part plus the next entry.
		/// </summary>
		private const int MAXSIZE = 10485750;

		private System.ComponentModel.Container components = null;

		public SaveSitemapDialog()
		{
			InitializeComponent();

			// A target path is shown only when both the folder and the file name are known, joined
			// with a backslash.
			c_basesite = MainForm.BaseSite;

			if (MainForm.GoogleBaseFolder != null && MainForm.GoogleFile != null)
			{
				txtGoogleFile.Text = MainForm.GoogleBaseFolder + "\\" + MainForm.GoogleFile;
			}
			if (MainForm.YahooBaseFolder != null && MainForm.YahooFile != null)
			{
				txtYahooFile.Text = MainForm.YahooBaseFolder + "\\" + MainForm.YahooFile;
			}
			// Run after pre-filling so that Save starts enabled when the Google output, checked by
			// default, already has a target.
			CheckSaveStatus();

			if (MainForm.GoogleBaseFolder != null)
			{
				dlgSave.InitialDirectory = MainForm.GoogleBaseFolder;
			}
			else if (MainForm.YahooBaseFolder != null)
			{
				dlgSave.InitialDirectory = MainForm.YahooBaseFolder;
			}

			// Stays empty unless a split sitemap is saved, so GoogleFiles then returns an empty
			// array.
			c_googlefiles = new ArrayList();
		}

		public string GoogleBaseFolder
		{
			get { return c_googlebasefolder; }
		}
		public string YahooBaseFolder
		{
			get { return c_yahoobasefolder; }
		}
		public string GoogleFile
		{
			get { return c_googlesitemapfile; }
		}
		public string YahooFile
		{
			get { return c_yahoofile; }
		}
		public string[] GoogleFiles
		{
			get { return (string[])c_googlefiles.ToArray(typeof(string)); }
		}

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

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SaveSitemapDialog));
			this.picGlobe = new System.Windows.Forms.PictureBox();
			this.lblInstruction = new System.Windows.Forms.Label();
			this.lblfa = new System.Windows.Forms.Label();
			this.lblAdded = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.prgProgress = new System.Windows.Forms.ProgressBar();
			this.grpSaveFile = new System.Windows.Forms.GroupBox();
			this.lblFilesAdded = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.btnGoogleFolder = new System.Windows.Forms.Button();
			this.txtGoogleFile = new System.Windows.Forms.TextBox();
			this.lblLocal = new System.Windows.Forms.Label();
			this.grpGoogle = new System.Windows.Forms.GroupBox();
			this.chkCompressGoogle = new System.Windows.Forms.CheckBox();
			this.chkSaveGoogle = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.grpYahoo = new System.Windows.Forms.GroupBox();
			this.chkCompressYahoo = new System.Windows.Forms.CheckBox();
			this.chkSaveYahoo = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.btnYahooFolder = new System.Windows.Forms.Button();
			this.txtYahooFile = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.btnSave = new System.Windows.Forms.Button();
			this.dlgSave = new System.Windows.Forms.SaveFileDialog();
			this.grpSaveFile.SuspendLayout();
			this.grpGoogle.SuspendLayout();
			this.grpYahoo.SuspendLayout();
			this.SuspendLayout();
			// 
			// picGlobe
			// 
			this.picGlobe.Image = ((System.Drawing.Image)(resources.GetObject("picGlobe.Image")));
			this.picGlobe.Location = new System.Drawing.Point(8, 24);
			this.picGlobe.Name = "picGlobe";
			this.picGlobe.Size = new System.Drawing.Size(40, 40);
			this.picGlobe.TabIndex = 13;
			this.picGlobe.TabStop = false;
			// 
			// lblInstruction
			// 
			this.lblInstruction.Location = new System.Drawing.Point(64, 24);
			this.lblInstruction.Name = "lblInstruction";
			this.lblInstruction.Size = new System.Drawing.Size(464, 23);
			this.lblInstruction.TabIndex = 14;
			// 
			// lblfa
			// 
			this.lblfa.Location = new System.Drawing.Point(64, 48);
			this.lblfa.Name = "lblfa";
			this.lblfa.Size = new System.Drawing.Size(72, 16);
			this.lblfa.TabIndex = 15;
			this.lblfa.Text = "Urls Added:";
			// 
			// lblAdded
			// 
			this.lblAdded.Location = new System.Drawing.Point(128, 48);
			this.lblAdded.Name = "lblAdded";
			this.lblAdded.Size = new System.Drawing.Size(64, 16);
			this.lblAdded.TabIndex = 16;
			this.lblAdded.Text = "0";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(472, 392);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 17;
			this.btnCancel.Text = "Cancel";
			// 
			// prgProgress
			// 
			this.prgProgress.Location = new System.Drawing.Point(8, 72);
			this.prgProgress.Name = "prgProgress";
			this.prgProgress.Size = new System.Drawing.Size(520, 16);
			this.prgProgress.Step = 1;
			this.prgProgress.TabIndex = 18;
			// 
			// grpSaveFile
			// 
			this.grpSaveFile.Controls.Add(this.lblAdded);
			this.grpSaveFile.Controls.Add(this.lblFilesAdded);
			this.grpSaveFile.Controls.Add(this.label4);
			this.grpSaveFile.Controls.Add(this.lblInstruction);
			this.grpSaveFile.Controls.Add(this.lblfa);
			this.grpSaveFile.Controls.Add(this.prgProgress);
			this.grpSaveFile.Controls.Add(this.picGlobe);
			this.grpSaveFile.Enabled = false;
			this.grpSaveFile.Location = new System.Drawing.Point(8, 288);
			this.grpSaveFile.Name = "grpSaveFile";
			this.grpSaveFile.Size = new System.Drawing.Size(536, 96);
			this.grpSaveFile.TabIndex = 20;
			this.grpSaveFile.TabStop = false;
			this.grpSaveFile.Text = "Saving File";
			// 
			// lblFilesAdded
			// 
			this.lblFilesAdded.Location = new System.Drawing.Point(480, 48);
			this.lblFilesAdded.Name = "lblFilesAdded";
			this.lblFilesAdded.Size = new System.Drawing.Size(40, 16);
			this.lblFilesAdded.TabIndex = 21;
			this.lblFilesAdded.Text = "0";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(408, 48);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(80, 16);
			this.label4.TabIndex = 20;
			this.label4.Text = "Files Created:";
			// 
			// btnGoogleFolder
			// 
			this.btnGoogleFolder.Image = ((System.Drawing.Image)(resources.GetObject("btnGoogleFolder.Image")));
			this.btnGoogleFolder.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnGoogleFolder.Location = new System.Drawing.Point(504, 100);
			this.btnGoogleFolder.Name = "btnGoogleFolder";
			this.btnGoogleFolder.Size = new System.Drawing.Size(24, 24);
			this.btnGoogleFolder.TabIndex = 23;
			this.btnGoogleFolder.Click += new System.EventHandler(this.btnGoogleFolder_Click);
			// 
			// txtGoogleFile
			// 
			this.txtGoogleFile.BackColor = System.Drawing.SystemColors.Window;
			this.txtGoogleFile.Location = new System.Drawing.Point(48, 102);
			this.txtGoogleFile.Name = "txtGoogleFile";
			this.txtGoogleFile.ReadOnly = true;
			this.txtGoogleFile.Size = new System.Drawing.Size(448, 20);
			this.txtGoogleFile.TabIndex = 22;
			this.txtGoogleFile.Text = "";
			// 
			// lblLocal
			// 
			this.lblLocal.Location = new System.Drawing.Point(8, 104);
			this.lblLocal.Name = "lblLocal";
			this.lblLocal.Size = new System.Drawing.Size(48, 16);
			this.lblLocal.TabIndex = 21;
			this.lblLocal.Text = "Target:";
			// 
			// grpGoogle
			// 
			this.grpGoogle.Controls.Add(this.chkCompressGoogle);
			this.grpGoogle.Controls.Add(this.chkSaveGoogle);
			this.grpGoogle.Controls.Add(this.label1);
			this.grpGoogle.Controls.Add(this.btnGoogleFolder);
			this.grpGoogle.Controls.Add(this.txtGoogleFile);
			this.grpGoogle.Controls.Add(this.lblLocal);
			this.grpGoogle.Location = new System.Drawing.Point(8, 8);
			this.grpGoogle.Name = "grpGoogle";
			this.grpGoogle.Size = new System.Drawing.Size(536, 136);
			this.grpGoogle.TabIndex = 24;
			this.grpGoogle.TabStop = false;
			this.grpGoogle.Text = "Google Sitemap File";
			// 
			// chkCompressGoogle
			// 
			this.chkCompressGoogle.Checked = true;
			this.chkCompressGoogle.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkCompressGoogle.Location = new System.Drawing.Point(416, 76);
			this.chkCompressGoogle.Name = "chkCompressGoogle";
			this.chkCompressGoogle.Size = new System.Drawing.Size(112, 24);
			this.chkCompressGoogle.TabIndex = 26;
			this.chkCompressGoogle.Text = "Compress File(s)";
			// 
			// chkSaveGoogle
			// 
			this.chkSaveGoogle.Checked = true;
			this.chkSaveGoogle.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkSaveGoogle.Location = new System.Drawing.Point(8, 76);
			this.chkSaveGoogle.Name = "chkSaveGoogle";
			this.chkSaveGoogle.Size = new System.Drawing.Size(200, 24);
			this.chkSaveGoogle.TabIndex = 25;
			this.chkSaveGoogle.Text = "Save Google XML Sitemap File(s)";
			this.chkSaveGoogle.CheckedChanged += new System.EventHandler(this.chkSaveYahoo_CheckedChanged);
			// 
			// label1
			// 
			this.label1.ForeColor = System.Drawing.Color.DimGray;
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(520, 64);
			this.label1.TabIndex = 24;
			this.label1.Text = "Create a Google sitemaps XML file containing all data about your site URLs. If yo" +
    "ur sitemap file exceeds the limits imposed by Google (50000 files or 10MB), mult" +
    "iple sitemap files and a siteindex file will be created. All these files must be" +
    " uploaded, but Google only needs to be notifyed about the siteindex file. This i" +
    "s the format preferred by Google.";
			this.label1.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// grpYahoo
			// 
			this.grpYahoo.Controls.Add(this.chkCompressYahoo);
			this.grpYahoo.Controls.Add(this.chkSaveYahoo);
			this.grpYahoo.Controls.Add(this.label2);
			this.grpYahoo.Controls.Add(this.btnYahooFolder);
			this.grpYahoo.Controls.Add(this.txtYahooFile);
			this.grpYahoo.Controls.Add(this.label3);
			this.grpYahoo.Location = new System.Drawing.Point(8, 152);
			this.grpYahoo.Name = "grpYahoo";
			this.grpYahoo.Size = new System.Drawing.Size(536, 128);
			this.grpYahoo.TabIndex = 25;
			this.grpYahoo.TabStop = false;
			this.grpYahoo.Text = "Yahoo! URL List File";
			// 
			// chkCompressYahoo
			// 
			this.chkCompressYahoo.Checked = true;
			this.chkCompressYahoo.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkCompressYahoo.Location = new System.Drawing.Point(408, 64);
			this.chkCompressYahoo.Name = "chkCompressYahoo";
			this.chkCompressYahoo.TabIndex = 26;
			this.chkCompressYahoo.Text = "Compress File";
			// 
			// chkSaveYahoo
			// 
			this.chkSaveYahoo.Location = new System.Drawing.Point(8, 64);
			this.chkSaveYahoo.Name = "chkSaveYahoo";
			this.chkSaveYahoo.Size = new System.Drawing.Size(160, 24);
			this.chkSaveYahoo.TabIndex = 25;
			this.chkSaveYahoo.Text = "Save Yahoo! URL List File";
			this.chkSaveYahoo.CheckedChanged += new System.EventHandler(this.chkSaveYahoo_CheckedChanged);
			// 
			// label2
			// 
			this.label2.ForeColor = System.Drawing.Color.DimGray;
			this.label2.Location = new System.Drawing.Point(8, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(520, 48);
			this.label2.TabIndex = 24;
			this.label2.Text = "Create a simple list of URLs. This list is compatible with both Google and the ne" +
    "w Yahoo! system, but doesn\'t contain any information about the URLs. Please note" +
    " that very little is known about the Yahoo! URL List system, and using this syst" +
    "em is at your own risk!";
			this.label2.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// btnYahooFolder
			// 
			this.btnYahooFolder.Image = ((System.Drawing.Image)(resources.GetObject("btnYahooFolder.Image")));
			this.btnYahooFolder.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnYahooFolder.Location = new System.Drawing.Point(504, 92);
			this.btnYahooFolder.Name = "btnYahooFolder";
			this.btnYahooFolder.Size = new System.Drawing.Size(24, 24);
			this.btnYahooFolder.TabIndex = 23;
			this.btnYahooFolder.Click += new System.EventHandler(this.btnYahooFolder_Click);
			// 
			// txtYahooFile
			// 
			this.txtYahooFile.BackColor = System.Drawing.SystemColors.Window;
			this.txtYahooFile.Location = new System.Drawing.Point(48, 94);
			this.txtYahooFile.Name = "txtYahooFile";
			this.txtYahooFile.ReadOnly = true;
			this.txtYahooFile.Size = new System.Drawing.Size(448, 20);
			this.txtYahooFile.TabIndex = 22;
			this.txtYahooFile.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 96);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(48, 16);
			this.label3.TabIndex = 21;
			this.label3.Text = "Target:";
			// 
			// btnSave
			// 
			this.btnSave.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnSave.Enabled = false;
			this.btnSave.Location = new System.Drawing.Point(392, 392);
			this.btnSave.Name = "btnSave";
			this.btnSave.TabIndex = 26;
			this.btnSave.Text = "Save";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// dlgSave
			// 
			this.dlgSave.DefaultExt = "xml.gz";
			this.dlgSave.FileName = "sitemap";
			this.dlgSave.Filter = "Google Sitemap files (*.xml)|*.xml;*.xml.gz";
			this.dlgSave.Title = "Save File";
			// 
			// SaveSitemapDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(554, 424);
			this.ControlBox = false;
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.grpYahoo);
			this.Controls.Add(this.grpGoogle);
			this.Controls.Add(this.grpSaveFile);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SaveSitemapDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Saving Sitemap";
			this.grpSaveFile.ResumeLayout(false);
			this.grpGoogle.ResumeLayout(false);
			this.grpYahoo.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		
		private void btnGoogleFolder_Click(object sender, System.EventArgs e)
		{
			// Filter, name and extension are reset on each click because dlgSave is shared with
			// the Yahoo button.
			dlgSave.Filter = "Google Sitemap files (*.xml)|*.xml;*.xml.gz";
			dlgSave.FileName = "sitemap";
			dlgSave.DefaultExt = "xml";
			
			if (dlgSave.ShowDialog() == DialogResult.OK)
			{
				txtGoogleFile.Text = dlgSave.FileName;
				CheckSaveStatus();
			}
		}

		private void btnYahooFolder_Click(object sender, System.EventArgs e)
		{
			dlgSave.Filter = "Yahoo URL List File (*.txt)|*.txt;*.txt.gz";
			dlgSave.FileName = "urllist";
			dlgSave.DefaultExt = "txt";
			
			if (dlgSave.ShowDialog() == DialogResult.OK)
			{
				txtYahooFile.Text = dlgSave.FileName;
				CheckSaveStatus();
			}
		}

		/// <summary>
		/// For each output, the checkbox is unchecked or the path is non-empty; e.g. Google checked
		/// with no path disables Save, and both unchecked enables it.
		/// </summary>
		private void CheckSaveStatus()
		{
			btnSave.Enabled = ((!chkSaveGoogle.Checked) || (chkSaveGoogle.Checked && txtGoogleFile.Text != "")) &&
				((!chkSaveYahoo.Checked) || (chkSaveYahoo.Checked && txtYahooFile.Text != ""));
		}

		/// <summary>
		/// Handles CheckedChanged for both the Google and the Yahoo checkbox.
		/// </summary>
		private void chkSaveYahoo_CheckedChanged(object sender, System.EventArgs e)
		{
			CheckSaveStatus();
		}

		/// <summary>
		/// Save sets the form's DialogResult to OK before this runs; the build-failure path resets
		/// it to None to keep the dialog open, and Cancel sets it to Cancel, which the loop checks.
		/// </summary>
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			lblInstruction.Text = "Preparing";
			this.Cursor = Cursors.WaitCursor;
			// The loop below pumps messages, so Save is disabled; a failed build enables it again.
			btnSave.Enabled = false;
			grpGoogle.Enabled = false;
			grpYahoo.Enabled = false;
			grpSaveFile.Enabled = true;

			// googlefiles holds one byte list per sitemap part, google is the part being filled,
			// and yahoo is the whole URL list.
			ArrayList googlefiles = new ArrayList();
			ArrayList google = new ArrayList();
			ArrayList yahoo = new ArrayList();
			Encoding utf8 = Encoding.UTF8;

			int count = MainForm.MapFiles.CountAll;
			int urlcount = 0;
			// Counts outputs for the label: one for the first Google part, one for the Yahoo list,
			// and one for each extra part.
			int filecount = 0;
			string googlestart = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<urlset xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:schemaLocation=""http://www.google.com/schemas/sitemap/0.84 http://www.google.com/schemas/sitemap/0.84/sitemap.xsd"" xmlns=""http://www.google.com/schemas/sitemap/0.84"">";
			string googleend = @"
</urlset>";
			string googlefile = txtGoogleFile.Text;
			string yahoofile = txtYahooFile.Text;
			string problems = "";
			int problemsfound = 0;

			try
			{
				prgProgress.Maximum = count;
			
				if (chkSaveGoogle.Checked)
				{
					// The part is registered before it is filled; the list holds the reference, so
					// later AddRange calls land in googlefiles[0].
					googlefiles.Add(google);
					google.AddRange(utf8.GetBytes(googlestart));
					filecount++;
				}
				if (chkSaveYahoo.Checked)
				{
					filecount++;
				}
				lblInstruction.Text = "Building files";

				for (int i=0; i<count; i++)
				{
					MapFile mf = MainForm.MapFiles[i];
					try
					{
						if (chkSaveGoogle.Checked)
						{
							// Escapes only an ampersand not already followed by "amp;". For
							// example, "a?x=1&y=2" becomes "a?x=1&amp;y=2", and an existing
							// "&amp;" is not doubled.
							string UrlString = @"
	<url>
		<loc>" + System.Text.RegularExpressions.Regex.Replace(mf.Url, @"&(?!amp;)", @"&amp;") + @"</loc>";
							// Priority 0.5 is left out; other values get one decimal in invariant
							// culture, e.g. 0.8f gives "0.8".
							if (mf.Priority != 0.5f)
							{
								UrlString += @"
		<priority>" + mf.Priority.ToString("f1", CultureInfo.InvariantCulture) + @"</priority>";
							}
							// DateTime.MinValue means no date; the format writes local time with
							// its offset, e.g. "+01:00".
							if (mf.LastUpdated != DateTime.MinValue)
							{
								UrlString += @"
		<lastmod>" + mf.LastUpdated.ToString(@"yyyy-MM-ddTHH:mm:sszzz") + @"</lastmod>";
							}
							// Values other than none are written as the enum member's name.
							if (mf.ChangeFrequency != ChangeFrequency.none)
							{
								UrlString += @"
		<changefreq>" + mf.ChangeFrequency + @"</changefreq>";
							}
							UrlString += @"
	</url>";

							byte[] urlbytes = utf8.GetBytes(UrlString);
							urlcount++;

							// urlcount already includes this URL, so URL 50001 starts a new part
							// that gets it first, with urlcount reset to 1. By size: 10,485,700
							// bytes plus a 60-byte entry is 10,485,760, which is over 10,485,750,
							// so a split occurs.
							if (urlcount > MAXURLS || google.Count + urlbytes.Length > MAXSIZE)
							{
								// The full part is closed before google moves to a fresh list that
								// is already registered in googlefiles.
								google.AddRange(utf8.GetBytes(googleend));
								google = new ArrayList();
								googlefiles.Add(google);
								google.AddRange(utf8.GetBytes(googlestart));
								urlcount = 1;
								filecount++;
								lblInstruction.Text = "The Google Sitemap File has exceeded the limits set by Google. Multiple Sitemap files will be created, and a single SitemapIndex file will be formed.";
							}

							google.AddRange(urlbytes);
						}

						if (chkSaveYahoo.Checked)
						{
							// The URL is written as is, with no escaping, and ends with CRLF.
							string UrlString = mf.Url + "\r\n";
							yahoo.AddRange(utf8.GetBytes(UrlString));
						}
						prgProgress.PerformStep();
						lblAdded.Text = (i + 1).ToString();
						lblFilesAdded.Text = filecount.ToString();
						// Lets the form repaint and handle a Cancel click between URLs.
						Application.DoEvents();
						// Cancel, clicked meanwhile, stops the save before any file is written.
						if (this.DialogResult == DialogResult.Cancel)
							return;
					}
					catch (Exception ex1)
					{
						// A failing URL is skipped; the text keeps only the first 20 messages, and
						// the rest are only counted.
						if (problems == "") problems = "There were errors reported building the files. The errors reported were:\r\n\r\n";
						if (problemsfound < 20)
							problems += mf.Url + ": " + ex1.Message + "\r\n";
						problemsfound++;
						lblInstruction.ForeColor = Color.Red;
						lblInstruction.Text = "an error occured with: " + mf.Url + "\r\n" + ex1.Message;
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("There was an error creating the requested files. The error reported was:\r\n\r\n" + ex.Message, "Error Reported", MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.DialogResult = DialogResult.None;
				lblInstruction.Text = "Failed";
				lblInstruction.ForeColor = Color.Red;
				this.Cursor = Cursors.Default;
				btnSave.Enabled = true;
				grpGoogle.Enabled = true;
				grpYahoo.Enabled = true;
				grpSaveFile.Enabled = false;
				prgProgress.Value = 0;
				return;
			}

			// SAVE GOOGLE FILES //
			try
			{
				if (chkSaveGoogle.Checked)
				{
					lblInstruction.Text = "Saving Google Sitemap File(s)";
					Application.DoEvents();

					// ensure folder exists
					c_googlebasefolder = Path.GetDirectoryName(googlefile);
					if (!Directory.Exists(c_googlebasefolder)) Directory.CreateDirectory(c_googlebasefolder);

					// Closes the last part; earlier parts were closed when the split happened.
					google.AddRange(utf8.GetBytes(googleend));

					// check extension
					string ext = Path.GetExtension(googlefile);
					// Normalises the name to end in ".xml" because SaveFile adds ".gz" itself. For
					// example, "sitemap.xml.gz" becomes "sitemap.xml", "map.gz" becomes "map.xml",
					// and "map.gz" with compression off becomes "map.gz.xml".
					if (ext.ToLower() != ".xml")
					{
						// manage suffixing of extension
						if (chkCompressGoogle.Checked && ext.ToLower() == ".gz")
						{
							if (googlefile.ToLower().EndsWith(".xml.gz"))
								googlefile = googlefile.Substring(0, googlefile.Length - 3);
							else
								googlefile = googlefile.Substring(0, googlefile.Length - 3) + ".xml";
						}						
						else
						{
							googlefile += ".xml";
						}
					}

					// Parts are numbered before ".xml", so a split sitemap's extension is written in
					// lower case.
					if (googlefiles.Count > 1)
						googlefile = googlefile.Substring(0, googlefile.Length - 4) + ".xml";

					for (int i=0; i<googlefiles.Count; i++)
					{
						string thisfile = googlefile;
						if (googlefiles.Count > 1)
						{
							// Replace hits every ".xml" in the full path; e.g. part 2 of
							// "sitemap.xml" becomes "sitemap_2.xml".
							thisfile = thisfile.Replace(".xml", "_" + (i+1) + ".xml");
						}
						byte[] bytes = (byte[])((ArrayList)googlefiles[i]).ToArray(typeof(byte));

						// actual saving of file
						SaveFile(thisfile, bytes, chkCompressGoogle.Checked);
					}

					// create SitemapIndex file

					if (googlefiles.Count > 1)
					{
						// Each index entry is c_basesite plus the numbered file name, with ".gz"
						// added when compressing, e.g. "sitemap_1.xml.gz".
						string url = c_basesite + Path.GetFileName(googlefile) + (chkCompressGoogle.Checked ? ".gz" : "");

						string sitemapxml = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<sitemapindex xmlns=""http://www.google.com/schemas/sitemap/0.84"">";
						for (int i=0; i<googlefiles.Count; i++)
						{
							string thisurl = url.Replace(".xml", "_" + (i+1) + ".xml");
							sitemapxml += @"
	<sitemap>
		<loc>" + thisurl + @"</loc>
		<lastmod>" + DateTime.Now.ToString(@"yyyy-MM-ddTHH:mm:sszzz") + @"</lastmod>
	</sitemap>";
							c_googlefiles.Add(Path.GetFileName(thisurl));
						}
						sitemapxml += @"
</sitemapindex>";
						byte[] bytes = utf8.GetBytes(sitemapxml);
						// The index takes the unnumbered name, so a split leaves parts 1..n next
						// to it.
						SaveFile(googlefile, bytes, chkCompressGoogle.Checked);
					}
	
					// Records the name actually written; for a split sitemap this is the index
					// file.
					c_googlesitemapfile = Path.GetFileName(googlefile) + (chkCompressGoogle.Checked ? ".gz" : "");
				}
			}
			catch (Exception ex2)
			{
				// A save error goes in front of the build errors, and the Yahoo save is still
				// attempted.
				problems = "There was an error saving the Google Sitemap Files. The error reported was:\r\n\r\n" +
					ex2.Message + "\r\n\r\n" + problems;
			}

			// SAVE YAHOO FILES //
			try
			{
				if (chkSaveYahoo.Checked)
				{
					lblInstruction.Text = "Saving Yahoo URL List";
					Application.DoEvents();

					// ensure folder exists
					c_yahoobasefolder = Path.GetDirectoryName(yahoofile);
					if (!Directory.Exists(c_yahoobasefolder)) Directory.CreateDirectory(c_yahoobasefolder);

					// check extension
					string ext = Path.GetExtension(yahoofile);
					// Same name normalisation as for the sitemap, using ".txt".
					if (ext.ToLower() != ".txt")
					{
						// manage suffixing of extension
						if (chkCompressYahoo.Checked && ext.ToLower() == ".gz")
						{
							if (yahoofile.ToLower().EndsWith(".txt.gz"))
								yahoofile = yahoofile.Substring(0, yahoofile.Length - 3);
							else
								yahoofile = yahoofile.Substring(0, yahoofile.Length - 3) + ".txt";
						}						
						else
						{
							yahoofile += ".txt";
						}
					}

					byte[] bytes = (byte[])yahoo.ToArray(typeof(byte));

					// actual saving of file
					SaveFile(yahoofile, bytes, chkCompressYahoo.Checked);
						
					c_yahoofile = Path.GetFileName(yahoofile) + (chkCompressYahoo.Checked ? ".gz" : "");
				}
			}
			catch (Exception ex3)
			{
				problems = "There was an error saving the Yahoo! URL List Files. The error reported was:\r\n\r\n" +
					ex3.Message + "\r\n\r\n" + problems;
			}

			// REPORT 
			lblInstruction.Text = "Finished";
			this.Cursor = Cursors.Default;
			grpGoogle.Enabled = true;
			grpYahoo.Enabled = true;
			grpSaveFile.Enabled = false;
			prgProgress.Value = 0;
			Application.DoEvents();
			if (problems != "")
			{
				lblInstruction.Text += " with errors";
				// Notes how many errors were counted beyond the 20 listed.
				if (problemsfound > 20) problems += (problemsfound-20).ToString() + " more errors";
				MessageBox.Show(problems, "Error Reported", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else
			{
				// Yes is returned only after an error-free run, and only when the option is set
				// and the user agrees.
				if (MainForm.Options.OfferUploadOnSave && MessageBox.Show(this, "Would you like to upload this sitemap?",
							"Upload Sitemap", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					this.DialogResult = DialogResult.Yes;
				}
			}
		}

		/// <summary>
		/// With compress set, the data goes to path plus ".gz" through GZip; otherwise path is
		/// written as is. FileMode.Create replaces any existing file.
		/// </summary>
		private void SaveFile(string path, byte[] contents, bool compress)
		{
			ICSharpCode.SharpZipLib.GZip.GZipOutputStream gzip = null;
			FileStream fs = null;
			try
			{
				if (compress)
				{
					fs = new FileStream(path + ".gz", FileMode.Create, FileAccess.Write);
					gzip = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(fs);
					gzip.Write(contents, 0, contents.Length);
					// Finish writes the end of the GZip stream before the file is closed.
					gzip.Finish();
				}
				else
				{
					fs = new FileStream(path, FileMode.Create, FileAccess.Write);
					fs.Write(contents, 0, contents.Length);
				}
			}
			finally
			{
				if (fs != null)
				{
					// The file stream is closed in finally, so the handle is released even when a
					// write throws.
					fs.Close();
				}
			}
		}
	}
}

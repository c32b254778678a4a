/*
 * A modal dialog that scans a local folder chosen by the user and turns the accepted files into
 * MapFile entries appended to MainForm.MapFiles. Start walks the folder recursively through
 * GetMapFilesFromDirectory, which applies MainForm.Filters, the hidden and system checkboxes and
 * the extension groups from MainForm.Options, and builds each URL from the base URL plus the path
 * relative to the folder. The counters and the error text are fields shared across the recursion
 * and reset on each Start. Application.DoEvents keeps the labels updating and lets a Cancel click
 * set DialogResult, which the scan checks to stop.
 */
using System;
using System.Drawing;
using System.Collections;
using System.IO;
using System.Web;
using System.ComponentModel;
using System.Windows.Forms;

using ICSharpCode.SharpZipLib.Zip;

namespace Norsavo.RapidSitemaps
{
	public class ImportFilesDialog : System.Windows.Forms.Form
	{
		// constructors
		public ImportFilesDialog (string baseurl)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Kept for building each file's URL in the scan.
			c_baseurl = baseurl;
			lblInstructions.Text = "Site: " + baseurl;
		}

		// properties
		public string LocalPath
		{
			get
			{
				// Empty until a folder is picked; afterwards it always ends with a directory
				// separator.
				return txtLocalFolder.Text;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ImportFilesDialog));
			this.btnFolder = new System.Windows.Forms.Button();
			this.txtLocalFolder = new System.Windows.Forms.TextBox();
			this.lblLocal = new System.Windows.Forms.Label();
			this.picGlobe = new System.Windows.Forms.PictureBox();
			this.lblInstructions = new System.Windows.Forms.Label();
			this.lblFound = new System.Windows.Forms.Label();
			this.lblFetching = new System.Windows.Forms.Label();
			this.lblFoundt = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnImport = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.chkOther = new System.Windows.Forms.CheckBox();
			this.chkCompressed = new System.Windows.Forms.CheckBox();
			this.chkAV = new System.Windows.Forms.CheckBox();
			this.chkImages = new System.Windows.Forms.CheckBox();
			this.chkXml = new System.Windows.Forms.CheckBox();
			this.chkDynamic = new System.Windows.Forms.CheckBox();
			this.dlgFolder = new System.Windows.Forms.FolderBrowserDialog();
			this.chkIncludeSubfolders = new System.Windows.Forms.CheckBox();
			this.chkIncludeHidden = new System.Windows.Forms.CheckBox();
			this.lblDirectories = new System.Windows.Forms.Label();
			this.lblDirectoriesf = new System.Windows.Forms.Label();
			this.lblIgnored = new System.Windows.Forms.Label();
			this.lblfi = new System.Windows.Forms.Label();
			this.btnFilters = new System.Windows.Forms.Button();
			this.chkIncludeSystem = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnFolder
			// 
			this.btnFolder.Image = (System.Drawing.Image)(resources.GetObject("btnFolder.Image"));
			this.btnFolder.ImageAlign = System.Drawing.ContentAlignment.BottomRight;
			this.btnFolder.Location = new System.Drawing.Point(432, 52);
			this.btnFolder.Name = "btnFolder";
			this.btnFolder.Size = new System.Drawing.Size(24, 24);
			this.btnFolder.TabIndex = 20;
			this.btnFolder.Click += new System.EventHandler(this.btnFolder_Click);
			// 
			// txtLocalFolder
			// 
			this.txtLocalFolder.BackColor = System.Drawing.SystemColors.Window;
			this.txtLocalFolder.Location = new System.Drawing.Point(56, 54);
			this.txtLocalFolder.Name = "txtLocalFolder";
			this.txtLocalFolder.ReadOnly = true;
			this.txtLocalFolder.Size = new System.Drawing.Size(368, 20);
			this.txtLocalFolder.TabIndex = 19;
			this.txtLocalFolder.Text = "";
			// 
			// lblLocal
			// 
			this.lblLocal.Location = new System.Drawing.Point(8, 56);
			this.lblLocal.Name = "lblLocal";
			this.lblLocal.Size = new System.Drawing.Size(48, 16);
			this.lblLocal.TabIndex = 18;
			this.lblLocal.Text = "Folder:";
			// 
			// picGlobe
			// 
			this.picGlobe.Image = (System.Drawing.Image)(resources.GetObject("picGlobe.Image"));
			this.picGlobe.Location = new System.Drawing.Point(8, 8);
			this.picGlobe.Name = "picGlobe";
			this.picGlobe.Size = new System.Drawing.Size(40, 40);
			this.picGlobe.TabIndex = 17;
			this.picGlobe.TabStop = false;
			// 
			// lblInstructions
			// 
			this.lblInstructions.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((Byte)(0)));
			this.lblInstructions.Location = new System.Drawing.Point(56, 8);
			this.lblInstructions.Name = "lblInstructions";
			this.lblInstructions.Size = new System.Drawing.Size(400, 40);
			this.lblInstructions.TabIndex = 16;
			this.lblInstructions.Text = "Site: ";
			this.lblInstructions.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblFound
			// 
			this.lblFound.Location = new System.Drawing.Point(104, 240);
			this.lblFound.Name = "lblFound";
			this.lblFound.Size = new System.Drawing.Size(40, 16);
			this.lblFound.TabIndex = 27;
			this.lblFound.Text = "0";
			// 
			// lblFetching
			// 
			this.lblFetching.Location = new System.Drawing.Point(152, 216);
			this.lblFetching.Name = "lblFetching";
			this.lblFetching.Size = new System.Drawing.Size(304, 64);
			this.lblFetching.TabIndex = 26;
			// 
			// lblFoundt
			// 
			this.lblFoundt.Location = new System.Drawing.Point(8, 240);
			this.lblFoundt.Name = "lblFoundt";
			this.lblFoundt.Size = new System.Drawing.Size(80, 16);
			this.lblFoundt.TabIndex = 24;
			this.lblFoundt.Text = "Files Imported: ";
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(376, 290);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 22;
			this.btnCancel.Text = "Cancel";
			// 
			// btnImport
			// 
			this.btnImport.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnImport.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnImport.Enabled = false;
			this.btnImport.Location = new System.Drawing.Point(296, 290);
			this.btnImport.Name = "btnImport";
			this.btnImport.TabIndex = 21;
			this.btnImport.Text = "Start";
			this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.chkOther);
			this.groupBox1.Controls.Add(this.chkCompressed);
			this.groupBox1.Controls.Add(this.chkAV);
			this.groupBox1.Controls.Add(this.chkImages);
			this.groupBox1.Controls.Add(this.chkXml);
			this.groupBox1.Controls.Add(this.chkDynamic);
			this.groupBox1.Location = new System.Drawing.Point(8, 112);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(448, 96);
			this.groupBox1.TabIndex = 30;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Include Files";
			// 
			// chkOther
			// 
			this.chkOther.Checked = true;
			this.chkOther.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkOther.Location = new System.Drawing.Point(216, 72);
			this.chkOther.Name = "chkOther";
			this.chkOther.Size = new System.Drawing.Size(224, 16);
			this.chkOther.TabIndex = 5;
			this.chkOther.Text = "Other files";
			// 
			// chkCompressed
			// 
			this.chkCompressed.Location = new System.Drawing.Point(8, 72);
			this.chkCompressed.Name = "chkCompressed";
			this.chkCompressed.Size = new System.Drawing.Size(224, 16);
			this.chkCompressed.TabIndex = 4;
			this.chkCompressed.Text = "Compressed files";
			// 
			// chkAV
			// 
			this.chkAV.Location = new System.Drawing.Point(216, 48);
			this.chkAV.Name = "chkAV";
			this.chkAV.Size = new System.Drawing.Size(224, 16);
			this.chkAV.TabIndex = 3;
			this.chkAV.Text = "Audio video files";
			// 
			// chkImages
			// 
			this.chkImages.Checked = true;
			this.chkImages.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkImages.Location = new System.Drawing.Point(8, 48);
			this.chkImages.Name = "chkImages";
			this.chkImages.Size = new System.Drawing.Size(224, 16);
			this.chkImages.TabIndex = 2;
			this.chkImages.Text = "Images";
			// 
			// chkXml
			// 
			this.chkXml.Location = new System.Drawing.Point(216, 24);
			this.chkXml.Name = "chkXml";
			this.chkXml.Size = new System.Drawing.Size(224, 16);
			this.chkXml.TabIndex = 1;
			this.chkXml.Text = "Xml-based files";
			// 
			// chkDynamic
			// 
			this.chkDynamic.Location = new System.Drawing.Point(8, 24);
			this.chkDynamic.Name = "chkDynamic";
			this.chkDynamic.Size = new System.Drawing.Size(224, 16);
			this.chkDynamic.TabIndex = 0;
			this.chkDynamic.Text = "Dynamic web content";
			// 
			// dlgFolder
			// 
			this.dlgFolder.ShowNewFolderButton = false;
			// 
			// chkIncludeSubfolders
			// 
			this.chkIncludeSubfolders.Checked = true;
			this.chkIncludeSubfolders.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkIncludeSubfolders.Location = new System.Drawing.Point(8, 80);
			this.chkIncludeSubfolders.Name = "chkIncludeSubfolders";
			this.chkIncludeSubfolders.Size = new System.Drawing.Size(128, 24);
			this.chkIncludeSubfolders.TabIndex = 31;
			this.chkIncludeSubfolders.Text = "Include subfolders";
			this.chkIncludeSubfolders.CheckedChanged += new System.EventHandler(this.chkIncludeSubfolders_CheckedChanged);
			// 
			// chkIncludeHidden
			// 
			this.chkIncludeHidden.Location = new System.Drawing.Point(128, 80);
			this.chkIncludeHidden.Name = "chkIncludeHidden";
			this.chkIncludeHidden.Size = new System.Drawing.Size(184, 24);
			this.chkIncludeHidden.TabIndex = 32;
			this.chkIncludeHidden.Text = "Include hidden files or folders";
			// 
			// lblDirectories
			// 
			this.lblDirectories.Location = new System.Drawing.Point(104, 216);
			this.lblDirectories.Name = "lblDirectories";
			this.lblDirectories.Size = new System.Drawing.Size(40, 16);
			this.lblDirectories.TabIndex = 34;
			this.lblDirectories.Text = "0";
			// 
			// lblDirectoriesf
			// 
			this.lblDirectoriesf.Location = new System.Drawing.Point(8, 216);
			this.lblDirectoriesf.Name = "lblDirectoriesf";
			this.lblDirectoriesf.Size = new System.Drawing.Size(104, 16);
			this.lblDirectoriesf.TabIndex = 33;
			this.lblDirectoriesf.Text = "Directories Found: ";
			// 
			// lblIgnored
			// 
			this.lblIgnored.Location = new System.Drawing.Point(104, 264);
			this.lblIgnored.Name = "lblIgnored";
			this.lblIgnored.Size = new System.Drawing.Size(40, 16);
			this.lblIgnored.TabIndex = 36;
			this.lblIgnored.Text = "0";
			// 
			// lblfi
			// 
			this.lblfi.Location = new System.Drawing.Point(8, 264);
			this.lblfi.Name = "lblfi";
			this.lblfi.Size = new System.Drawing.Size(80, 16);
			this.lblfi.TabIndex = 35;
			this.lblfi.Text = "Files Ignored: ";
			// 
			// btnFilters
			// 
			this.btnFilters.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.btnFilters.Location = new System.Drawing.Point(8, 290);
			this.btnFilters.Name = "btnFilters";
			this.btnFilters.TabIndex = 37;
			this.btnFilters.Text = "Filters";
			this.btnFilters.Click += new System.EventHandler(this.btnFilters_Click);
			// 
			// chkIncludeSystem
			// 
			this.chkIncludeSystem.Location = new System.Drawing.Point(296, 80);
			this.chkIncludeSystem.Name = "chkIncludeSystem";
			this.chkIncludeSystem.Size = new System.Drawing.Size(184, 24);
			this.chkIncludeSystem.TabIndex = 38;
			this.chkIncludeSystem.Text = "Include system files or folders";
			// 
			// ImportFilesDialog
			// 
			this.AcceptButton = this.btnImport;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(464, 320);
			this.Controls.Add(this.chkIncludeSystem);
			this.Controls.Add(this.btnFilters);
			this.Controls.Add(this.lblIgnored);
			this.Controls.Add(this.lblfi);
			this.Controls.Add(this.lblDirectories);
			this.Controls.Add(this.lblDirectoriesf);
			this.Controls.Add(this.chkIncludeHidden);
			this.Controls.Add(this.chkIncludeSubfolders);
			this.Controls.Add(this.txtLocalFolder);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.lblFound);
			this.Controls.Add(this.lblFetching);
			this.Controls.Add(this.lblFoundt);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnImport);
			this.Controls.Add(this.btnFolder);
			this.Controls.Add(this.lblLocal);
			this.Controls.Add(this.picGlobe);
			this.Controls.Add(this.lblInstructions);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ImportFilesDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Import Files";
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		// variables
		private System.Windows.Forms.Button btnFolder;
		private System.Windows.Forms.TextBox txtLocalFolder;
		private System.Windows.Forms.Label lblLocal;
		private System.Windows.Forms.PictureBox picGlobe;
		private System.Windows.Forms.Label lblInstructions;
		private System.Windows.Forms.Label lblFound;
		private System.Windows.Forms.Label lblFetching;
		private System.Windows.Forms.Label lblFoundt;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnImport;
		/// <summary>
		/// Running totals shown in the labels while scanning.
		/// </summary>
		private int c_files=0;
		private int c_ignores=0;
		private int c_directories=1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox chkDynamic;
		private System.Windows.Forms.CheckBox chkXml;
		private System.Windows.Forms.CheckBox chkImages;
		private System.Windows.Forms.CheckBox chkAV;
		private System.Windows.Forms.CheckBox chkCompressed;
		private System.Windows.Forms.CheckBox chkOther;
		private System.Windows.Forms.CheckBox chkIncludeSubfolders;
		private System.Windows.Forms.CheckBox chkIncludeHidden;
		private System.Windows.Forms.FolderBrowserDialog dlgFolder;
		private System.Windows.Forms.Label lblDirectories;
		private System.Windows.Forms.Label lblDirectoriesf;
		private System.Windows.Forms.Label lblIgnored;
		private System.Windows.Forms.Label lblfi;
		private string c_baseurl;
		private System.Windows.Forms.Button btnFilters;
		private System.Windows.Forms.CheckBox chkIncludeSystem;
		/// <summary>
		/// Collects one line per error reported during a scan, so a single message can list them
		/// all.
		/// </summary>
		private string c_message;
		private System.ComponentModel.Container components = null;

		#region event handlers
		private void btnFolder_Click(object sender, System.EventArgs e)
		{
			if (dlgFolder.ShowDialog() == DialogResult.OK)
			{
				// The trailing separator makes the folder text a full prefix of every file path,
				// so the replace in the scan leaves a relative path with no leading separator.
				txtLocalFolder.Text = dlgFolder.SelectedPath + (dlgFolder.SelectedPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? "" : Path.DirectorySeparatorChar.ToString());
				// Start stays disabled until an existing folder is chosen.
				btnImport.Enabled = Directory.Exists(txtLocalFolder.Text);
			}
		}

		private void btnImport_Click(object sender, System.EventArgs e)
		{
			try
			{
				btnImport.Enabled = false;
				// Every import counts afresh; the chosen folder is the first directory.
				c_directories = 1;
				c_files = 0;
				c_ignores = 0;
				lblDirectories.Text = c_directories.ToString();
				Application.DoEvents();

				c_message = "";
				ArrayList found = GetMapFilesFromDirectory(txtLocalFolder.Text);
				// Null means the scan was cancelled, so a cancelled import adds none of its
				// partial results.
				if (found != null)
					MainForm.MapFiles.AddRange(found);

				if (c_message != "")
					MessageBox.Show(this, "There were one or more errors reported while importing the folders you selected. All successful imports will be added. The errors reported were:\r\n" + c_message, "Errors Reported", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, "There was an error importing the folders you selected. The error reported was:\r\n\r\n" + ex.Message, "Error Reported", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Start's DialogResult is OK, so clearing it here keeps the dialog open after a
				// failure.
				DialogResult = DialogResult.None;
				lblFound.Text = "0";
				lblDirectories.Text = "0";
				lblIgnored.Text = "0";
				lblFetching.Text = ex.Message;
			}
		}

		private ArrayList GetMapFilesFromDirectory(string dir)
		{
			// A Cancel click handled during DoEvents sets DialogResult, which is how the recursion
			// learns to stop.
			if (DialogResult == DialogResult.Cancel)
				return null;

			// variables
			ArrayList list = new ArrayList();

			// get the files; a folder that cannot be read is reported like a file, and the scan
			// goes on without it
			string[] files;
			try
			{
				files = Directory.GetFiles(dir);
			}
			catch(Exception ex)
			{
				c_message += "\r\n" + ex.Message;
				return list;
			}
			foreach(string file in files)
			{
				try
				{
					if (DialogResult == DialogResult.Cancel)
						return null;


					lblFetching.Text = "Checking File:\r\n" + file;
					lblFound.Text = c_files.ToString();
					lblIgnored.Text = c_ignores.ToString();
					Application.DoEvents();

					string ext;
					string url;

					MapFile mapfile;

					// The user filters are checked first; a file they reject never has its
					// attributes read.
					if (MainForm.Filters.ApplyFilters(file))
					{
						if ((chkIncludeHidden.Checked || (File.GetAttributes(file) & FileAttributes.Hidden) != FileAttributes.Hidden) && (chkIncludeSystem.Checked || (File.GetAttributes(file) & FileAttributes.System) != FileAttributes.System))
						{
							ext = Path.GetExtension(file);

							// Static web content is always included, whatever the checkboxes say;
							// the other groups count only when their box is ticked.
							if (MainForm.Options.IsStaticWebContent(ext) || 
								(chkDynamic.Checked && MainForm.Options.IsDynamicWebContent(ext)) || 
								(chkXml.Checked && MainForm.Options.IsXml(ext)) || 
								(chkImages.Checked && MainForm.Options.IsImage(ext)) ||
								(chkAV.Checked && MainForm.Options.IsAudioVideo(ext)) ||
								(chkCompressed.Checked && MainForm.Options.IsCompressedFile(ext)) ||
								(chkOther.Checked && MainForm.Options.IsOtherFile(ext)))
							{
								c_files ++;

								// Example: folder C:\site\ and file C:\site\docs\a#b.htm give
								// docs/a#b.htm, then base URL plus docs/a%23b.htm, because a raw #
								// would start a URL fragment.
								url = file.Replace(txtLocalFolder.Text, "").Replace("\\", "/");
								url = c_baseurl + url.Replace("#", HttpUtility.UrlEncode("#"));

								mapfile = new MapFile(url);
								// The file's last write time becomes the entry's last-updated
								// date.
								mapfile.LastUpdated = File.GetLastWriteTime(file);

								list.Add(mapfile);
							}
							else
								c_ignores ++;
						}
						else
							c_ignores ++;
					}
					else
						c_ignores ++;
				}
				catch(Exception ex)
				{
					// A failing file is counted as ignored, and the scan goes on with the next
					// one.
					c_message += "\r\n" + ex.Message;
					c_ignores ++;
				}
			}

			// get sub folders
			if (chkIncludeSubfolders.Checked)
			{
				// Unlike GetFiles this call has no local catch, so a failure here ends the whole
				// import in btnImport_Click's catch.
				string[] dirs = Directory.GetDirectories(dir);
				foreach(string dirx in dirs)
				{
					// Subfolders are filtered by the same hidden and system rules as files.
					if ((chkIncludeHidden.Checked || (File.GetAttributes(dirx) & FileAttributes.Hidden) != FileAttributes.Hidden) && (chkIncludeSystem.Checked || (File.GetAttributes(dirx) & FileAttributes.System) != FileAttributes.System))
					{
						c_directories ++;
						
						lblDirectories.Text = c_directories.ToString();
						Application.DoEvents();

						ArrayList sublist = GetMapFilesFromDirectory(dirx);
						// Null from a subfolder means Cancel, so it is passed straight up,
						// dropping everything gathered so far.
						if (sublist == null)
							return null;
						list.AddRange(sublist);

						if (DialogResult == DialogResult.Cancel)
							return null;
					}
				}
			}

			// return
			return list;
		}
		#endregion

		private void chkIncludeSubfolders_CheckedChanged(object sender, System.EventArgs e)
		{
			// The hidden option can only be changed while subfolders are included.
			chkIncludeHidden.Enabled = chkIncludeSubfolders.Checked;	
		}

		private void btnFilters_Click(object sender, System.EventArgs e)
		{
			// Filter changes made here take effect on the next Start, since the scan reads
			// MainForm.Filters for each file.
			MainForm.Filters.ShowDialog();
		}
	}
}

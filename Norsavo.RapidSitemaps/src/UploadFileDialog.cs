using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace Norsavo.RapidSitemaps
{
	/// <summary>
	/// Summary description for UploadFileDialog.
	/// </summary>
	public class UploadFileDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnFolder;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtFtpServer;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.PictureBox picGlobe;
		private System.Windows.Forms.Label lblInstructions;
		private System.Windows.Forms.TextBox txtPort;
		private System.Windows.Forms.TextBox txtUsername;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Button btnUpload;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.ProgressBar prgProgress;
		private System.Windows.Forms.OpenFileDialog dlgSitemap;
		private System.Windows.Forms.TextBox txtDirectory;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.GroupBox grpProgress;
		private System.Windows.Forms.GroupBox grpFtpDetails;
		private ListView lstFiles;
		private ColumnHeader clmFile;
		private ColumnHeader clmSource;
		private ImageList imlFileTypes;
		private GroupBox grpFiles;
		private Button btnRemove;
		private System.ComponentModel.IContainer components;

		public UploadFileDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			txtDirectory.Text = MainForm.BaseUri.AbsolutePath;
			txtFtpServer.Text = "ftp://" + MainForm.BaseUri.Host;

			// add googlefiles and Yahoo file
			if (MainForm.GoogleBaseFolder != null)
			{
				// Each file name is joined to its folder with a backslash, and only files still on
				// disk are listed.
				if (MainForm.GoogleFile != null && File.Exists(MainForm.GoogleBaseFolder + @"\" + MainForm.GoogleFile))
				{
					AddFile(MainForm.GoogleFile, MainForm.GoogleBaseFolder);
				}
				// GoogleFiles is read with no null check, so it must be set whenever
				// GoogleBaseFolder is set.
				foreach (string file in MainForm.GoogleFiles)
				{
					if (File.Exists(MainForm.GoogleBaseFolder + @"\" + file))
					{
						AddFile(file, MainForm.GoogleBaseFolder);
					}
				}
			}
			if (MainForm.YahooBaseFolder != null && MainForm.YahooFile != null && File.Exists(MainForm.YahooBaseFolder + @"\" + MainForm.YahooFile))
			{
				AddFile(MainForm.YahooFile, MainForm.YahooBaseFolder);
			}

			btnUpload.Enabled = (txtFtpServer.Text != "" && txtFtpServer.Text != "ftp://" && txtPort.Text != "" && lstFiles.Items.Count>0);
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
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UploadFileDialog));
			this.btnFolder = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.txtFtpServer = new System.Windows.Forms.TextBox();
			this.txtPort = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtUsername = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.btnUpload = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.picGlobe = new System.Windows.Forms.PictureBox();
			this.lblInstructions = new System.Windows.Forms.Label();
			this.prgProgress = new System.Windows.Forms.ProgressBar();
			this.dlgSitemap = new System.Windows.Forms.OpenFileDialog();
			this.txtDirectory = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.grpProgress = new System.Windows.Forms.GroupBox();
			this.grpFtpDetails = new System.Windows.Forms.GroupBox();
			this.grpFiles = new System.Windows.Forms.GroupBox();
			this.btnRemove = new System.Windows.Forms.Button();
			this.lstFiles = new System.Windows.Forms.ListView();
			this.clmFile = (new System.Windows.Forms.ColumnHeader());
			this.clmSource = (new System.Windows.Forms.ColumnHeader());
			this.imlFileTypes = new System.Windows.Forms.ImageList(this.components);
			this.grpProgress.SuspendLayout();
			this.grpFtpDetails.SuspendLayout();
			this.grpFiles.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnFolder
			// 
			this.btnFolder.Image = ((System.Drawing.Image)(resources.GetObject("btnFolder.Image")));
			this.btnFolder.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnFolder.Location = new System.Drawing.Point(392, 120);
			this.btnFolder.Name = "btnFolder";
			this.btnFolder.Size = new System.Drawing.Size(96, 24);
			this.btnFolder.TabIndex = 18;
			this.btnFolder.Text = "Add Files";
			this.btnFolder.Click += new System.EventHandler(this.btnFolder_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 19;
			this.label1.Text = "Ftp Server:";
			// 
			// txtFtpServer
			// 
			this.txtFtpServer.Location = new System.Drawing.Point(80, 22);
			this.txtFtpServer.Name = "txtFtpServer";
			this.txtFtpServer.Size = new System.Drawing.Size(416, 20);
			this.txtFtpServer.TabIndex = 20;
			this.txtFtpServer.Text = "ftp://";
			this.txtFtpServer.TextChanged += new System.EventHandler(this.txtFtpServer_TextChanged);
			// 
			// txtPort
			// 
			this.txtPort.Location = new System.Drawing.Point(336, 80);
			this.txtPort.Name = "txtPort";
			this.txtPort.Size = new System.Drawing.Size(160, 20);
			this.txtPort.TabIndex = 22;
			this.txtPort.Text = "21";
			this.txtPort.Validating += new System.ComponentModel.CancelEventHandler(this.txtPort_Validating);
			this.txtPort.TextChanged += new System.EventHandler(this.txtFtpServer_TextChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(304, 82);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 16);
			this.label2.TabIndex = 21;
			this.label2.Text = "Port:";
			// 
			// txtUsername
			// 
			this.txtUsername.Location = new System.Drawing.Point(80, 80);
			this.txtUsername.Name = "txtUsername";
			this.txtUsername.Size = new System.Drawing.Size(216, 20);
			this.txtUsername.TabIndex = 24;
			this.txtUsername.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 82);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 16);
			this.label3.TabIndex = 23;
			this.label3.Text = "Username:";
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(80, 109);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(216, 20);
			this.txtPassword.TabIndex = 26;
			this.txtPassword.Text = "";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 111);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(64, 16);
			this.label4.TabIndex = 25;
			this.label4.Text = "Password:";
			// 
			// btnUpload
			// 
			this.btnUpload.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnUpload.Enabled = false;
			this.btnUpload.Location = new System.Drawing.Point(360, 384);
			this.btnUpload.Name = "btnUpload";
			this.btnUpload.TabIndex = 27;
			this.btnUpload.Text = "Upload";
			this.btnUpload.Click += new System.EventHandler(this.btnUpload_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(440, 384);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 28;
			this.btnCancel.Text = "Cancel";
			// 
			// picGlobe
			// 
			this.picGlobe.Image = ((System.Drawing.Image)(resources.GetObject("picGlobe.Image")));
			this.picGlobe.Location = new System.Drawing.Point(8, 16);
			this.picGlobe.Name = "picGlobe";
			this.picGlobe.Size = new System.Drawing.Size(40, 40);
			this.picGlobe.TabIndex = 29;
			this.picGlobe.TabStop = false;
			// 
			// lblInstructions
			// 
			this.lblInstructions.Location = new System.Drawing.Point(56, 16);
			this.lblInstructions.Name = "lblInstructions";
			this.lblInstructions.Size = new System.Drawing.Size(440, 24);
			this.lblInstructions.TabIndex = 30;
			// 
			// prgProgress
			// 
			this.prgProgress.Location = new System.Drawing.Point(56, 40);
			this.prgProgress.Name = "prgProgress";
			this.prgProgress.Size = new System.Drawing.Size(440, 16);
			this.prgProgress.Step = 1;
			this.prgProgress.TabIndex = 31;
			// 
			// dlgSitemap
			// 
			this.dlgSitemap.Filter = "Sitemap Files and URL Lists|*.xml;*.xml.gz;*.txt;*.txt.gz|All Files|*.*";
			this.dlgSitemap.Multiselect = true;
			this.dlgSitemap.Title = "Select Files To FTP";
			// 
			// txtDirectory
			// 
			this.txtDirectory.Location = new System.Drawing.Point(80, 51);
			this.txtDirectory.Name = "txtDirectory";
			this.txtDirectory.Size = new System.Drawing.Size(416, 20);
			this.txtDirectory.TabIndex = 33;
			this.txtDirectory.Text = "";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 53);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(64, 16);
			this.label5.TabIndex = 32;
			this.label5.Text = "Directory:";
			// 
			// grpProgress
			// 
			this.grpProgress.Controls.Add(this.picGlobe);
			this.grpProgress.Controls.Add(this.lblInstructions);
			this.grpProgress.Controls.Add(this.prgProgress);
			this.grpProgress.Location = new System.Drawing.Point(8, 312);
			this.grpProgress.Name = "grpProgress";
			this.grpProgress.Size = new System.Drawing.Size(504, 64);
			this.grpProgress.TabIndex = 34;
			this.grpProgress.TabStop = false;
			this.grpProgress.Text = "Progress";
			// 
			// grpFtpDetails
			// 
			this.grpFtpDetails.Controls.Add(this.txtPassword);
			this.grpFtpDetails.Controls.Add(this.label4);
			this.grpFtpDetails.Controls.Add(this.label1);
			this.grpFtpDetails.Controls.Add(this.txtFtpServer);
			this.grpFtpDetails.Controls.Add(this.txtPort);
			this.grpFtpDetails.Controls.Add(this.txtDirectory);
			this.grpFtpDetails.Controls.Add(this.label2);
			this.grpFtpDetails.Controls.Add(this.txtUsername);
			this.grpFtpDetails.Controls.Add(this.label5);
			this.grpFtpDetails.Controls.Add(this.label3);
			this.grpFtpDetails.Location = new System.Drawing.Point(8, 168);
			this.grpFtpDetails.Name = "grpFtpDetails";
			this.grpFtpDetails.Size = new System.Drawing.Size(504, 136);
			this.grpFtpDetails.TabIndex = 35;
			this.grpFtpDetails.TabStop = false;
			this.grpFtpDetails.Text = "Server Details";
			// 
			// grpFiles
			// 
			this.grpFiles.Controls.Add(this.btnFolder);
			this.grpFiles.Controls.Add(this.lstFiles);
			this.grpFiles.Controls.Add(this.btnRemove);
			this.grpFiles.Location = new System.Drawing.Point(8, 8);
			this.grpFiles.Name = "grpFiles";
			this.grpFiles.Size = new System.Drawing.Size(504, 152);
			this.grpFiles.TabIndex = 37;
			this.grpFiles.TabStop = false;
			this.grpFiles.Text = "Files";
			// 
			// btnRemove
			// 
			this.btnRemove.Enabled = false;
			this.btnRemove.Image = ((System.Drawing.Image)(resources.GetObject("btnRemove.Image")));
			this.btnRemove.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnRemove.Location = new System.Drawing.Point(288, 120);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new System.Drawing.Size(96, 24);
			this.btnRemove.TabIndex = 18;
			this.btnRemove.Text = "Remove";
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// lstFiles
			// 
			this.lstFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					   this.clmFile,
																					   this.clmSource});
			this.lstFiles.FullRowSelect = true;
			this.lstFiles.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lstFiles.HideSelection = false;
			this.lstFiles.Location = new System.Drawing.Point(8, 16);
			this.lstFiles.Name = "lstFiles";
			this.lstFiles.Size = new System.Drawing.Size(480, 96);
			this.lstFiles.StateImageList = this.imlFileTypes;
			this.lstFiles.TabIndex = 36;
			this.lstFiles.View = System.Windows.Forms.View.Details;
			this.lstFiles.SelectedIndexChanged += new System.EventHandler(this.lstFiles_SelectedIndexChanged);
			// 
			// clmFile
			// 
			this.clmFile.Text = "File";
			this.clmFile.Width = 129;
			// 
			// clmSource
			// 
			this.clmSource.Text = "Source Folder";
			this.clmSource.Width = 330;
			// 
			// imlFileTypes
			// 
			this.imlFileTypes.ImageSize = new System.Drawing.Size(16, 16);
			this.imlFileTypes.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlFileTypes.ImageStream")));
			this.imlFileTypes.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// UploadFileDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(522, 416);
			this.Controls.Add(this.grpFiles);
			this.Controls.Add(this.grpFtpDetails);
			this.Controls.Add(this.grpProgress);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnUpload);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UploadFileDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Upload File Using FTP";
			this.grpProgress.ResumeLayout(false);
			this.grpFtpDetails.ResumeLayout(false);
			this.grpFiles.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void btnFolder_Click(object sender, System.EventArgs e)
		{
			// Each selected full path is split into a name and a folder by AddFile(string).
			if (dlgSitemap.ShowDialog() == DialogResult.OK)
			{
				foreach (string path in dlgSitemap.FileNames)
				{
					AddFile(path);
				}
				btnUpload.Enabled = (txtFtpServer.Text != "" && txtFtpServer.Text != "ftp://" && txtPort.Text != "" && lstFiles.Items.Count>0);
			}
		}

		private void lstFiles_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Remove is enabled only while at least one row is selected.
			btnRemove.Enabled = (lstFiles.SelectedItems.Count>0);
		}

		private void AddFile(string path)
		{
			// A path ending in \sitemap.xml gives the name "sitemap.xml", and the rest of the path
			// becomes the folder.
			AddFile(System.IO.Path.GetFileName(path), System.IO.Path.GetDirectoryName(path));
		}
		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			foreach (ListViewItem li in lstFiles.SelectedItems)
			{
				// remove files from the list
				lstFiles.Items.Remove(li);
			}
			// If the list is now empty, this disables Upload.
			btnUpload.Enabled = (txtFtpServer.Text != "" && txtFtpServer.Text != "ftp://" && txtPort.Text != "" && lstFiles.Items.Count>0);
		}

		private void AddFile(string filename, string path)
		{
			foreach (ListViewItem li in lstFiles.Items)
			{
				// Duplicates are judged by file name alone, with a case-sensitive match, because
				// every file is put into the one remote directory under its own name.
				if (li.Text == filename)
				{
					MessageBox.Show(this, "There is already a file named " + filename + " in the list", "File Already Added", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
			}
			ListViewItem item = new ListViewItem(filename);
			item.SubItems.Add(path);
			// The index picks the file's icon from imlFileTypes.
			item.StateImageIndex = GetItemStateIndex(filename);
			lstFiles.Items.Add(item);
		}

		private int GetItemStateIndex(string filename)
		{
			// GetExtension returns only the last extension, so "sitemap.xml.gz" gives ".gz" and
			// index 2, "sitemap.xml" gives 1, and "urls.txt" gives 0. The match is case-sensitive,
			// so ".XML" gets 0.
			string ext =Path.GetExtension(filename);
			if (ext==".gz")
			{
				return 2;
			}
			else if (ext==".xml")
			{
				return 1;
			}
			return 0;
		}
		/// <summary>
		/// Handles TextChanged for both the server box and the port box.
		/// </summary>
		private void txtFtpServer_TextChanged(object sender, System.EventArgs e)
		{
			btnUpload.Enabled = (txtFtpServer.Text != "" && txtFtpServer.Text != "ftp://" && txtPort.Text != "" && lstFiles.Items.Count>0);
		}

		private void txtPort_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			string message = "";
			try
			{
				TextBox textBox = (TextBox)sender;
				// Empty text, text that is not a number, and text too big for an int all throw and
				// fall to the catch. A number outside 1 to 65535 is rejected below.
				int port = int.Parse(textBox.Text);
				if (port<1 || port >65535)
				{
					message = "Please enter a valid port number for this ftp connection";
				}
			}
			catch
			{
				message = "Please enter a valid port number for this ftp connection";
			}
			if (message != "")
			{
				// Cancelling the validation keeps the focus in the port box until the value is
				// valid.
				e.Cancel = true;
				MessageBox.Show(this, message, "Invalid Port Number", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

		}

		private void btnUpload_Click(object sender, System.EventArgs e)
		{
			EnterpriseDT.Net.Ftp.FTPClient ftpClient = null;

			ArrayList alFiles = new ArrayList();
			prgProgress.Maximum = 0;
			float length = 0;
			FileInfo fi;
			foreach (ListViewItem li in lstFiles.Items)
			{
				fi = new FileInfo(li.SubItems[1].Text + "\\" + li.Text);
				alFiles.Add(fi);
				// Progress is counted in 4096-byte blocks, matching TransferNotifyInterval, so
				// each BytesTransferred event advances the bar by one step. Two 6000-byte files
				// give 1.46 + 1.46 = 2.93, which is truncated to a Maximum of 2.
				// A file gone from the disk counts nothing here; its Put reports the error.
				length += fi.Exists ? fi.Length / 4096.0f : 0;
			}
			try
			{
				btnUpload.Enabled = false;
				this.Cursor = Cursors.WaitCursor;
				prgProgress.Visible = true;

				lblInstructions.ForeColor = Color.Black;
				lblInstructions.Text = "Connecting...";
				// Lets the label repaint before the blocking connect. It also lets a Cancel click
				// be handled.
				Application.DoEvents();

				prgProgress.Maximum = (int)length;

				// The client takes a host name, so the "ftp://" that the server text starts with is
				// left off.
				ftpClient = new EnterpriseDT.Net.Ftp.FTPClient(txtFtpServer.Text.StartsWith("ftp://") ? txtFtpServer.Text.Substring(6) : txtFtpServer.Text, int.Parse(txtPort.Text));
				// An empty username logs in anonymously with a fixed password, and whatever is in
				// the password box is ignored.
				ftpClient.User(txtUsername.Text ==""?"anonymous":txtUsername.Text);
				ftpClient.Password(txtUsername.Text ==""?"user@email.com":txtPassword.Text);
				if (txtDirectory.Text != "")
				{
					// The change of directory comes before any Put, so remote names are relative
					// to it.
					ftpClient.ChDir(txtDirectory.Text);
				}
				ftpClient.BytesTransferred +=new EnterpriseDT.Net.Ftp.BytesTransferredHandler(client_BytesTransferred);

				ftpClient.DeleteOnFailure = true;
				ftpClient.TransferNotifyInterval = 4096L;

				foreach (FileInfo fiFile in alFiles)
				{
					try
					{
						// upload the file
						lblInstructions.Text = "Uploading File " + fiFile.Name;
						Application.DoEvents();

						ftpClient.Put(fiFile.FullName, fiFile.Name, false);
					}
					catch (Exception ex)
					{
						MessageBox.Show(this, "There was an error uploading " + fiFile.Name + ".\r\n\r\nThe error reported was:\r\n" + ex.Message, "Error Reported", MessageBoxButtons.OK, MessageBoxIcon.Error);
						// btnUpload carries DialogResult.OK, so resetting to None keeps the dialog
						// open for the user to read the error. A cancel keeps Cancel.
						if (DialogResult != DialogResult.Cancel)
							DialogResult = DialogResult.None;
				
						lblInstructions.ForeColor = Color.Red;
						// A failed or cancelled Put can leave a partial remote file, so it is
						// removed while the connection is still open. The client may have removed
						// it already, so a failed delete is ignored.
						if (ftpClient != null && ftpClient.Connected)
						{
							lblInstructions.Text = "Deleting File...";
							Application.DoEvents();
							try
							{
								ftpClient.Delete(fiFile.Name);
							}
							catch {}
						}
						lblInstructions.Text = ex.Message;
						// A cancel ends the upload: the files left are not sent, and the dialog
						// closes.
						if (DialogResult == DialogResult.Cancel)
							return;
					}
				}
				// This line is reached even when some files failed, since each failure is caught
				// inside the loop.
				lblInstructions.Text = "Finished";
				Application.DoEvents();

				if (MainForm.Options.OfferNotifyOnUpload && MessageBox.Show(this, "Would you like to notify Google about these files?", "Notify Google", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					// Yes takes the place of the OK set by the Upload button, so the caller can
					// tell that notification was asked for.
					DialogResult = DialogResult.Yes;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, "There was an error uploading the file. Check that the FTP details you supplied are correct.\r\n\r\nThe error reported was:\r\n" + ex.Message, "Error Reported", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// None keeps the dialog open after a failure to connect, log in or change
				// directory.
				DialogResult = DialogResult.None;
				
				lblInstructions.ForeColor = Color.Red;
				lblInstructions.Text = ex.Message;
			}
			finally
			{
				// close the connection; a dropped connection makes it throw, and the dialog is reset
				// all the same
				if (ftpClient != null)
				{
					try
					{
						ftpClient.Quit();
					}
					catch {}
				}
				// This runs after success, after failure, and after the early return on cancel.
				this.Cursor = Cursors.Default;
				prgProgress.Value = 0;
				prgProgress.Visible = false;
				btnUpload.Enabled = true;
			}
		}

		private void client_BytesTransferred(object ftpClient, EnterpriseDT.Net.Ftp.BytesTransferredEventArgs bytesTransferred)
		{
			// The bar moves one step (Step is 1) for each 4096-byte notification. Because Maximum
			// was truncated, the bar can fill before the last block arrives.
			prgProgress.PerformStep();
			Application.DoEvents();
			// A Cancel click handled during DoEvents sets the form's DialogResult. Throwing here
			// aborts the running Put, and the per-file catch in btnUpload_Click handles it.
			if (this.DialogResult == DialogResult.Cancel)
			{
				throw new Exception("FTP Upload Canceled By User");
			}
		}
	}
}

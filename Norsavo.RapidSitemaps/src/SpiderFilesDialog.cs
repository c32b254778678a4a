/*
 * Builds a sitemap by crawling a local copy of a website, starting from a home page file the user
 * picks, and gathers one MapFile per page or image found. btnOK_Click runs on the UI thread and
 * queues one SpiderSite worker per entry in c_mapfiles, up to the configured thread count,
 * refreshing the counters while it waits. Each worker reads its file from disk, honours robots
 * meta tags, and passes page text to FetchLinks, which appends new in-scope links through
 * AddMapFile. The list, counters and error text are shared between threads and changed under
 * lock(this); files that load are added to MainForm.MapFiles.
 */
namespace Norsavo.RapidSitemaps
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	using System.Net;
	using System.Text.RegularExpressions;
	using System.Threading;

	public class SpiderFilesDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnImport;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label lblInstructions;
		private System.Windows.Forms.Label lblSpideredt;
		private System.Windows.Forms.Label lblFoundt;
		private System.Windows.Forms.Label lblErrorst;
		private System.Windows.Forms.Label lblFetching;
		private System.Windows.Forms.Label lblFound;
		private System.Windows.Forms.Label lblSpidered;
		private System.Windows.Forms.Label lblErrors;
		private System.Windows.Forms.PictureBox picGlobe;
		private System.Windows.Forms.Label lblLocal;
		private System.Windows.Forms.TextBox txtLocalFolder;
		private System.Windows.Forms.Button btnFolder;
		private System.Windows.Forms.OpenFileDialog dlgHomePage;
		/// <summary>
		/// Every file found so far, in discovery order; index 0 is the home page and workers are
		/// given indices into this list.
		/// </summary>
		private System.Collections.ArrayList c_mapfiles;
		private string c_basesite;
		/// <summary>
		/// Number of queued workers that have not yet reached their finally block.
		/// </summary>
		private int c_currentthreads;
		private RobotTextFile c_bots;
		private int c_errors;
		private int c_linkerrors;
		private WebClient c_client = new WebClient();
		private int c_spidered;
		private string c_message;
		private string c_linkmessage;
		private string c_localsitepath;
		private System.Windows.Forms.Label lblStarted;
		private System.Windows.Forms.Label lblStartedt;
		private System.Windows.Forms.Button btnFilters;
		/// <summary>
		/// Home page entry; its Uri is the root that decides whether a found link is in scope.
		/// </summary>
		private MapFile c_basemapfile;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SpiderFilesDialog(string basesite)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Kept so robots rules and error messages can be resolved against it once spidering
			// starts.
			c_basesite = basesite;
			lblInstructions.Text = "Site: " + basesite;
		}

		public string LocalPath
		{
			get
			{
				// Drops the file name from the chosen home page, e.g. C:\site\index.html gives
				// C:\site.
				return Path.GetDirectoryName(txtLocalFolder.Text);
			}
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SpiderFilesDialog));
			this.btnImport = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblInstructions = new System.Windows.Forms.Label();
			this.lblSpideredt = new System.Windows.Forms.Label();
			this.lblFoundt = new System.Windows.Forms.Label();
			this.lblErrorst = new System.Windows.Forms.Label();
			this.lblFetching = new System.Windows.Forms.Label();
			this.lblFound = new System.Windows.Forms.Label();
			this.lblSpidered = new System.Windows.Forms.Label();
			this.lblErrors = new System.Windows.Forms.Label();
			this.picGlobe = new System.Windows.Forms.PictureBox();
			this.lblLocal = new System.Windows.Forms.Label();
			this.txtLocalFolder = new System.Windows.Forms.TextBox();
			this.btnFolder = new System.Windows.Forms.Button();
			this.dlgHomePage = new System.Windows.Forms.OpenFileDialog();
			this.lblStarted = new System.Windows.Forms.Label();
			this.lblStartedt = new System.Windows.Forms.Label();
			this.btnFilters = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnImport
			// 
			this.btnImport.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnImport.Enabled = false;
			this.btnImport.Location = new System.Drawing.Point(296, 168);
			this.btnImport.Name = "btnImport";
			this.btnImport.TabIndex = 2;
			this.btnImport.Text = "Start";
			this.btnImport.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(376, 168);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// lblInstructions
			// 
			this.lblInstructions.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblInstructions.Location = new System.Drawing.Point(56, 8);
			this.lblInstructions.Name = "lblInstructions";
			this.lblInstructions.Size = new System.Drawing.Size(400, 40);
			this.lblInstructions.TabIndex = 4;
			this.lblInstructions.Text = "Site: ";
			this.lblInstructions.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblSpideredt
			// 
			this.lblSpideredt.Location = new System.Drawing.Point(8, 128);
			this.lblSpideredt.Name = "lblSpideredt";
			this.lblSpideredt.Size = new System.Drawing.Size(56, 16);
			this.lblSpideredt.TabIndex = 5;
			this.lblSpideredt.Text = "Spidered: ";
			// 
			// lblFoundt
			// 
			this.lblFoundt.Location = new System.Drawing.Point(8, 96);
			this.lblFoundt.Name = "lblFoundt";
			this.lblFoundt.Size = new System.Drawing.Size(56, 16);
			this.lblFoundt.TabIndex = 6;
			this.lblFoundt.Text = "Found: ";
			// 
			// lblErrorst
			// 
			this.lblErrorst.Location = new System.Drawing.Point(8, 144);
			this.lblErrorst.Name = "lblErrorst";
			this.lblErrorst.Size = new System.Drawing.Size(56, 16);
			this.lblErrorst.TabIndex = 7;
			this.lblErrorst.Text = "Errors: ";
			// 
			// lblFetching
			// 
			this.lblFetching.Location = new System.Drawing.Point(128, 96);
			this.lblFetching.Name = "lblFetching";
			this.lblFetching.Size = new System.Drawing.Size(328, 64);
			this.lblFetching.TabIndex = 8;
			// 
			// lblFound
			// 
			this.lblFound.Location = new System.Drawing.Point(64, 96);
			this.lblFound.Name = "lblFound";
			this.lblFound.Size = new System.Drawing.Size(56, 16);
			this.lblFound.TabIndex = 9;
			this.lblFound.Text = "0";
			// 
			// lblSpidered
			// 
			this.lblSpidered.Location = new System.Drawing.Point(64, 128);
			this.lblSpidered.Name = "lblSpidered";
			this.lblSpidered.Size = new System.Drawing.Size(56, 16);
			this.lblSpidered.TabIndex = 10;
			this.lblSpidered.Text = "0";
			// 
			// lblErrors
			// 
			this.lblErrors.Location = new System.Drawing.Point(64, 144);
			this.lblErrors.Name = "lblErrors";
			this.lblErrors.Size = new System.Drawing.Size(56, 16);
			this.lblErrors.TabIndex = 11;
			this.lblErrors.Text = "0";
			// 
			// picGlobe
			// 
			this.picGlobe.Image = ((System.Drawing.Image)(resources.GetObject("picGlobe.Image")));
			this.picGlobe.Location = new System.Drawing.Point(8, 8);
			this.picGlobe.Name = "picGlobe";
			this.picGlobe.Size = new System.Drawing.Size(40, 40);
			this.picGlobe.TabIndex = 12;
			this.picGlobe.TabStop = false;
			// 
			// lblLocal
			// 
			this.lblLocal.Location = new System.Drawing.Point(8, 58);
			this.lblLocal.Name = "lblLocal";
			this.lblLocal.Size = new System.Drawing.Size(72, 16);
			this.lblLocal.TabIndex = 13;
			this.lblLocal.Text = "Home Page:";
			this.lblLocal.Click += new System.EventHandler(this.lblLocal_Click);
			// 
			// txtLocalFolder
			// 
			this.txtLocalFolder.BackColor = System.Drawing.SystemColors.Window;
			this.txtLocalFolder.Location = new System.Drawing.Point(80, 56);
			this.txtLocalFolder.Name = "txtLocalFolder";
			this.txtLocalFolder.ReadOnly = true;
			this.txtLocalFolder.Size = new System.Drawing.Size(344, 20);
			this.txtLocalFolder.TabIndex = 14;
			this.txtLocalFolder.Text = "";
			this.txtLocalFolder.TextChanged += new System.EventHandler(this.txtLocalFolder_TextChanged);
			// 
			// btnFolder
			// 
			this.btnFolder.Image = ((System.Drawing.Image)(resources.GetObject("btnFolder.Image")));
			this.btnFolder.ImageAlign = System.Drawing.ContentAlignment.BottomRight;
			this.btnFolder.Location = new System.Drawing.Point(432, 54);
			this.btnFolder.Name = "btnFolder";
			this.btnFolder.Size = new System.Drawing.Size(24, 24);
			this.btnFolder.TabIndex = 15;
			this.btnFolder.Click += new System.EventHandler(this.btnFolder_Click);
			// 
			// dlgHomePage
			// 
			this.dlgHomePage.Filter = "All Files (*.*)|*.*";
			this.dlgHomePage.Title = "Select Home Page File";
			this.dlgHomePage.FileOk += new System.ComponentModel.CancelEventHandler(this.dlgHomePage_FileOk);
			// 
			// lblStarted
			// 
			this.lblStarted.Location = new System.Drawing.Point(64, 112);
			this.lblStarted.Name = "lblStarted";
			this.lblStarted.Size = new System.Drawing.Size(56, 16);
			this.lblStarted.TabIndex = 20;
			this.lblStarted.Text = "0";
			// 
			// lblStartedt
			// 
			this.lblStartedt.Location = new System.Drawing.Point(8, 112);
			this.lblStartedt.Name = "lblStartedt";
			this.lblStartedt.Size = new System.Drawing.Size(56, 16);
			this.lblStartedt.TabIndex = 19;
			this.lblStartedt.Text = "Started:";
			// 
			// btnFilters
			// 
			this.btnFilters.Location = new System.Drawing.Point(8, 168);
			this.btnFilters.Name = "btnFilters";
			this.btnFilters.TabIndex = 21;
			this.btnFilters.Text = "Filters";
			this.btnFilters.Click += new System.EventHandler(this.btnFilters_Click);
			// 
			// SpiderFilesDialog
			// 
			this.AcceptButton = this.btnImport;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(466, 200);
			this.Controls.Add(this.btnFilters);
			this.Controls.Add(this.lblStarted);
			this.Controls.Add(this.lblStartedt);
			this.Controls.Add(this.btnFolder);
			this.Controls.Add(this.txtLocalFolder);
			this.Controls.Add(this.lblLocal);
			this.Controls.Add(this.picGlobe);
			this.Controls.Add(this.lblErrors);
			this.Controls.Add(this.lblSpidered);
			this.Controls.Add(this.lblFound);
			this.Controls.Add(this.lblFetching);
			this.Controls.Add(this.lblErrorst);
			this.Controls.Add(this.lblFoundt);
			this.Controls.Add(this.lblSpideredt);
			this.Controls.Add(this.lblInstructions);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnImport);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SpiderFilesDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Spider Files";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.btnImport.Enabled = false;
				this.Cursor = Cursors.WaitCursor;
				
				lblFetching.Text = "Checking robots.txt";
				// Lets the label repaint before RobotTextFile is built.
				Application.DoEvents();

				this.c_bots = new RobotTextFile(this.c_basesite);
				this.c_mapfiles = new ArrayList();
				
				c_basemapfile = new MapFile(c_basesite);
				c_basemapfile.FilePath = txtLocalFolder.Text; 
				this.c_mapfiles.Add(c_basemapfile);

				int start = 0;
				c_errors = 0;
				c_linkerrors = 0;
				// A setting of zero or less still runs one worker, so the loop below never waits
				// forever for a free slot.
				int max = Math.Max(MainForm.Options.SpiderThreads, 1);
				this.c_currentthreads = 0;
				c_message = "";
				c_linkmessage = "";
				c_localsitepath = this.txtLocalFolder.Text + (this.txtLocalFolder.Text.EndsWith("/")?"":"/");
				c_spidered = 0;

				// Stops when every known file has been queued and no worker is still running, or
				// once DialogResult becomes Cancel, which the Cancel button can set during
				// DoEvents.
				while ((c_mapfiles.Count > start) && (DialogResult != DialogResult.Cancel))
				{
					ThreadPool.QueueUserWorkItem(new WaitCallback(SpiderSite), start);

					// A label treats a single ampersand as a mnemonic marker, so it is doubled to
					// show URLs literally.
					lblFetching.Text = "Fetching File: \r\n" + ((MapFile)c_mapfiles[start]).FilePath.Replace("&", "&&");
					lblStarted.Text = start.ToString();
					lblSpidered.Text = c_spidered.ToString();
					lblFound.Text = c_mapfiles.Count.ToString();
					lblErrors.Text = c_errors.ToString();
					Application.DoEvents();

					// Counted after queueing. Each worker decrements this in its finally block,
					// even when it fails, so the wait loops always end. Both change it under the
					// lock, so no update is lost.
					lock(this)
					{
						++c_currentthreads;
					}
					++start;

					// wait for a free thread, or for more files to be found
					while ((c_currentthreads >= max) || (c_mapfiles.Count <= start && c_currentthreads > 0))
					{
						Thread.Sleep(100);

						lblStarted.Text = start.ToString();
						lblSpidered.Text = c_spidered.ToString();
						lblFound.Text = c_mapfiles.Count.ToString();
						lblErrors.Text = c_errors.ToString();
						Application.DoEvents();
					}
				}
				// Lets the last workers finish so their results and errors are in before the
				// summary is shown.
				while (c_currentthreads > 0)
				{
					Thread.Sleep(100);
					Application.DoEvents();
				}
				
				if ((c_message != "") || (c_linkmessage != ""))
				{
					MessageBox.Show(this, 
						"There were one or more errors reported while spidering the site you selected. All successful imports will be added. " +
						"The errors reported were:\r\n" + 
						(c_message==""?"":"\r\nFile Errors:\r\n" + c_message) + 
						(c_linkmessage==""?"":"\r\n\r\nLink Errors:\r\n" + c_linkmessage),
						"Errors Reported", 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Error);
				}

				Close();
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, 
					"There was an error spidering the mirror site you selected. The error reported was:\r\n\r\n" + 
					ex.Message,
					"Error Reported", 
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
				// btnImport carries DialogResult OK, so this keeps the dialog open after a failure
				// and the user can retry.
				this.DialogResult = DialogResult.None;
				this.lblFound.Text = "0";
				this.lblErrors.Text = "1";
				this.lblSpidered.Text = "0";
				this.lblFetching.Text = ex.Message;
			}
			finally
			{
				this.Cursor = Cursors.Default;
				this.btnImport.Enabled = true;
			}
		}

		private void SpiderSite(object index)
		{
			try
			{
				MapFile currentmap = (MapFile)c_mapfiles[(int)index];
				bool ok = true;

				// A path rejected by c_bots is neither read nor added, and counts as not ok.
				if (this.c_bots.SpiderPath(currentmap.Url))
				{
					try
					{
						string content;
						string robots = "";
						content = FetchContent(currentmap, ref robots);

						// Empty text or null (a noindex page) leaves the file out of the sitemap.
						if ((content == null) || (content == ""))
						{
							ok = false;
						}
						else if ((currentmap.ContentFile) && (robots.ToLower().IndexOf("nofollow") == -1))
						{
							FetchLinks(content, this.c_basemapfile.Uri, currentmap.Uri);
						}
					}
					catch(Exception ex)
					{
						// Workers fail at the same time, so the count and message change under
						// the lock.
						lock(this)
						{
							++c_errors;
							// The first 20 failures are listed in full; after that a single "more
							// errors" line is appended once, which the EndsWith check keeps from
							// repeating.
							if (c_errors <= 20)
							{
								this.c_message = this.c_message + "\r\n" + 
									currentmap.Url.Substring(this.c_basesite.Length, currentmap.Url.Length - this.c_basesite.Length) +
									" : " + ex.Message;
							}
							else if (!c_message.EndsWith("more errors"))
							{
								c_message = c_message + "\r\nmore errors";
							}
						}
						ok = false;
					}
				}
				else
				{
					ok = false;
				}

				lock(this)
				{
					if (ok)
					{
						// MainForm.MapFiles is shared by all workers, so adds are serialized.
						MainForm.MapFiles.Add(currentmap);
					}
				}
			}
			catch
			{
			}
			finally
			{
				lock(this)
				{
					--c_currentthreads;
					++c_spidered;
				}
			}
		}

		private void FetchLinks(string content, Uri baseuri, Uri currenturi)
		{
			Regex href_exp = new Regex("<a([^>]*?)href=[\"'](?<link>[^'\"]+)[\"'](.*?)>", 
				(RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.Singleline));
			Regex image_exp = new Regex("<img([^>]*?)src=[\"'](?<img>[^'\"]+)[\"'](.*?)>", 
				(RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.Singleline));

			MatchCollection matches= href_exp.Matches(content);
			foreach (Match match in matches)
			{
				if (match.Groups["link"].Success)
				{
					// Drops any fragment, so page.html#top becomes page.html and a bare #top
					// becomes empty, which resolves back to the current page and is then dropped
					// as a duplicate.
					string link = match.Groups["link"].Value.Split("#".ToCharArray())[0];
					
					try
					{
						Uri new_uri = new Uri(currenturi, link);
						// Keeps only links that pass the user filters and lie under the home
						// page's URI, and rejects ones that climb above it with a leading ../.
						if ((MainForm.Filters.ApplyFilters(new_uri.AbsoluteUri)) && 
							new_uri.AbsoluteUri.StartsWith(baseuri.AbsoluteUri) &&
							!new_uri.AbsoluteUri.StartsWith(baseuri.AbsoluteUri + "../"))
						{
							MapFile new_map = new MapFile(new_uri.AbsoluteUri);
							// Maps the URL to a disk path beside the home page: a link at the base
							// URI plus docs/a%20b.html becomes docs/a b.html, then docs\a b.html,
							// under the home page's folder.
							new_map.FilePath = Path.GetDirectoryName(txtLocalFolder.Text) + "\\" +
								Uri.UnescapeDataString(baseuri.MakeRelative(new_map.Uri)).Replace("/", "\\");

							lock(this)
							{
								// The lock makes the duplicate check and the append one step, so
								// two workers finding the same link add it once.
								AddMapFile(new_map);
							}
						}
					}
					catch(Exception ex)
					{
						lock(this)
						{
							++c_linkerrors;
							if (c_linkerrors <= 20)
							{
								this.c_linkmessage = this.c_linkmessage + "\r\n\"" + 
									link + "\" in " + 
									currenturi.AbsoluteUri.Substring(baseuri.AbsoluteUri.Length, currenturi.AbsoluteUri.Length - baseuri.AbsoluteUri.Length) +
									" : " + ex.Message;
							}
							else if (!c_linkmessage.EndsWith("more errors"))
							{
								c_linkmessage = c_linkmessage + "\r\nmore errors";
							}
						}
					}
				}
			}

			// Image sources are only gathered when the SpiderImages option is on, using the same
			// scope, path and error rules as links.
			if (MainForm.Options.SpiderImages)
			{
				matches= image_exp.Matches(content);
				foreach (Match match in matches)
				{
					if (match.Groups["img"].Success)
					{
						string link = match.Groups["img"].Value.Split("#".ToCharArray())[0];
					
						try
						{
							Uri new_uri = new Uri(currenturi, link);
							if ((MainForm.Filters.ApplyFilters(new_uri.AbsoluteUri)) && 
								new_uri.AbsoluteUri.StartsWith(baseuri.AbsoluteUri) &&
								!new_uri.AbsoluteUri.StartsWith(baseuri.AbsoluteUri + "../"))
							{
								MapFile new_map = new MapFile(new_uri.AbsoluteUri);
								new_map.FilePath = Path.GetDirectoryName(txtLocalFolder.Text) + "\\" +
									Uri.UnescapeDataString(baseuri.MakeRelative(new_map.Uri)).Replace("/", "\\");

								lock(this)
								{
									AddMapFile(new_map);
								}
							}
						}
						catch(Exception ex)
						{
							lock(this)
							{
								++c_linkerrors;
								if (c_linkerrors <= 20)
								{
									this.c_linkmessage = this.c_linkmessage + "\r\n\"" + 
										link + "\" in " + 
										currenturi.AbsoluteUri.Substring(baseuri.AbsoluteUri.Length, currenturi.AbsoluteUri.Length - baseuri.AbsoluteUri.Length) +
										" : " + ex.Message;
								}
								else if (!c_linkmessage.EndsWith("more errors"))
								{
									c_linkmessage = c_linkmessage + "\r\nmore errors";
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Skips any map whose Url exactly matches one already listed, so each URL is spidered
		/// once; the caller must hold the lock.
		/// </summary>
		private void AddMapFile(MapFile map)
		{
			foreach(MapFile tmap in this.c_mapfiles)
			{
				if (tmap.Url == map.Url)
				{
					return;
				}
			}
			this.c_mapfiles.Add(map);
		}

		private string FetchContent(MapFile file, ref string robots)
		{
			string filename = file.FilePath;

			string content = null;
			// Files that are not content files are not read; returning the non-empty "found" marks
			// them as present so they are still added.
			if (!file.ContentFile)
			{
				content = "found";
			}
			else
			{
				StreamReader stream = null;
				try
				{
					// A missing or unreadable file throws here, which SpiderSite records as a file
					// error.
					stream = new StreamReader(filename);
					content = stream.ReadToEnd();
				}
				finally
				{
					if (stream != null)
					{
						stream.Close();
					}
				}

				// Matches a meta tag whose name is robots and captures its content value,
				// whichever of the two attributes comes first.
				Regex robots_exp = new Regex("<meta([^>]*?)(( name=[\"']?robots[\"']?)|( content=[\"'](?<cont>[^\"']*)[\"']))([^>]*?)(( name=[\"']?robots[\"']?)|( content=[\"'](?<cont>[^\"']*)[\"']))([^>]*)>", 
					(RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.Singleline));

				Match robots_match= robots_exp.Match(content);
				if (robots_match.Success)
				{
					robots = robots_match.Groups["cont"].Value;
					if (robots.ToLower().IndexOf("noindex") > -1)
					{
						// A noindex page returns null, so it is neither added nor searched for
						// links.
						content = null;
					}
				}
			}
			// Runs for both branches, so every entry gets the file's last write time from disk.
			file.LastUpdated = System.IO.File.GetLastWriteTime(filename);

			return content;
		}

		private void btnFolder_Click(object sender, System.EventArgs e)
		{
			if (this.dlgHomePage.ShowDialog() == DialogResult.OK)
			{
				this.txtLocalFolder.Text = dlgHomePage.FileName;
				// Start stays disabled until a home page file has been chosen.
				this.btnImport.Enabled = (this.txtLocalFolder.Text != "");
			}
		}

		private void btnFilters_Click(object sender, System.EventArgs e)
		{
			MainForm.Filters.ShowDialog();
		}

		private void dlgHomePage_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
		
		}

		private void txtLocalFolder_TextChanged(object sender, System.EventArgs e)
		{
		
		}

		private void lblLocal_Click(object sender, System.EventArgs e)
		{
		
		}
	}
}

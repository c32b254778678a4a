/*
 * Crawls a local mirror of a website from a Windows Forms dialog and adds the reachable pages to
 * the main form's map file list. The user enters the mirror's starting URL, and the Start handler
 * seeds a shared list with one map file whose Url is the public site and whose FilePath is the
 * mirror. The handler then walks that list on the UI thread, queuing one thread-pool worker per
 * entry while pumping messages to keep the dialog responsive. Each worker fetches its file,
 * harvests in-scope links into the same list, and reports errors. A counter and message fields are
 * shared between the UI thread and the workers, and all changes to them happen under a lock on the
 * dialog.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO ;
using System.Net;
using System.Net.Sockets ;
using System.Text.RegularExpressions ;
using System.Resources ;
using System.Windows.Forms;
using Microsoft.Win32 ;
using System.Threading ;

namespace Norsavo.RapidSitemaps
{
	/// <summary>
	/// Summary description for SpiderLocalDialog.
	/// </summary>
	public class SpiderLocalDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnImport;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label lblInstructions;
		private System.Windows.Forms.Label lblLocal;
		private System.Windows.Forms.OpenFileDialog dlgHomePage;
		/// <summary>
		/// Holds the local start URL; its drop-down is filled from the recent-locals history.
		/// </summary>
		private System.Windows.Forms.ComboBox txtUrl;
		private System.Windows.Forms.Label lblSpideredt;
		private System.Windows.Forms.Label lblFoundt;
		private System.Windows.Forms.Label lblErrorst;
		/// <summary>
		/// Shows the file most recently queued, or the exception text after a failed run.
		/// </summary>
		private System.Windows.Forms.Label lblFetching;
		private System.Windows.Forms.Label lblFound;
		private System.Windows.Forms.Label lblSpidered;
		private System.Windows.Forms.Label lblErrors;
		private System.Windows.Forms.PictureBox picGlobe;

		/// <summary>
		/// Work queue and duplicate set at once: the UI loop walks it by index while workers append
		/// new links through AddMapFile.
		/// </summary>
		private ArrayList		c_mapfiles ;
		/// <summary>
		/// Public site root; it seeds the robots rules and the first map file, and is cut off the
		/// front of file Urls in error messages.
		/// </summary>
		private string			c_basesite ;
		/// <summary>
		/// Number of queued workers not yet finished; the UI loop throttles on it and waits for it
		/// to reach zero.
		/// </summary>
		private int				c_currentthreads ;
		private RobotTextFile	c_bots ;
		/// <summary>
		/// Per-file and per-link failure counts; only the first 20 of each are written into the
		/// messages.
		/// </summary>
		private int				c_errors ;
		private int				c_linkerrors ;
		private int				c_spidered ;
		private string			c_message ;
		private string			c_linkmessage ;
		/// <summary>
		/// Local mirror root, always ending in '/', onto which relative site paths are appended to
		/// build each FilePath.
		/// </summary>
		private string			c_localsitepath ;
		/// <summary>
		/// First entry of c_mapfiles; its Uri is the scope every harvested link must fall under.
		/// </summary>
		private MapFile			c_basemapfile ;
		private System.Windows.Forms.Label lblStarted;
		private System.Windows.Forms.Button btnFilters;
		private System.Windows.Forms.Label lblStartedt;
		private System.ComponentModel.Container components = null;

		public SpiderLocalDialog(string basesite)
		{
			InitializeComponent();
			c_basesite = basesite ;
			lblInstructions.Text = "Site: " + basesite ;
			// Loads the recent local URLs from the registry, passing 10; selecting the first one
			// fires txtUrl_TextChanged, which enables Start.
			string[] recents = MainForm.Options.Registry.GetRecent("RecentLocals", 10) ;
			if (recents != null)
			{
				txtUrl.Items.AddRange(recents);
			}
			if (txtUrl.Items.Count > 0)
				txtUrl.SelectedIndex = 0 ;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only a managed dispose releases the designer component container.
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SpiderLocalDialog));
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
			this.dlgHomePage = new System.Windows.Forms.OpenFileDialog();
			this.txtUrl = new System.Windows.Forms.ComboBox();
			this.lblStarted = new System.Windows.Forms.Label();
			this.lblStartedt = new System.Windows.Forms.Label();
			this.btnFilters = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnImport
			// 
			this.btnImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnImport.Enabled = false;
			this.btnImport.Location = new System.Drawing.Point(296, 160);
			this.btnImport.Name = "btnImport";
			this.btnImport.TabIndex = 2;
			this.btnImport.Text = "Start";
			this.btnImport.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(376, 160);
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
			this.lblSpideredt.Location = new System.Drawing.Point(8, 120);
			this.lblSpideredt.Name = "lblSpideredt";
			this.lblSpideredt.Size = new System.Drawing.Size(56, 16);
			this.lblSpideredt.TabIndex = 5;
			this.lblSpideredt.Text = "Spidered: ";
			// 
			// lblFoundt
			// 
			this.lblFoundt.Location = new System.Drawing.Point(8, 88);
			this.lblFoundt.Name = "lblFoundt";
			this.lblFoundt.Size = new System.Drawing.Size(56, 16);
			this.lblFoundt.TabIndex = 6;
			this.lblFoundt.Text = "Found: ";
			// 
			// lblErrorst
			// 
			this.lblErrorst.Location = new System.Drawing.Point(8, 136);
			this.lblErrorst.Name = "lblErrorst";
			this.lblErrorst.Size = new System.Drawing.Size(56, 16);
			this.lblErrorst.TabIndex = 7;
			this.lblErrorst.Text = "Errors: ";
			// 
			// lblFetching
			// 
			this.lblFetching.Location = new System.Drawing.Point(128, 88);
			this.lblFetching.Name = "lblFetching";
			this.lblFetching.Size = new System.Drawing.Size(328, 64);
			this.lblFetching.TabIndex = 8;
			// 
			// lblFound
			// 
			this.lblFound.Location = new System.Drawing.Point(64, 88);
			this.lblFound.Name = "lblFound";
			this.lblFound.Size = new System.Drawing.Size(56, 16);
			this.lblFound.TabIndex = 9;
			this.lblFound.Text = "0";
			// 
			// lblSpidered
			// 
			this.lblSpidered.Location = new System.Drawing.Point(64, 120);
			this.lblSpidered.Name = "lblSpidered";
			this.lblSpidered.Size = new System.Drawing.Size(56, 16);
			this.lblSpidered.TabIndex = 10;
			this.lblSpidered.Text = "0";
			// 
			// lblErrors
			// 
			this.lblErrors.Location = new System.Drawing.Point(64, 136);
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
			this.lblLocal.Size = new System.Drawing.Size(56, 16);
			this.lblLocal.TabIndex = 13;
			this.lblLocal.Text = "Local Url:";
			this.lblLocal.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// dlgHomePage
			// 
			this.dlgHomePage.Filter = "All Files (*.*)|*.*";
			this.dlgHomePage.Title = "Select Home Page File";
			// 
			// txtUrl
			// 
			this.txtUrl.Location = new System.Drawing.Point(64, 56);
			this.txtUrl.Name = "txtUrl";
			this.txtUrl.Size = new System.Drawing.Size(392, 21);
			this.txtUrl.TabIndex = 14;
			this.txtUrl.Text = "http://";
			this.txtUrl.TextChanged += new System.EventHandler(this.txtUrl_TextChanged);
			this.txtUrl.SelectedIndexChanged += new System.EventHandler(this.txtUrl_TextChanged);
			// 
			// lblStarted
			// 
			this.lblStarted.Location = new System.Drawing.Point(64, 104);
			this.lblStarted.Name = "lblStarted";
			this.lblStarted.Size = new System.Drawing.Size(56, 16);
			this.lblStarted.TabIndex = 18;
			this.lblStarted.Text = "0";
			// 
			// lblStartedt
			// 
			this.lblStartedt.Location = new System.Drawing.Point(8, 104);
			this.lblStartedt.Name = "lblStartedt";
			this.lblStartedt.Size = new System.Drawing.Size(56, 16);
			this.lblStartedt.TabIndex = 17;
			this.lblStartedt.Text = "Started:";
			// 
			// btnFilters
			// 
			this.btnFilters.Location = new System.Drawing.Point(8, 160);
			this.btnFilters.Name = "btnFilters";
			this.btnFilters.TabIndex = 19;
			this.btnFilters.Text = "Filters";
			this.btnFilters.Click += new System.EventHandler(this.btnFilters_Click);
			// 
			// SpiderLocalDialog
			// 
			this.AcceptButton = this.btnImport;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(466, 192);
			this.Controls.Add(this.btnFilters);
			this.Controls.Add(this.lblStarted);
			this.Controls.Add(this.lblStartedt);
			this.Controls.Add(this.txtUrl);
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
			this.Name = "SpiderLocalDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Spider Local Mirror Site";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Runs the whole crawl inside this click handler, returning only when every worker has
		/// finished, on cancel, or on failure.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Uri parsing normalises the entry and throws on a malformed address, which the
				// catch below turns into a message without starting.
				txtUrl.Text = new Uri(txtUrl.Text).AbsoluteUri ;

				MainForm.Options.Registry.SetRecent("RecentLocals", txtUrl.Text);
				this.DialogResult = DialogResult.OK ;
			}
			catch 
			{
				MessageBox.Show(this, "Please enter a valid Url", "Incorrect website address", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return ;
			}

			try
			{
				btnImport.Enabled = false ;
				this.Cursor = Cursors.WaitCursor ;
				lblFetching.Text = "Checking robots.txt" ;
				Application.DoEvents() ;
				c_bots = new RobotTextFile(c_basesite) ;
				c_mapfiles = new ArrayList() ;
				c_basemapfile = new MapFile(c_basesite) ;
				c_basemapfile.FilePath = txtUrl.Text ;
				c_mapfiles.Add(c_basemapfile) ;
				int index = 0 ;
				c_errors = 0 ;
				c_linkerrors = 0 ;
				// Math.Max keeps at least one worker even when the option is zero or negative.
				int totalthreads = Math.Max(MainForm.Options.SpiderThreads, 1) ;
				c_currentthreads = 0 ;
				c_message = "" ;
				c_linkmessage = "" ;
				// Example: a mirror entered as ".../mirror" becomes ".../mirror/", so relative
				// paths join without a missing separator.
				c_localsitepath = txtUrl.Text + (txtUrl.Text.EndsWith("/") ? "" : "/") ;
				c_spidered = 0 ;
				// The list grows while this runs, so the loop ends only when the index catches up
				// with a list no worker is still extending.
				while (c_mapfiles.Count > index)
				{
					// The Cancel button sets DialogResult while DoEvents pumps messages, which
					// stops further queuing; running workers still finish.
					if (this.DialogResult == DialogResult.Cancel)
						break ;

					ThreadPool.QueueUserWorkItem(new WaitCallback(SpiderSite), index) ;
					// Ampersands are doubled because a label treats a single '&' as a mnemonic
					// marker.
					lblFetching.Text = "Fetching File: \r\n" + ((MapFile)c_mapfiles[index]).FilePath.Replace("&", "&&") ;
					lblStarted.Text = index.ToString() ;
					lblSpidered.Text = c_spidered.ToString() ;
					lblFound.Text = c_mapfiles.Count.ToString() ;
					lblErrors.Text = c_errors.ToString() ;
					Application.DoEvents() ;
					// Workers decrement under the same lock, so no update is lost.
					lock (this)
					{
						c_currentthreads++ ;
					}
					index++ ;
					// Waits while all worker slots are busy, or while every known file is started
					// but workers may still add more. Example: 4 slots and 4 running waits; 5
					// files, index 5 and 1 running also waits.
					while ((c_currentthreads >= totalthreads) || (c_mapfiles.Count <= index && c_currentthreads > 0)) 
					{
						Thread.Sleep(100);
						lblStarted.Text = index.ToString() ;
						lblSpidered.Text = c_spidered.ToString() ;
						lblFound.Text = c_mapfiles.Count.ToString() ;
						lblErrors.Text = c_errors.ToString() ;
						Application.DoEvents() ;
					}
				}
				// Drains the remaining workers so the results and messages are complete before
				// reporting.
				while (c_currentthreads > 0)
				{
					Thread.Sleep(100);
					Application.DoEvents() ;
				}
				if (c_message != "" || c_linkmessage != "")
				{
					MessageBox.Show(this, "There were one or more errors reported while spidering the site you selected. All successful imports will be added. The errors reported were:" + "\r\n" +
						 (c_message == "" ? "" : "\r\nFile Errors:\r\n" + c_message) +
						 (c_linkmessage == "" ? "" : "\r\n\r\nLink Errors:\r\n" + c_linkmessage), 
						"Errors Reported", 
						MessageBoxButtons.OK,
						MessageBoxIcon.Error) ;
				}
				this.Close() ;
			}
			catch (Exception firste)
			{
				MessageBox.Show(this, "There was an error spidering the mirror site you selected. The error reported was:" + "\r\n\r\n" +
					firste.Message,
					"Error Reported", 
					MessageBoxButtons.OK,
					MessageBoxIcon.Error) ;
				// Resetting DialogResult keeps the dialog open after a failure so the user can
				// retry.
				this.DialogResult = DialogResult.None ;
				lblFound.Text = "0" ;
				lblErrors.Text = "1" ;
				lblSpidered.Text = "0" ;
				lblFetching.Text = firste.Message ;
			}
			finally
			{
				this.Cursor = Cursors.Default ;
				btnImport.Enabled = true ;
			}
		}

		/// <summary>
		/// Thread-pool body for one list entry; the finally block always decrements the worker
		/// count, so the UI wait loops end even when a worker throws.
		/// </summary>
		private void SpiderSite(object index)
		{
			try
			{
				MapFile file = (MapFile)c_mapfiles[(int)index] ;
				bool addfile = true ;
						
				// Fetches only when c_bots.SpiderPath returns true for the public Url; otherwise
				// the file is skipped.
				if (c_bots.SpiderPath(file.Url))
				{
					try
					{
						string robots = "" ;
						string content = FetchContent(file, ref robots) ;
						// Empty or null content, including a page dropped for a noindex meta tag,
						// is not added.
						if (content == null || content == "")
						{
							addfile = false ;
						}
						else
						{
							// Links are followed only from content files whose robots meta value
							// lacks "nofollow".
							if (file.ContentFile && robots.ToLower().IndexOf("nofollow") == -1)
							{
								FetchLinks(content, c_basemapfile.Uri, file.Uri);
							}
						}
					}
					catch (Exception e)
					{
						// Workers fail at the same time, so the count and message change under
						// the lock.
						lock (this)
						{
							c_errors++ ;
							if (c_errors <= 20)
							{
								// Records the path relative to the site root, for the first 20
								// failures only.
								c_message += "\r\n" + file.Url.Substring(c_basesite.Length, file.Url.Length - c_basesite.Length) + " : " + e.Message ;
							}
							else if (! c_message.EndsWith("more errors"))
							{
								c_message += "\r\n" + "more errors" ;
							}
						}
						addfile = false ;
					}
				}
				else
				{
					addfile = false ;
				}

				lock (this)
				{
					// Adding under the dialog lock serialises concurrent workers appending to the
					// shared main list.
					if (addfile)
						MainForm.MapFiles.Add(file) ;
				}
			}
			catch
			{
			}
			finally
			{
				lock (this)
				{
					c_currentthreads-- ;
					c_spidered++ ;
				}
			}
		}

		/// <summary>
		/// Harvests anchor hrefs, and image srcs when that option is on, resolves them against the
		/// current page, and adds in-scope results to the queue.
		/// </summary>
		private void FetchLinks(string content, Uri  baseuri, Uri currenturi)
		{
			// fetch all the local href attributes on the page
			Regex regex = new Regex(@"<a([^>]*?)href=[""'](?<link>[^'""]+)[""'](.*?)>", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline | RegexOptions.Compiled) ;
			 
			MatchCollection matches = regex.Matches(content);
			foreach (Match m in matches) 
			{
				if (m.Groups["link"].Success) 
				{ 
					// Drops any fragment, so "page.html#top" and "page.html" collapse to one
					// entry.
					string raw = m.Groups["link"].Value.Split("#".ToCharArray())[0] ;
					try
					{
						Uri url = new Uri(currenturi, raw) ;
						// Links rejected by the user's filters are ignored before any rewriting.
						if (MainForm.Filters.ApplyFilters(url.AbsoluteUri))
						{
							foreach (string queryAttribute in MainForm.Options.IgnoreQueryAttributes) 
							{ 
								// Removes each ignored query parameter. Example: "?id=5&sid=9"
								// with attribute "sid" finds "sid", takes the preceding '&' too,
								// and leaves "?id=5".
								if (queryAttribute != "" && url.Query.ToLower().IndexOf(queryAttribute.ToLower()) > -1)
								{
									int start = url.AbsoluteUri.IndexOf(@"?");
									int index = url.AbsoluteUri.ToLower().IndexOf(queryAttribute.ToLower(), start);
									if (index > -1)
									{
										int end = url.AbsoluteUri.IndexOf("&", index) ;
										if (end == -1)
											end = url.AbsoluteUri.Length ;
										if (url.AbsoluteUri.Substring(index - 1, 1) == "&")
											index-- ;
										raw = url.AbsoluteUri.Remove(index, end - index).TrimEnd(@"&?".ToCharArray()) ;
										url = new Uri(raw);
									}
								}
							}
							// Keeps only URLs under the base, excluding any that start with the
							// base plus "../".
							if (url.AbsoluteUri.StartsWith(baseuri.AbsoluteUri)  && ! url.AbsoluteUri.StartsWith(baseuri.AbsoluteUri + "../"))
							{
								MapFile map = new MapFile(url.AbsoluteUri) ;
								// FilePath is the local root plus the path relative to the base,
								// plus the query; e.g. base-relative "docs/a.html" maps to root +
								// "docs/a.html".
								map.FilePath = c_localsitepath + baseuri.MakeRelative(map.Uri).TrimStart("/".ToCharArray()) + (url.Query == "" ? "" : url.Query) ;

								lock (this)
								{
									AddMapFile(map) ;
								}
							}
						}
					}
					catch (Exception linke)
					{
						// A link that fails to resolve counts as a link error, reported with the
						// page path relative to the base; the other links continue.
						lock (this)
						{
							c_linkerrors++ ;
							if (c_linkerrors <= 20)
							{
								c_linkmessage += "\r\n\"" + raw + "\" in " + currenturi.AbsoluteUri.Substring(baseuri.AbsoluteUri.Length, currenturi.AbsoluteUri.Length - baseuri.AbsoluteUri.Length) + " : " + linke.Message ;
							}
							else if (! c_linkmessage.EndsWith("more errors"))
							{
								c_linkmessage += "\r\n" + "more errors" ;
							}
						}
					}
				}
			}

			// Images follow the same scope and query rules, but their FilePath carries no query.
			if (MainForm.Options.SpiderImages)
			{
				// fetch all the local image src attributes on the page
				Regex imgregex = new Regex(@"<img([^>]*?)src=[""'](?<img>[^'""]+)[""'](.*?)>", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline | RegexOptions.Compiled) ;
			 
				matches = imgregex.Matches(content);
				foreach (Match m in matches) 
				{
					if (m.Groups["img"].Success) 
					{ 
						string raw = m.Groups["img"].Value.Split("#".ToCharArray())[0] ;
						try
						{
							Uri url = new Uri(currenturi, raw) ;
							if (MainForm.Filters.ApplyFilters(url.AbsoluteUri))
							{
								foreach (string queryAttribute in MainForm.Options.IgnoreQueryAttributes) 
								{ 
									if (queryAttribute != "" && url.Query.ToLower().IndexOf(queryAttribute.ToLower()) > -1)
									{
										int start = url.AbsoluteUri.IndexOf(@"?");
										int index = url.AbsoluteUri.ToLower().IndexOf(queryAttribute.ToLower(), start);
										if (index > -1)
										{
											int end = url.AbsoluteUri.IndexOf("&", index) ;
											if (end == -1)
												end = url.AbsoluteUri.Length ;
											if (url.AbsoluteUri.Substring(index - 1, 1) == "&")
												index-- ;
											raw = url.AbsoluteUri.Remove(index, end - index).TrimEnd(@"&?".ToCharArray()) ;
											url = new Uri(raw);
										}
									}
								}
								if (url.AbsoluteUri.StartsWith(baseuri.AbsoluteUri)  && ! url.AbsoluteUri.StartsWith(baseuri.AbsoluteUri + "../"))
								{
									MapFile map = new MapFile(url.AbsoluteUri) ;
									map.FilePath = c_localsitepath + baseuri.MakeRelative(map.Uri).TrimStart("/".ToCharArray());

									lock(this)
									{
										AddMapFile(map) ;
									}
								}
							}
						}
						catch (Exception linke)
						{
							lock (this)
							{
								c_linkerrors++ ;
								if (c_linkerrors <= 20)
								{
									c_linkmessage += "\r\n\"" + raw + "\" in " + currenturi.AbsoluteUri.Substring(baseuri.AbsoluteUri.Length, currenturi.AbsoluteUri.Length - baseuri.AbsoluteUri.Length) + " : " + linke.Message ;
								}
								else if (! c_linkmessage.EndsWith("more errors"))
								{
									c_linkmessage += "\r\n" + "more errors" ;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Appends only if no entry has the same Url, scanning the whole list; callers must hold
		/// the dialog lock.
		/// </summary>
		private void AddMapFile(MapFile map) 
		{
			foreach (MapFile m in c_mapfiles)
			{
				if (m.Url == map.Url)
					return ;
			}
			c_mapfiles.Add(map) ;
		}

		/// <summary>
		/// Sends a HEAD request to the local FilePath to confirm a non-content file exists and
		/// record its last-modified time.
		/// </summary>
		private string CheckContent(MapFile file) 
		{
			// tries the check up to 3 times before giving up
			int retries = 0 ;
			// Attempts up to three times; the third failure is rethrown to SpiderSite, which logs
			// it.
			while (retries < 3)
			{
				try
				{
					// Create a new 'HttpWebRequest' object to the mentioned URL.
					HttpWebRequest myHttpWebRequest=(HttpWebRequest)WebRequest.Create(file.FilePath) ;
					myHttpWebRequest.Method = "HEAD" ;
					myHttpWebRequest.UserAgent = "RapidSitemaps/1.0" ;
					myHttpWebRequest.Headers.Add("Cache-Control", "no-cache") ;
					myHttpWebRequest.Headers.Add("Pragma", "no-cache") ;
				
					HttpWebResponse myHttpWebResponse=(HttpWebResponse)myHttpWebRequest.GetResponse();
					file.LastUpdated = myHttpWebResponse.LastModified ;
					// Closing frees the connection for the next request to this host.
					myHttpWebResponse.Close() ;

					// Any non-empty string marks success, since SpiderSite only tests for empty
					// content.
					return "found" ;
				}
				catch (Exception e)
				{
					if (retries < 2)
						retries++ ;
					else
						throw e ;
				}
			}
			return null ;
		}

		/// <summary>
		/// Gets the page body from the local FilePath and returns the robots meta value through the
		/// ref parameter; non-content files go to CheckContent.
		/// </summary>
		private string FetchContent(MapFile file, ref string robots) 
		{
			if (! file.ContentFile)
			{
				return CheckContent(file) ;
			}

			// tries the fetch up to 3 times before giving up
			int retries = 0 ;
			StreamReader sr = null ;
			string content = null ;
			while (retries < 3)
			{
				try
				{
					// Create a new 'HttpWebRequest' object to the mentioned URL.
					HttpWebRequest myHttpWebRequest=(HttpWebRequest)WebRequest.Create(file.FilePath) ;
					myHttpWebRequest.UserAgent = "RapidSitemaps/1.0" ;
					myHttpWebRequest.Headers.Add("Cache-Control", "no-cache") ;
					myHttpWebRequest.Headers.Add("Pragma", "no-cache") ;
				
					HttpWebResponse myHttpWebResponse=(HttpWebResponse)myHttpWebRequest.GetResponse();
					file.LastUpdated = myHttpWebResponse.LastModified ;

					sr = new StreamReader(myHttpWebResponse.GetResponseStream(), true) ;
					content = sr.ReadToEnd() ;

					// Setting retries to 3 leaves the loop after a successful read.
					retries = 3 ;
				}
				catch (Exception e)
				{
					if (retries < 2)
						retries++ ;
					else
						throw e ;
				}
				finally
				{
					if (sr != null)
						sr.Close() ;
				}
			}

			// check for noindex tag
			Regex robotsregex = new Regex(@"<meta([^>]*?)(( name=[""']?robots[""']?)|( content=[""'](?<cont>[^""']*)[""']))([^>]*?)(( name=[""']?robots[""']?)|( content=[""'](?<cont>[^""']*)[""']))([^>]*)>", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline | RegexOptions.Compiled) ;
			// The pattern accepts name=robots and content in either order and captures the content
			// value.
			Match m = robotsregex.Match(content) ;
			if (m.Success)
			{
				robots = m.Groups["cont"].Value ;
				// A noindex page yields null, so SpiderSite neither adds it nor follows its links.
				if (robots.ToLower().IndexOf("noindex") > -1)
				{
					content = null ;
				}
			}
			return content ;
		}

		private void txtUrl_TextChanged(object sender, System.EventArgs e)
		{
			btnImport.Enabled = (txtUrl.Text != "" && txtUrl.Text != "http://") ;
		}

		private void btnFilters_Click(object sender, System.EventArgs e)
		{
			// Filter changes made here take effect on the next ApplyFilters calls in FetchLinks.
			MainForm.Filters.ShowDialog() ;
		}
	}
}

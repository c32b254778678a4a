/*
 * Crawls a web site from a base URL and adds the pages and files it finds to MainForm.MapFiles.
 * The Import click handler puts the base file in a shared list and hands each list position to a
 * thread-pool worker. While the workers run, it keeps the form responsive by pumping messages.
 * Each worker downloads its file, applies robots rules and appends any new links to the same list.
 * The UI thread and the workers share the list, the counters and the error texts, and workers
 * change them under a lock on the dialog. The handler returns only after every worker has
 * finished, then reports any collected errors and closes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace Norsavo.RapidSitemaps {
	public class SpiderSiteDialog : Form {
		private Button btnImport;
		private Button btnCancel;
		private Label lblInstructions;
		private Label lblSpideredt;
		private Label lblFoundt;
		private Label lblFound;
		private Label lblSpidered;
		private Label lblErrors;
		private PictureBox picGlobe;
		private Label lblErrorst;
		private Label lblFetching;
		/// <summary>
		/// Every file found so far, in the order found. Workers are given positions in this list,
		/// and entries are only appended, never removed or reordered.
		/// </summary>
		private ArrayList c_mapfiles;
		private string c_basesite;
		private int c_currentthreads;            // Number of spiders working 
		private RobotTextFile c_bots;            // Robots file Prohibited area
		/// <summary>
		/// File failures and link failures are counted separately. After 20 of either, its message
		/// gets a single "more errors" line instead of more detail.
		/// </summary>
		private int c_errors;
		private int c_linkerrors;
		/// <summary>
		/// Counts workers that have finished, whether or not their file was added.
		/// </summary>
		private int c_spidered;
		private string c_message;
		private string c_linkmessage;
		private Label lblStarted;
		private Label lblStartedt;
		private Button btnFilters;
		/// <summary>
		/// Root of the crawl; every followed link must start with its Uri.
		/// </summary>
		private MapFile c_basemapfile = null;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Only records the site; nothing is fetched until Import is clicked.
		/// </summary>
		public SpiderSiteDialog(string basesite) {
			// Required for Windows Form Designer support
			InitializeComponent();

			c_basesite = basesite;
			lblInstructions.Text = "Site: " + basesite;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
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
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SpiderSiteDialog));
			this.btnImport = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblInstructions = new System.Windows.Forms.Label();
			this.lblSpideredt = new System.Windows.Forms.Label();
			this.lblFoundt = new System.Windows.Forms.Label();
			this.lblFound = new System.Windows.Forms.Label();
			this.lblSpidered = new System.Windows.Forms.Label();
			this.lblErrors = new System.Windows.Forms.Label();
			this.picGlobe = new System.Windows.Forms.PictureBox();
			this.lblErrorst = new System.Windows.Forms.Label();
			this.lblFetching = new System.Windows.Forms.Label();
			this.lblStarted = new System.Windows.Forms.Label();
			this.lblStartedt = new System.Windows.Forms.Label();
			this.btnFilters = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnImport
			// 
			this.btnImport.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnImport.Location = new System.Drawing.Point(296, 128);
			this.btnImport.Name = "btnImport";
			this.btnImport.TabIndex = 2;
			this.btnImport.Text = "Import Files";
			this.btnImport.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(376, 128);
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
			this.lblSpideredt.Location = new System.Drawing.Point(8, 88);
			this.lblSpideredt.Name = "lblSpideredt";
			this.lblSpideredt.Size = new System.Drawing.Size(56, 16);
			this.lblSpideredt.TabIndex = 5;
			this.lblSpideredt.Text = "Spidered:";
			// 
			// lblFoundt
			// 
			this.lblFoundt.Location = new System.Drawing.Point(8, 56);
			this.lblFoundt.Name = "lblFoundt";
			this.lblFoundt.Size = new System.Drawing.Size(56, 16);
			this.lblFoundt.TabIndex = 6;
			this.lblFoundt.Text = "Found: ";
			// 
			// lblFound
			// 
			this.lblFound.Location = new System.Drawing.Point(64, 56);
			this.lblFound.Name = "lblFound";
			this.lblFound.Size = new System.Drawing.Size(56, 16);
			this.lblFound.TabIndex = 9;
			this.lblFound.Text = "0";
			// 
			// lblSpidered
			// 
			this.lblSpidered.Location = new System.Drawing.Point(64, 88);
			this.lblSpidered.Name = "lblSpidered";
			this.lblSpidered.Size = new System.Drawing.Size(56, 16);
			this.lblSpidered.TabIndex = 10;
			this.lblSpidered.Text = "0";
			// 
			// lblErrors
			// 
			this.lblErrors.Location = new System.Drawing.Point(64, 104);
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
			// lblErrorst
			// 
			this.lblErrorst.Location = new System.Drawing.Point(8, 104);
			this.lblErrorst.Name = "lblErrorst";
			this.lblErrorst.Size = new System.Drawing.Size(56, 16);
			this.lblErrorst.TabIndex = 13;
			this.lblErrorst.Text = "Errors:";
			// 
			// lblFetching
			// 
			this.lblFetching.Location = new System.Drawing.Point(128, 56);
			this.lblFetching.Name = "lblFetching";
			this.lblFetching.Size = new System.Drawing.Size(328, 64);
			this.lblFetching.TabIndex = 14;
			// 
			// lblStarted
			// 
			this.lblStarted.Location = new System.Drawing.Point(64, 72);
			this.lblStarted.Name = "lblStarted";
			this.lblStarted.Size = new System.Drawing.Size(56, 16);
			this.lblStarted.TabIndex = 16;
			this.lblStarted.Text = "0";
			// 
			// lblStartedt
			// 
			this.lblStartedt.Location = new System.Drawing.Point(8, 72);
			this.lblStartedt.Name = "lblStartedt";
			this.lblStartedt.Size = new System.Drawing.Size(56, 16);
			this.lblStartedt.TabIndex = 15;
			this.lblStartedt.Text = "Started:";
			// 
			// btnFilters
			// 
			this.btnFilters.Location = new System.Drawing.Point(8, 128);
			this.btnFilters.Name = "btnFilters";
			this.btnFilters.TabIndex = 22;
			this.btnFilters.Text = "Filters";
			this.btnFilters.Click += new System.EventHandler(this.btnFilters_Click);
			// 
			// SpiderSiteDialog
			// 
			this.AcceptButton = this.btnImport;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(466, 160);
			this.Controls.Add(this.btnFilters);
			this.Controls.Add(this.lblStarted);
			this.Controls.Add(this.lblStartedt);
			this.Controls.Add(this.lblFetching);
			this.Controls.Add(this.lblErrorst);
			this.Controls.Add(this.picGlobe);
			this.Controls.Add(this.lblErrors);
			this.Controls.Add(this.lblSpidered);
			this.Controls.Add(this.lblFound);
			this.Controls.Add(this.lblFoundt);
			this.Controls.Add(this.lblSpideredt);
			this.Controls.Add(this.lblInstructions);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnImport);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SpiderSiteDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Spider Site";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Runs the whole crawl inside the click handler and keeps the form responsive with
		/// Application.DoEvents.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e) {
			try {
				btnImport.Enabled = false;
				this.Cursor = Cursors.WaitCursor;

				lblFetching.Text = "Checking robots.txt";
				Application.DoEvents();
				c_bots = new RobotTextFile(c_basesite);

				c_mapfiles = new ArrayList();
				c_basemapfile = new MapFile(c_basesite);
				c_mapfiles.Add(c_basemapfile);

				int i = 0;
				c_errors = 0;
				c_linkerrors = 0;

				// Uses at least one worker, even if the option is zero or negative.
				int maxthreads = Math.Max(MainForm.Options.SpiderThreads, 1);
				c_currentthreads = 0;
				c_message = "";
				c_linkmessage = "";
				while (i < c_mapfiles.Count) {
					// A Cancel click handled during DoEvents sets DialogResult, and no further
					// files are queued after that. Workers already running are still waited for
					// below.
					if (DialogResult == DialogResult.Cancel) break;
					ThreadPool.QueueUserWorkItem(new WaitCallback(this.SpiderSite), i);

					// Labels treat & as a mnemonic prefix, so it is doubled to show literally.
					lblFetching.Text = "Fetching File: \r\n" + 
						((MapFile)c_mapfiles[i]).Url.Replace("&", "&&");
					lblStarted.Text = i.ToString();
					lblSpidered.Text = c_spidered.ToString();
					lblFound.Text = c_mapfiles.Count.ToString();
					lblErrors.Text = c_errors.ToString();
					Application.DoEvents();
				
					// Workers decrement under the same lock, so no update is lost.
					lock(this) {
						c_currentthreads++;
					}
					i++;

					// Waits while the pool is full, or while every known file has started but
					// workers still running may add links. Example with maxthreads 4: after the
					// fourth start the loop sleeps until one worker finishes. If i equals Count
					// and two workers run, it waits; if they add nothing, the outer loop then
					// ends.
					while (c_currentthreads >= maxthreads || (c_mapfiles.Count <= i && c_currentthreads > 0)) {
						Thread.Sleep(100);
						lblStarted.Text = i.ToString();
						lblSpidered.Text = c_spidered.ToString();
						lblFound.Text = c_mapfiles.Count.ToString();
						lblErrors.Text = c_errors.ToString();
						Application.DoEvents();
					}
				}
				// Needed after the Cancel break, when workers may still be running.
				while (c_currentthreads > 0) {
					Thread.Sleep(100);
					Application.DoEvents();
				}
				if (c_message != "" || c_linkmessage != "") {
					MessageBox.Show(this, 
						"There were one or more errors reported while spidering the site you selected. " +
						"All successful imports will be added. The errors reported were:\r\n" +
						(c_message == "" ? "" : "\r\nFile Errors:\r\n" + c_message) +
						(c_linkmessage == "" ? "" : "\r\n\r\nLink Errors:\r\n" + c_linkmessage),
						"Errors Reported", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
				Close();
			} catch (Exception ex) {
				MessageBox.Show(this, 
					"There was an error spidering the site you selected. The error reported was:\r\n\r\n" + ex.Message, 
					"Error Spidering Site", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Setting None stops the OK button's result from closing the modal dialog, so the
				// user can try again.
				DialogResult = DialogResult.None;
				lblFound.Text = "0";
				lblErrors.Text = "1";
				lblSpidered.Text = "0";
				lblFetching.Text = ex.Message;
			} finally {
				this.Cursor = Cursors.Default;
				btnImport.Enabled = true;
			}
		}

		/// <summary>
		/// Worker body for one list position. The file is added only if robots.txt allows its path,
		/// the fetch or HEAD check returns something, and no noindex tag is found. Links are
		/// followed only for content files whose robots meta tag lacks nofollow.
		/// </summary>
		private void SpiderSite(object index) {
			try {
				MapFile mf = (MapFile)c_mapfiles[(int)index];
				bool addfile = true;

				if (c_bots.SpiderPath(mf.Url)) {
					// Download Content
					try {
						string robots = "";
						string content = FetchContent(mf, ref robots);
						if (content == null || content == "") {
							addfile = false;
						} else if (mf.ContentFile && robots.ToLower().IndexOf("nofollow") == -1) {
							FetchLinks(content, c_basemapfile.Uri, mf.Uri);
						}
					} catch (Exception e) {
						// Workers fail at the same time, so the count and message change under
						// the lock.
						lock(this) {
							c_errors++;
							if (c_errors <= 20)
								c_message += "\r\n" + mf.Url.Substring(c_basesite.Length, mf.Url.Length - c_basesite.Length) + " : " + e.Message;
							else if (!c_message.EndsWith("more errors"))
								c_message = c_message + "\r\nmore errors";
						}
						addfile = false;
					}
				} else
					addfile = false;

				lock(this) {
					if (addfile)
						MainForm.MapFiles.Add(mf);
				}
			} catch {
				// Likely not to catch anything, but you never know what will happen
			} finally {
				// Runs even on failure, so the UI loop's thread count always drops and its wait
				// can end.
				lock(this) {
					c_currentthreads--;
					c_spidered++;
				}
			}
		}

		/// <summary>
		/// Scans anchors, and images if enabled. Each link is resolved against the current page,
		/// cut at '#', checked by the filters, stripped of ignored query attributes, and queued if
		/// it lies under the base URI.
		/// </summary>
		private void FetchLinks(string content, Uri baseuri, Uri currenturi) {
			// Find links & image links
			Regex re = new Regex("<a([^>]*?)href=[\"'](?<link>[^'\"]+)[\"'](.*?)>", 
				RegexOptions.Singleline | RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);
			Regex reimg = new Regex("<img([^>]*?)src=[\"'](?<img>[^'\"]+)[\"'](.*?)>", 
				RegexOptions.Singleline | RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);

			MatchCollection mcol = re.Matches(content);
			foreach (Match m in mcol) {
				if (m.Groups["link"].Success) {
					string currentlink = m.Groups["link"].Value.Split("#".ToCharArray())[0];
					try {
						Uri lnkuri = new Uri(currenturi, currentlink);
						if (MainForm.Filters.ApplyFilters(lnkuri.AbsoluteUri)) {
							foreach(string attribute in MainForm.Options.IgnoreQueryAttributes) {
								if (attribute != "" && lnkuri.Query.ToLower().IndexOf(attribute.ToLower()) > -1) {
									int startquery = lnkuri.AbsoluteUri.IndexOf("?");
									int attrpos = lnkuri.AbsoluteUri.ToLower().IndexOf(attribute.ToLower(), startquery);
									if (attrpos > -1) {
										int endpos = lnkuri.AbsoluteUri.IndexOf("&", attrpos);
										if (endpos == -1)
											endpos = lnkuri.AbsoluteUri.Length;
										if (lnkuri.AbsoluteUri.Substring(attrpos-1,1) == "&")
											attrpos--;
										currentlink = lnkuri.AbsoluteUri.Remove(attrpos, endpos-attrpos).TrimEnd("&?".ToCharArray());
										lnkuri = new Uri(currentlink);
									}
								}
							}
							// Only add if below baseuri
							if (lnkuri.AbsoluteUri.StartsWith(baseuri.AbsoluteUri) && 
								!lnkuri.AbsoluteUri.StartsWith(baseuri.AbsoluteUri + "../")) {
								// Other workers and the UI loop also use c_mapfiles, so the
								// check-and-add in AddMapFile must not interleave.
								lock(this) {
									AddMapFile(new MapFile(lnkuri.AbsoluteUri));
								}
							}
						}
					} catch (Exception e) {
						// Ignore error if it cannot convert to but report first 20 anyway
						lock(this) {
							// A bad link is counted and, among the first 20, reported, but it does
							// not fail the page. The page path is shown relative to the base URI.
							c_linkerrors++;
							if (c_linkerrors <= 20)
								c_linkmessage += "\r\n\"" + currentlink + "\" in " + currenturi.AbsoluteUri.Substring(
									baseuri.AbsoluteUri.Length, currenturi.AbsoluteUri.Length - baseuri.AbsoluteUri.Length) + " : " + e.Message;
							else if (!c_linkmessage.EndsWith("more errors"))
								c_linkmessage += "\r\nmore errors";
						}

					}
				}
			}

			// Image sources go through the same filters, query stripping and scope rule as
			// anchors.
			if (MainForm.Options.SpiderImages) {
				mcol = reimg.Matches(content);
				foreach (Match m in mcol) {
					if (m.Groups["img"].Success) {
						string currentlink = m.Groups["img"].Value.Split("#".ToCharArray())[0];
						try {
							Uri lnkuri = new Uri(currenturi, currentlink);
							if (MainForm.Filters.ApplyFilters(lnkuri.AbsoluteUri)) {
								foreach(string attribute in MainForm.Options.IgnoreQueryAttributes) {
									if (attribute != "" && lnkuri.Query.ToLower().IndexOf(attribute.ToLower()) > -1) {
										int startquery = lnkuri.AbsoluteUri.IndexOf("?");
										int attrpos = lnkuri.AbsoluteUri.ToLower().IndexOf(attribute.ToLower(), startquery);
										if (attrpos > -1) {
											int endpos = lnkuri.AbsoluteUri.IndexOf("&", attrpos);
											if (endpos == -1)
												endpos = lnkuri.AbsoluteUri.Length;
											if (lnkuri.AbsoluteUri.Substring(attrpos-1,1) == "&")
												attrpos--;
											currentlink = lnkuri.AbsoluteUri.Remove(attrpos, endpos-attrpos).TrimEnd("&?".ToCharArray());
											lnkuri = new Uri(currentlink);
										}
									}
								}
								// Only add if below baseuri
								if (lnkuri.AbsoluteUri.StartsWith(baseuri.AbsoluteUri) && 
									!lnkuri.AbsoluteUri.StartsWith(baseuri.AbsoluteUri + "../")) {
									lock(this) {
										AddMapFile(new MapFile(lnkuri.AbsoluteUri));
									}
								}
							}
						} catch (Exception e) {
							// Ignore error if it cannot convert to but report first 20 anyway
							lock(this) {
								c_linkerrors++;
								if (c_linkerrors <= 20)
									c_linkmessage += "\r\n\"" + currentlink + "\" in " + currenturi.AbsoluteUri.Substring(
										baseuri.AbsoluteUri.Length, currenturi.AbsoluteUri.Length - baseuri.AbsoluteUri.Length) + " : " + e.Message;
								else if (!c_linkmessage.EndsWith("more errors"))
									c_linkmessage += "\r\nmore errors";
							}
						}
					}
				}
			}

		}

		/// <summary>
		/// Skips a URL already listed, by exact string comparison; the caller holds the lock.
		/// </summary>
		private void AddMapFile(MapFile map) {
			foreach(MapFile mf in c_mapfiles) {
				if (mf.Url == map.Url)
					return;
			}
			c_mapfiles.Add(map);
		}

		/// <summary>
		/// Sends a HEAD request for a non-content file to confirm it exists and record its
		/// last-modified time. It tries up to three times and rethrows the third failure. Returns a
		/// non-empty marker, so SpiderSite treats the file as found.
		/// </summary>
		private string CheckContent(MapFile file) {
			int retry = 0;
			while (retry < 3) {
				try {
					HttpWebRequest req = (HttpWebRequest) WebRequest.Create(file.Url);
					req.Method = "HEAD";
					req.UserAgent = "RapidSitemaps/1.0";
					req.Headers.Add("Cache-Control", "no-cache");
					req.Headers.Add("Pragma", "no-cache");
					HttpWebResponse res = (HttpWebResponse) req.GetResponse();
					file.LastUpdated = res.LastModified;
					// Closing frees the connection for the next request to this host.
					res.Close();
					return "found";
				} catch (Exception e) {
					if (retry < 2)
						retry++;
					else
						throw e;
				}
			}
			return null;
		}

		/// <summary>
		/// GETs a content file with the same three-try rule, then looks for a robots meta tag. The
		/// tag's content goes back through robots for the nofollow check, and noindex makes the
		/// result null, so the file is neither added nor crawled.
		/// </summary>
		private string FetchContent(MapFile file, ref string robots) {
			if (!file.ContentFile)
				return CheckContent(file);

			int retry = 0;
			StreamReader stream = null;
			string content = null;
			while (retry < 3) {
				try {
					HttpWebRequest req = (HttpWebRequest) WebRequest.Create(file.Url);
					req.UserAgent = "RapidSitemaps/1.0";
					req.Headers.Add("Cache-Control", "no-cache");
					req.Headers.Add("Pragma", "no-cache");
					HttpWebResponse res = (HttpWebResponse) req.GetResponse();
				
					file.LastUpdated = res.LastModified;
					stream = new StreamReader( res.GetResponseStream(), true);
					content = stream.ReadToEnd();
					// Setting retry to 3 ends the loop after a successful read.
					retry = 3;		// No Error: Fetched file
				} catch (Exception e) {
					if (retry < 2)
						retry++;
					else
						throw e;
				} finally {
					if (stream != null)
						stream.Close();
				}
			}

			// Check for Robots meta-tag
			Regex robotsregex = new Regex("<meta([^>]*?)(( name=[\"']?robots[\"']?)|( content=[\"'](?<cont>[^\"']*)[\"']))([^>]*?)(( name=[\"']?robots[\"']?)|( content=[\"'](?<cont>[^\"']*)[\"']))([^>]*)>", 
				RegexOptions.Singleline | RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);
			// The pattern matches a meta tag with a robots name and a content attribute in either
			// order; only the first match is used.
			Match robotsmatch = robotsregex.Match(content);
			if (robotsmatch.Success) {
				robots = robotsmatch.Groups["cont"].Value;
				if (robots.ToLower().IndexOf("noindex") > -1)
					content = null;
			}

			return content;
		}

		/// <summary>
		/// FetchLinks reads the filters each time it checks a link, so edits apply to links found
		/// afterwards.
		/// </summary>
		private void btnFilters_Click(object sender, System.EventArgs e) {
			MainForm.Filters.ShowDialog();
		}
	}
}

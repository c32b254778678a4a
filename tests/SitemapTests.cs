using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.GZip;
using Xunit;

namespace Norsavo.RapidSitemaps.Tests
{
	/// <summary>
	/// New, open, save, upload and notify: P2 to P6.
	/// </summary>
	public class SitemapTests
	{
		/// <summary>
		/// File > Open through ImportSitemapDialog: the file or address, XML or URL list, then the
		/// base address picked from the radio buttons.
		/// </summary>
		static ImportSitemapDialog Open(MainForm main, string source, bool xml)
		{
			ImportSitemapDialog opened = null;
			Ui.On<ImportSitemapDialog>(delegate(ImportSitemapDialog dialog)
			{
				opened = dialog;
				if (!xml)
					Ui.Get<RadioButton>(dialog, "rdbText").Checked = true;
				if (source.StartsWith("http"))
				{
					Ui.Get<RadioButton>(dialog, "rdbUseUrl").PerformClick();
					ComboBox url = Ui.Get<ComboBox>(dialog, "lstUrl");
					url.Text = source;
					Ui.Call(dialog, "lstUrl_Validating", url, new CancelEventArgs());
				}
				else
				{
					Ui.OnFile(source);
					Ui.Click(dialog, "btnFolder_Click");
				}
				Ui.Get<Button>(dialog, "btnImport").PerformClick();
				Ui.Get<Button>(dialog, "btnOk").PerformClick();
			});
			Ui.Click(main, "mnuFileOpen_Click");
			return opened;
		}

		/// <summary>
		/// File > Save through SaveSitemapDialog, declining the upload it offers.
		/// </summary>
		static string Save(MainForm main, string google, string yahoo, bool compress)
		{
			string added = null;
			Ui.On<SaveSitemapDialog>(delegate(SaveSitemapDialog dialog)
			{
				Ui.Get<TextBox>(dialog, "txtGoogleFile").Text = google;
				Ui.Get<CheckBox>(dialog, "chkCompressGoogle").Checked = compress;
				Ui.Get<TextBox>(dialog, "txtYahooFile").Text = yahoo;
				Ui.Get<CheckBox>(dialog, "chkCompressYahoo").Checked = false;
				Ui.Get<CheckBox>(dialog, "chkSaveYahoo").Checked = true;
				Ui.Get<Button>(dialog, "btnSave").PerformClick();
				added = Ui.Get<Label>(dialog, "lblAdded").Text;
			});
			Ui.OnMessage("upload this sitemap", DialogResult.No);
			Ui.Click(main, "mnuFileSave_Click");
			return added;
		}

		static string Gunzip(string path)
		{
			using (GZipInputStream gz = new GZipInputStream(File.OpenRead(path)))
				return new StreamReader(gz).ReadToEnd();
		}

		[Fact]
		public void NewSitemapRefusesAnEmptyAddressAndRemembersTheSite()
		{
			Ui.Run(delegate
			{
				MainForm main = Ui.Main(null);
				Ui.On<NewSiteDialog>(delegate(NewSiteDialog dialog)
				{
					Ui.Get<ComboBox>(dialog, "txtUrl").Text = "";
					Ui.Get<Button>(dialog, "btnOK").PerformClick();
					Assert.True(dialog.Visible);
					Ui.Get<ComboBox>(dialog, "txtUrl").Text = "http://www.new.example/shop";
					Ui.Get<Button>(dialog, "btnOK").PerformClick();
				});
				Ui.OnMessage("Please enter a valid Url", DialogResult.OK);
				Ui.Click(main, "mnuFileNew_Click");

				Assert.Equal("http://www.new.example/shop", MainForm.BaseSite);
				Assert.Equal("http://www.new.example/shop", Ui.Get<TreeView>(main, "trvFolders").Nodes[0].Text);
				// The recent list is ordered by the second each site was set, so an earlier test's
				// site may share the first place.
				Assert.Contains("http://www.new.example/shop", MainForm.Options.Registry.GetRecent("RecentSites", 10));
			});
		}

		[Fact]
		public void OpeningMoreThan500EntriesAddsThemAllThroughImportSitemapFilesDialog()
		{
			StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<urlset xmlns=\"http://www.google.com/schemas/sitemap/0.84\">");
			for (int i = 0; i < 600; i++)
				xml.Append("<url><loc>http://www.big.example/dir/p" + i.ToString("D3") + ".htm</loc><lastmod>2006-01-02</lastmod><changefreq>weekly</changefreq><priority>0.8</priority></url>");
			xml.Append("</urlset>");
			string dir = Ui.TempDir();
			string path = Path.Combine(dir, "big.xml");
			File.WriteAllText(path, xml.ToString());
			Ui.Run(delegate
			{
				// A culture with a decimal comma reads and writes the priority all the same.
				CultureInfo culture = Thread.CurrentThread.CurrentCulture;
				CultureInfo comma = (CultureInfo)culture.Clone();
				comma.NumberFormat.NumberDecimalSeparator = ",";
				comma.NumberFormat.NumberGroupSeparator = ".";
				Thread.CurrentThread.CurrentCulture = comma;
				try
				{
					MainForm main = Ui.Main(null);
					Open(main, path, true);

					Assert.Equal("http://www.big.example/dir/", MainForm.BaseSite);
					Assert.Equal(601, MainForm.MapFiles.CountAll);
					MapFile map = MainForm.MapFiles["http://www.big.example/dir/p599.htm"];
					Assert.Equal(0.8f, map.Priority);
					Assert.Equal(ChangeFrequency.weekly, map.ChangeFrequency);
					Assert.Equal(new DateTime(2006, 1, 2), map.LastUpdated);
					Save(main, Path.Combine(dir, "sitemap.xml"), Path.Combine(dir, "urllist.txt"), false);
					Assert.Contains("<priority>0.8</priority>", File.ReadAllText(Path.Combine(dir, "sitemap.xml")));
				}
				finally
				{
					Thread.CurrentThread.CurrentCulture = culture;
				}
			});
		}

		/// <summary>
		/// The base addresses offered are the folders that every entry shares, up to the first
		/// difference and without a file name, and a second import replaces the first one's.
		/// </summary>
		[Fact]
		public void TheBaseAddressesOfferedAreTheFoldersAllEntriesShare()
		{
			string dir = Ui.TempDir();
			string two = Path.Combine(dir, "two.txt");
			string one = Path.Combine(dir, "one.txt");
			File.WriteAllText(two, "http://www.base.example/a/b/c/p.htm\r\nhttp://www.base.example/a/d/c/q.htm\r\n");
			File.WriteAllText(one, "http://www.base.example/dir/page.htm\r\n");
			Ui.Run(delegate
			{
				MainForm main = Ui.Main(null);
				Ui.On<ImportSitemapDialog>(delegate(ImportSitemapDialog dialog)
				{
					Ui.Get<RadioButton>(dialog, "rdbText").Checked = true;
					// Leaving the address box with its default text is no error.
					Ui.Get<RadioButton>(dialog, "rdbUseUrl").PerformClick();
					CancelEventArgs leaving = new CancelEventArgs();
					Ui.Call(dialog, "lstUrl_Validating", Ui.Get<ComboBox>(dialog, "lstUrl"), leaving);
					Assert.False(leaving.Cancel);
					Ui.Get<RadioButton>(dialog, "rdbUseFile").PerformClick();

					Ui.OnFile(two);
					Ui.Click(dialog, "btnFolder_Click");
					Ui.Get<Button>(dialog, "btnImport").PerformClick();
					Assert.Equal(new string[] { "http://www.base.example/", "http://www.base.example/a/" }, Offered(dialog));
					// A list read as XML fails, and OK waits for the next import.
					Ui.Get<RadioButton>(dialog, "rdbXML").Checked = true;
					Ui.Get<Button>(dialog, "btnImport").PerformClick();
					Assert.False(Ui.Get<Button>(dialog, "btnOk").Enabled);
					Ui.Get<RadioButton>(dialog, "rdbText").Checked = true;
					Ui.OnFile(one);
					Ui.Click(dialog, "btnFolder_Click");
					Ui.Get<Button>(dialog, "btnImport").PerformClick();
					Assert.Equal(new string[] { "http://www.base.example/", "http://www.base.example/dir/" }, Offered(dialog));
					Ui.Get<Button>(dialog, "btnOk").PerformClick();
				});
				Ui.Click(main, "mnuFileOpen_Click");
				Assert.Equal("http://www.base.example/dir/", MainForm.BaseSite);
			});
		}

		static string[] Offered(ImportSitemapDialog dialog)
		{
			ArrayList offered = new ArrayList();
			foreach (Control control in Ui.Get<Panel>(dialog, "pnlSiteUrls").Controls)
				if (control is RadioButton)
					offered.Add(control.Text);
			offered.Sort();
			return (string[])offered.ToArray(typeof(string));
		}

		[Fact]
		public void AnEntryThatBreaksTheSchemaIsReportedAndLeftOut()
		{
			string path = Path.Combine(Ui.TempDir(), "bad.xml");
			File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<urlset xmlns=\"http://www.google.com/schemas/sitemap/0.84\">"
				+ "<url><loc>http://www.bad.example/good.htm</loc></url><url><loc>http://www.bad.example/other.htm</loc></url>"
				+ "<url><loc>http://www.bad.example/bad.htm</loc><priority>2.5</priority></url></urlset>");
			Ui.Run(delegate
			{
				MainForm main = Ui.Main(null);
				ImportSitemapDialog dialog = Open(main, path, true);

				Assert.Contains("The following errors were reported", Ui.Get<Label>(dialog, "lblCurrentUrl").Text);
				Assert.NotNull(MainForm.MapFiles["http://www.bad.example/good.htm"]);
				Assert.Null(MainForm.MapFiles["http://www.bad.example/bad.htm"]);
			});
		}

		/// <summary>
		/// P4 and P3: a URL list past 10 MB saved as a gzip sitemap splits into parts with a
		/// sitemap index, beside the Yahoo list; the index opens back from the file and from an
		/// address.
		/// </summary>
		[Fact]
		public void SaveSplitsPastTheLimitAndTheIndexOpensFromFileAndAddress()
		{
			using (Web web = new Web())
			{
				string site = web.Root + "site/";
				string dir = Ui.TempDir();
				StringBuilder list = new StringBuilder();
				string query = new string('q', 25000);
				for (int i = 0; i < 420; i++)
					list.Append(site + "p" + i.ToString("D3") + ".htm?" + query + "\r\n");
				File.WriteAllText(Path.Combine(dir, "list.txt"), list.ToString());
				Ui.Run(delegate
				{
					MainForm main = Ui.Main(null);
					Open(main, Path.Combine(dir, "list.txt"), false);
					Assert.Equal(421, MainForm.MapFiles.CountAll);

					// The parts are numbered whatever the case of the extension typed.
					Assert.Equal("421", Save(main, Path.Combine(dir, "out", "sitemap.XML.GZ"), Path.Combine(dir, "out", "urllist.txt"), true));
					Assert.Equal("sitemap.xml.gz", MainForm.GoogleFile);
					Assert.Equal(new string[] { "sitemap_1.xml.gz", "sitemap_2.xml.gz" }, MainForm.GoogleFiles);
					string index = Gunzip(Path.Combine(dir, "out", "sitemap.xml.gz"));
					Assert.Contains("<sitemapindex", index);
					Assert.Contains("<loc>" + site + "sitemap_2.xml.gz</loc>", index);
					Assert.Contains("<loc>" + site + "p000.htm?" + query + "</loc>", Gunzip(Path.Combine(dir, "out", "sitemap_1.xml.gz")));
					Assert.Equal(421, File.ReadAllLines(Path.Combine(dir, "out", "urllist.txt")).Length);

					// The next save dialog opens in the folder last saved to, with Save enabled; Cancel,
					// pressed while the entries are built, writes nothing.
					Ui.On<SaveSitemapDialog>(delegate(SaveSitemapDialog dialog)
					{
						Assert.Equal(Path.Combine(dir, "out"), Ui.Get<SaveFileDialog>(dialog, "dlgSave").InitialDirectory);
						Assert.True(Ui.Get<Button>(dialog, "btnSave").Enabled);
						Ui.Get<TextBox>(dialog, "txtGoogleFile").Text = Path.Combine(dir, "cancelled", "sitemap.xml");
						dialog.DialogResult = DialogResult.Cancel;
						Ui.Click(dialog, "btnSave_Click");
					});
					Ui.Click(main, "mnuFileSave_Click");
					Assert.False(Directory.Exists(Path.Combine(dir, "cancelled")));

					Open(main, Path.Combine(dir, "out", "sitemap.xml.gz"), true);
					Assert.Equal(421, MainForm.MapFiles.CountAll);

					foreach (string name in new string[] { "sitemap.xml.gz", "sitemap_1.xml.gz", "sitemap_2.xml.gz" })
						web.Page("/site/" + name, File.ReadAllBytes(Path.Combine(dir, "out", name)));
					Open(main, site + "sitemap.xml.gz", true);
					Assert.Equal(421, MainForm.MapFiles.CountAll);
					Assert.Equal(site, MainForm.BaseSite);
				});
			}
		}

		[Fact]
		public void UploadSendsTheSavedFilesByFtpIntoTheSiteFolder()
		{
			string root = Ui.TempDir();
			Directory.CreateDirectory(Path.Combine(root, "site"));
			int port = Ui.FreePort();
			Process ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -d " + root) { UseShellExecute = false, RedirectStandardError = true });
			try
			{
				for (int i = 0; i < 100; i++)
				{
					try { new TcpClient("127.0.0.1", port).Close(); break; }
					catch { Thread.Sleep(100); }
				}
				string dir = Ui.TempDir();
				Ui.Run(delegate
				{
					MainForm main = Ui.Main(null);
					Ui.NewSite(main, "http://127.0.0.1/site/");
					Save(main, Path.Combine(dir, "sitemap.xml"), Path.Combine(dir, "urllist.txt"), true);

					Ui.On<UploadFileDialog>(delegate(UploadFileDialog dialog)
					{
						TextBox txtPort = Ui.Get<TextBox>(dialog, "txtPort");
						txtPort.Text = "ftp";
						CancelEventArgs refused = new CancelEventArgs();
						Ui.Call(dialog, "txtPort_Validating", txtPort, refused);
						Assert.True(refused.Cancel);
						txtPort.Text = port.ToString();
						Assert.Equal(2, Ui.Get<ListView>(dialog, "lstFiles").Items.Count);
						Ui.Get<Button>(dialog, "btnUpload").PerformClick();
					});
					Ui.OnMessage("valid port number", DialogResult.OK);
					Ui.OnMessage("notify Google", DialogResult.No);
					Ui.Click(main, "mnuFileUpload_Click");
					Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "sitemap.xml.gz")), File.ReadAllBytes(Path.Combine(root, "site", "sitemap.xml.gz")));
					Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "urllist.txt")), File.ReadAllBytes(Path.Combine(root, "site", "urllist.txt")));

					// Cancel, pressed as the first file starts, removes its part and sends no more.
					File.WriteAllBytes(Path.Combine(dir, "sitemap.xml.gz"), new byte[20000]);
					File.Delete(Path.Combine(root, "site", "urllist.txt"));
					Ui.On<UploadFileDialog>(delegate(UploadFileDialog dialog)
					{
						Ui.Get<TextBox>(dialog, "txtPort").Text = port.ToString();
						dialog.DialogResult = DialogResult.Cancel;
						Ui.Click(dialog, "btnUpload_Click");
					});
					Ui.OnMessage("Canceled By User", DialogResult.OK);
					Ui.Click(main, "mnuFileUpload_Click");
				});
				Assert.False(File.Exists(Path.Combine(root, "site", "sitemap.xml.gz")));
				Assert.False(File.Exists(Path.Combine(root, "site", "urllist.txt")));
			}
			finally
			{
				ftp.Kill();
			}
		}

		[Fact]
		public void NotifySendsTheSavedSitemapAddressToThePingAddress()
		{
			using (Web web = new Web())
			{
				web.Page("/ping", "ok");
				string dir = Ui.TempDir();
				Ui.Run(delegate
				{
					MainForm.Options.Registry.SetValue("NotifyUrl", web.Root + "ping?sitemap=");
					MainForm main = Ui.Main(null);
					Ui.NewSite(main, "http://www.notify.example/");
					Save(main, Path.Combine(dir, "sitemap.xml"), Path.Combine(dir, "urllist.txt"), true);
					string result = null;
					Ui.On<NotifyDialog>(delegate(NotifyDialog dialog)
					{
						TextBox address = Ui.Get<TextBox>(dialog, "txtSitemap");
						string saved = address.Text;
						address.Text = "";
						Ui.Get<Button>(dialog, "btnNotify").PerformClick();
						address.Text = saved;
						Ui.Get<Button>(dialog, "btnNotify").PerformClick();
						result = Ui.Get<Label>(dialog, "lblResult").Text;
						dialog.Close();
					});
					Ui.OnMessage("valid Url", DialogResult.OK);
					Ui.Click(main, "mnuFileNotify_Click");
					Assert.Contains("200", result);
				});
				Assert.Contains("GET /ping?sitemap=" + HttpUtility.UrlEncode("http://www.notify.example/sitemap.xml.gz"), string.Join("\n", web.Requests.ToArray()));
			}
		}
	}
}

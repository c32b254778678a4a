/*
 * Drives each import through the menu handlers the way a user would, then checks which addresses
 * end up in MainForm.MapFiles and with what dates. Every dialog answer is queued with Ui before
 * the click that opens the dialog. The click runs a modal loop and returns only after the dialog
 * closes, and Ui matches queued answers in order by form type. Live sites come from Web; local
 * pages are written into fresh temp folders. Ui.Run clears the static filters after each test, so
 * filters saved in one test do not leak into the next.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Norsavo.RapidSitemaps.Tests
{
	/// <summary>
	/// The imports: filters, the three spiders and Import Files (P8 to P12).
	/// </summary>
	public class SpiderTests
	{
		/// <summary>
		/// An address where nothing answers, so robots.txt is not found at once.
		/// </summary>
		static string Closed()
		{
			// FreePort releases the port before returning, so a connection to this address is
			// refused rather than answered.
			return "http://127.0.0.1:" + Ui.FreePort() + "/";
		}

		static void SpiderSite(MainForm main)
		{
			// Queued before the click below, because the menu handler shows the dialog modally and
			// does not return until Import closes it.
			Ui.On<SpiderSiteDialog>(delegate(SpiderSiteDialog dialog)
			{
				Ui.Get<Button>(dialog, "btnImport").PerformClick();
			});
			Ui.Click(main, "mnuImportSpiderSite_Click");
		}

		static void ImportFiles(MainForm main, string folder)
		{
			Ui.On<ImportFilesDialog>(delegate(ImportFilesDialog dialog)
			{
				// The folder is set on the browser and also queued for the file dialog that
				// btnFolder_Click is expected to open. Ui fails the run if a queued answer is
				// never shown.
				Ui.Get<FolderBrowserDialog>(dialog, "dlgFolder").SelectedPath = folder;
				Ui.OnFile(folder);
				Ui.Click(dialog, "btnFolder_Click");
				Ui.Get<Button>(dialog, "btnImport").PerformClick();
			});
			Ui.Click(main, "mnuImportFiles_Click");
		}

		static string Write(string dir, string name, string text)
		{
			string path = Path.Combine(dir, name);
			// Creates parent folders, so names such as "sub/page.htm" work.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		[Fact]
		public void FiltersSavedAsRsfAndLoadedAtStartLeaveMatchesOutOfEveryImport()
		{
			string rsf = Path.Combine(Ui.TempDir(), "mine.rsf");
			string folder = Ui.TempDir();
			Write(folder, "keep.htm", "keep");
			Write(folder, "skip.htm", "skip");
			using (Web web = new Web())
			{
				// The root page links both pages, so only the filter can keep skip.htm out.
				web.Page("/", "<a href=\"keep.htm\">k</a><a href=\"skip.htm\">s</a>").Page("/keep.htm", "k").Page("/skip.htm", "s");
				Ui.Run(delegate
				{
					MainForm first = Ui.Main(null);
					// The answer queue becomes Filters, then the message box queued below. Adding
					// "([" raises that message inside this answer. OnFile is queued only later,
					// for the Save dialog that btnSave_Click opens.
					Ui.On<Filters>(delegate(Filters dialog)
					{
						TextBox filter = Ui.Get<TextBox>(dialog, "txtFilter");
						filter.Text = "([";
						Ui.Get<Button>(dialog, "btnAdd").PerformClick();
						filter.Text = "SKIP";
						Ui.Get<Button>(dialog, "btnAdd").PerformClick();
						Ui.OnFile(rsf);
						Ui.Click(dialog, "btnSave_Click");
						Ui.Get<Button>(dialog, "btnCancel").PerformClick();
					});
					Ui.OnMessage("not a valid regular expression", DialogResult.OK);
					Ui.Click(first, "mnuFileFilters_Click");
					Assert.Equal(new string[] { "SKIP" }, File.ReadAllLines(rsf));
					// After Cancel, the test expects the open filter list to still pass skip.htm
					// even though the file holds SKIP.
					Assert.True(MainForm.Filters.ApplyFilters(web.Root + "skip.htm"));

					// A second window built with the .rsf path, as Main passes it, must exclude
					// skip.htm.
					MainForm main = Ui.Main(rsf);
					Ui.NewSite(main, web.Root);
					SpiderSite(main);
					Assert.NotNull(MainForm.MapFiles[web.Root + "keep.htm"]);
					Assert.Null(MainForm.MapFiles[web.Root + "skip.htm"]);

					// The same two names imported from a folder must be filtered the same way as
					// the spidered ones.
					ImportFiles(main, folder);
					Assert.NotNull(MainForm.MapFiles[web.Root + "keep.htm"]);
					Assert.Null(MainForm.MapFiles[web.Root + "skip.htm"]);
				});
			}
		}

		[Fact]
		public void SpiderLiveSiteKeepsToRobotsRulesAndFollowsLinksAndImages()
		{
			using (Web web = new Web())
			{
				web.Page("/robots.txt", "User-agent: *\nDisallow: /private/\n")
					.Page("/", "<a href=\"a.htm#top\">a</a><a href=\"private/x.htm\">x</a><a href=\"noindex.htm\">n</a>"
						+ "<a href=\"nofollow.htm\">f</a><a href=\"http://elsewhere.example/\">e</a><img src=\"pic.png\">")
					.Page("/a.htm", "a")
					.Page("/private/x.htm", "x")
					.Page("/noindex.htm", "<meta name=\"robots\" content=\"noindex\"><a href=\"fromnoindex.htm\">")
					.Page("/fromnoindex.htm", "n")
					.Page("/nofollow.htm", "<meta content=\"nofollow\" name=\"robots\"><a href=\"hidden.htm\">h</a>")
					.Page("/hidden.htm", "h")
					.Page("/pic.png", new byte[] { 1, 2, 3 });
				ArrayList urls = new ArrayList();
				Ui.Run(delegate
				{
					MainForm main = Ui.Main(null);
					Ui.NewSite(main, web.Root);
					SpiderSite(main);
					for (int i = 0; i < MainForm.MapFiles.CountAll; i++)
						urls.Add(MainForm.MapFiles[i].Url.Substring(web.Root.Length));
					// Web sends a fixed UTC Last-Modified header; the date is converted to UTC
					// before comparing.
					Assert.Equal(Web.Modified, MainForm.MapFiles[web.Root + "pic.png"].LastUpdated.ToUniversalTime());
				});
				urls.Sort();
				// The expected list leaves out private/x.htm (robots.txt), noindex.htm,
				// fromnoindex.htm, hidden.htm (behind nofollow) and the other host. The "#top"
				// fragment is dropped from a.htm.
				Assert.Equal(new string[] { "", "a.htm", "nofollow.htm", "pic.png" }, urls.ToArray());
				Assert.DoesNotContain("GET /private/x.htm", web.Requests.ToArray());
				// The image is expected to be checked with HEAD only.
				Assert.Contains("HEAD /pic.png", web.Requests.ToArray());
			}
		}

		[Fact]
		public void SpiderLocalMirrorReadsTheMirrorForTheSiteAddresses()
		{
			using (Web web = new Web())
			{
				// The mirror lives under /mirror/ on Web, while the sitemap's site is the closed
				// address.
				web.Page("/mirror/", "<a href=\"docs/b.htm\">b</a>").Page("/mirror/docs/b.htm", "<a href=\"../index.htm\">i</a>").Page("/mirror/index.htm", "i");
				string site = Closed();
				Ui.Run(delegate
				{
					MainForm main = Ui.Main(null);
					Ui.NewSite(main, site);
					Ui.On<SpiderLocalDialog>(delegate(SpiderLocalDialog dialog)
					{
						Ui.Get<ComboBox>(dialog, "txtUrl").Text = web.Root + "mirror/";
						Ui.Get<Button>(dialog, "btnImport").PerformClick();
					});
					Ui.Click(main, "mnuImportSpiderLocal_Click");
					// Three entries: the root, docs/b.htm, and index.htm reached through "../".
					Assert.Equal(3, MainForm.MapFiles.CountAll);
					Assert.Equal(Web.Modified, MainForm.MapFiles[site + "docs/b.htm"].LastUpdated.ToUniversalTime());
					Assert.NotNull(MainForm.MapFiles[site + "index.htm"]);
					// The mirror address is expected first in the recent list.
					Assert.Equal(web.Root + "mirror/", MainForm.Options.Registry.GetRecent("RecentLocals", 1)[0]);
				});
			}
		}

		[Fact]
		public void SpiderFilesReadsThePagesOnThisComputer()
		{
			string dir = Ui.TempDir();
			// The link is URL-encoded, while the file on disk has a real space.
			string home = Write(dir, "index.htm", "<a href=\"sub/page.htm\">p</a><a href=\"my%20page.htm\">m</a><img src=\"pic.png\">");
			Write(dir, "my page.htm", "m");
			// Marked noindex and nofollow, so neither it nor hidden.htm (never written) should
			// appear. sub/more.htm is linked from nowhere.
			string page = Write(dir, "sub/page.htm", "<meta name=\"robots\" content=\"noindex, nofollow\"><a href=\"../hidden.htm\">");
			Write(dir, "sub/more.htm", "m");
			Write(dir, "pic.png", "png");
			File.SetLastWriteTime(Path.Combine(dir, "pic.png"), new DateTime(2005, 6, 7, 8, 9, 10));
			string site = Closed();
			Ui.Run(delegate
			{
				MainForm main = Ui.Main(null);
				Ui.NewSite(main, site);
				Ui.On<SpiderFilesDialog>(delegate(SpiderFilesDialog dialog)
				{
					Ui.OnFile(home);
					Ui.Click(dialog, "btnFolder_Click");
					Ui.Get<Button>(dialog, "btnImport").PerformClick();
				});
				Ui.Click(main, "mnuImportSpiderFiles_Click");
				Assert.Equal(3, MainForm.MapFiles.CountAll);
				Assert.NotNull(MainForm.MapFiles[site + "my%20page.htm"]);
				// Local dates come from the file's last write time, compared without any UTC
				// conversion.
				Assert.Equal(new DateTime(2005, 6, 7, 8, 9, 10), MainForm.MapFiles[site + "pic.png"].LastUpdated);
				// After a spider of files, BaseFolder is expected without a trailing separator,
				// unlike Import Files below.
				Assert.Equal(dir, MainForm.BaseFolder);
			});
		}

		/// <summary>
		/// P12: pages in a subfolder, an image and an other file are imported with their dates; the
		/// compressed file, left unchecked, is not.
		/// </summary>
		[Fact]
		public void ImportFilesTakesTheCheckedCategoriesWithTheirDates()
		{
			string dir = Ui.TempDir();
			Write(dir, "index.htm", "i");
			Write(dir, "sub/page.htm", "p");
			Write(dir, "pic.png", "png");
			Write(dir, "readme.doc", "doc");
			Write(dir, "data.zip", "zip");
			// Gives the subfolder page a date distinct from the others, so its LastUpdated proves
			// the file date was read.
			File.SetLastWriteTime(Path.Combine(dir, "sub/page.htm"), new DateTime(2004, 3, 2, 1, 0, 0));
			Ui.Run(delegate
			{
				MainForm main = Ui.Main(null);
				Ui.NewSite(main, "http://www.files.example/");
				ImportFiles(main, dir);
				ArrayList urls = new ArrayList();
				for (int i = 0; i < MainForm.MapFiles.CountAll; i++)
					urls.Add(MainForm.MapFiles[i].Url);
				urls.Sort();
				// The site root appears alongside index.htm, and data.zip is absent.
				Assert.Equal(new string[] { "http://www.files.example/", "http://www.files.example/index.htm", "http://www.files.example/pic.png",
					"http://www.files.example/readme.doc", "http://www.files.example/sub/page.htm" }, urls.ToArray());
				Assert.Equal(new DateTime(2004, 3, 2, 1, 0, 0), MainForm.MapFiles["http://www.files.example/sub/page.htm"].LastUpdated);
				Assert.Equal(dir + Path.DirectorySeparatorChar, MainForm.BaseFolder);
			});
		}
	}
}

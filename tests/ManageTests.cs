using System;
using System.Collections;
using System.Windows.Forms;
using Xunit;

namespace Norsavo.RapidSitemaps.Tests
{
	/// <summary>
	/// Options, folders, files, virtual folders, the Help menu and closing (P7, P13 to P19).
	/// </summary>
	public class ManageTests
	{
		static MainForm Site(string site, params string[] files)
		{
			MainForm main = Ui.Main(null);
			Ui.NewSite(main, site);
			foreach (string file in files)
				MainForm.MapFiles.Add(new MapFile(site + file));
			Ui.Call(main, "PopulateLists");
			return main;
		}

		static ListViewItem Select(MainForm main, string url)
		{
			ListViewItem found = null;
			foreach (ListViewItem item in Ui.Get<ListView>(main, "lstFiles").Items)
			{
				item.Selected = ((MapFile)item.Tag).Url == url;
				if (item.Selected)
					found = item;
			}
			return found;
		}

		static void Details(string priority, ChangeFrequency frequency)
		{
			Ui.On<MapFileDetailsDialog>(delegate(MapFileDetailsDialog dialog)
			{
				Ui.Get<TrackBar>(dialog, "tbPriority").Value = (int)(float.Parse(priority) * 10);
				Ui.Get<RadioButton>(dialog, "rdb" + char.ToUpper(frequency.ToString()[0]) + frequency.ToString().Substring(1)).Checked = true;
				Ui.Get<Button>(dialog, "btnUpdate").PerformClick();
			});
		}

		/// <summary>
		/// P7 and P15: settings kept with OK are read back by a new Options; a smaller virtual
		/// folder count regroups the loaded folder into groups shown in the tree; Cancel keeps
		/// the stored values.
		/// </summary>
		[Fact]
		public void OptionsKeptWithOkRegroupTheTreeAndCancelKeepsThem()
		{
			Ui.Run(delegate
			{
				try
				{
					MainForm main = Site("http://www.vf.example/", "aaa.htm", "bbb.htm", "ccc.htm", "ddd.htm", "eee.htm", "fff.htm", "ggg.htm");
					Ui.On<Options>(delegate(Options dialog)
					{
						Ui.Get<NumericUpDown>(dialog, "nudVirtualFolders").Value = 3;
						Ui.Get<CheckBox>(dialog, "chkSpiderImages").Checked = false;
						Ui.Get<TextBox>(dialog, "txtStatic").Text = ".HTM, .Page";
						Ui.Get<Button>(dialog, "btnOK").PerformClick();
					});
					Ui.Click(main, "mnuFileOptions_Click");

					TreeNode root = Ui.Get<TreeView>(main, "trvFolders").Nodes[0];
					Assert.Equal(new string[] { "_vf_aaa - ccc", "_vf_ddd - fff", "_vf_ggg - ggg" },
						new string[] { root.Nodes[0].Text, root.Nodes[1].Text, root.Nodes[2].Text });
					Assert.Equal(3, root.Nodes[0].ImageIndex);
					Assert.Equal(7, MainForm.MapFiles.VirtualFileCount);
					using (Options stored = new Options())
					{
						Assert.Equal(3, stored.VirtualFolderCount);
						Assert.False(stored.SpiderImages);
						Assert.True(stored.IsStaticWebContent(".page"));
					}

					Ui.On<Options>(delegate(Options dialog)
					{
						Ui.Get<NumericUpDown>(dialog, "nudVirtualFolders").Value = 50;
						Ui.Get<Button>(dialog, "btnCancel").PerformClick();
					});
					Ui.On<Options>(delegate(Options dialog)
					{
						Assert.Equal(3, Ui.Get<NumericUpDown>(dialog, "nudVirtualFolders").Value);
						Ui.Get<Button>(dialog, "btnCancel").PerformClick();
					});
					Ui.Click(main, "mnuFileOptions_Click");
					Ui.Click(main, "mnuFileOptions_Click");
					Assert.Equal(3, MainForm.Options.VirtualFolderCount);
					using (Options stored = new Options())
						Assert.Equal(3, stored.VirtualFolderCount);
				}
				finally
				{
					Ui.Set(MainForm.Options, "c_virtualfoldercount", 100);
					Ui.Set(MainForm.Options, "c_spiderimages", true);
					Ui.Set(MainForm.Options, "c_static", ".htm,.html,.shtml,.xhtml,");
					Ui.Call(MainForm.Options, "ShowSettings");
					Ui.Click(MainForm.Options, "btnOK_Click");
				}
			});
		}

		[Fact]
		public void FileCategoriesMatchWholeExtensionsWithoutRegardToCase()
		{
			Ui.Run(delegate
			{
				Options options = MainForm.Options;
				Assert.True(options.IsStaticWebContent(".HTML"));
				Assert.False(options.IsStaticWebContent(".ht"));
				Assert.False(options.IsStaticWebContent(".tml"));
				Assert.True(options.IsWebContent(".php"));
				Assert.True(options.IsImage(".PNG"));
				Assert.True(options.IsCompressedFile(".gz"));
				Assert.True(options.IsOtherFile(".doc"));
				Assert.True(options.IsOtherFile(""));
				Assert.False(options.IsOtherFile(".xml"));
			});
		}

		[Fact]
		public void FoldersAreAddedRenamedEditedAndDeleted()
		{
			string site = "http://www.fold.example/";
			Ui.Run(delegate
			{
				MainForm main = Site(site, "docs/a.htm", "docs/sub/b.htm");
				TreeView tree = Ui.Get<TreeView>(main, "trvFolders");
				TreeNode docs = tree.Nodes[0].Nodes[0];
				tree.SelectedNode = docs;

				Ui.Click(main, "mnuManageAddFolder_Click");
				TreeNode added = tree.SelectedNode;
				Assert.Equal("New Folder", added.Text);
				Ui.OnMessage("invalid characters", DialogResult.OK);
				Ui.Call(main, "trvFolders_AfterLabelEdit", tree, new NodeLabelEditEventArgs(added, "a/b"));
				Assert.Equal("New%20Folder", ((MapFileCollection)added.Tag).DisplayName);
				Ui.Call(main, "trvFolders_AfterLabelEdit", tree, new NodeLabelEditEventArgs(added, "My Docs"));
				Assert.Equal("My Docs", added.Text);
				tree.SelectedNode = added;
				Ui.Click(main, "mnuManageAddFile_Click");
				Assert.NotNull(MainForm.MapFiles[site + "docs/My%20Docs/New_File.htm"]);
				tree.SelectedNode = docs;
				Ui.Click(main, "mnuManageAddFolder_Click");
				Ui.Click(main, "mnuManageAddFile_Click");
				Assert.NotNull(MainForm.MapFiles[site + "docs/New%20Folder/New_File.htm"]);

				Ui.Call(main, "trvFolders_AfterLabelEdit", tree, new NodeLabelEditEventArgs(docs, "papers"));
				Assert.Null(MainForm.MapFiles[site + "docs/a.htm"]);
				Assert.NotNull(MainForm.MapFiles[site + "papers/sub/b.htm"]);

				tree.SelectedNode = docs;
				Details("0.9", ChangeFrequency.daily);
				Ui.Click(main, "mnuManageEditFolder_Click");
				Assert.Equal(0.9f, MainForm.MapFiles[site + "papers/sub/b.htm"].Priority);
				Assert.Equal(ChangeFrequency.daily, MainForm.MapFiles[site + "papers/a.htm"].ChangeFrequency);
				Assert.Equal(0.5f, MainForm.MapFiles[site].Priority);

				Ui.OnMessage("delete the selected folder", DialogResult.OK);
				Ui.Click(main, "mnuManageDeleteFolder_Click");
				Assert.Null(MainForm.MapFiles[site + "papers/a.htm"]);
				Assert.Equal(1, MainForm.MapFiles.CountAll);
			});
		}

		[Fact]
		public void FilesAreAddedRenamedEditedCopiedPastedAndDeleted()
		{
			string site = "http://www.file.example/";
			Ui.Run(delegate
			{
				MainForm main = Site(site, "a.htm", "b.htm");
				ListView list = Ui.Get<ListView>(main, "lstFiles");

				Ui.Click(main, "mnuManageAddFile_Click");
				ListViewItem added = Select(main, site + "New_File.htm");
				Ui.Call(main, "lstFiles_AfterLabelEdit", list, new LabelEditEventArgs(added.Index, "renamed.htm"));
				Assert.Null(MainForm.MapFiles[site + "New_File.htm"]);
				Assert.NotNull(MainForm.MapFiles[site + "renamed.htm"]);

				// Ctrl+C with no file selected, and Ctrl+V before anything is copied, do nothing.
				Select(main, null);
				Assert.False((bool)Ui.Call(list.ContextMenu, "ProcessCmdKey", new Message(), Keys.Control | Keys.C));
				ListViewItem a = Select(main, site + "a.htm");
				Assert.False((bool)Ui.Call(list.ContextMenu, "ProcessCmdKey", new Message(), Keys.Control | Keys.V));
				Details("0.2", ChangeFrequency.monthly);
				Ui.Click(main, "mnuManageEditFile_Click");
				Assert.Equal(0.2f, MainForm.MapFiles[site + "a.htm"].Priority);
				Assert.Equal("monthly", a.SubItems[3].Text);

				Ui.Click(main, "mnuFilesCopy_Click");
				Select(main, site + "b.htm");
				Ui.Click(main, "mnuFilesPaste_Click");
				Assert.Equal(0.2f, MainForm.MapFiles[site + "b.htm"].Priority);
				Assert.Equal(ChangeFrequency.monthly, MainForm.MapFiles[site + "b.htm"].ChangeFrequency);
				string shown = null;
				Ui.On<MapFileDetailsDialog>(delegate(MapFileDetailsDialog dialog)
				{
					shown = Ui.Get<Label>(dialog, "lblPriority").Text;
					dialog.Close();
				});
				Ui.Click(main, "mnuManageEditFile_Click");
				Assert.Equal("0.2", shown);

				Ui.OnMessage("delete the selected files", DialogResult.OK);
				Ui.Click(main, "mnuManageDeleteFile_Click");
				Assert.Null(MainForm.MapFiles[site + "b.htm"]);
				Assert.Equal(3, MainForm.MapFiles.CountAll);
			});
		}

		[Fact]
		public void AboutShowsTheVersionAndTheTrial()
		{
			Ui.Run(delegate
			{
				MainForm main = Ui.Main(null);
				string version = null, licence = null;
				Ui.On<AboutDialog>(delegate(AboutDialog dialog)
				{
					version = Ui.Get<Label>(dialog, "lblVersion").Text;
					licence = Ui.Get<Label>(dialog, "lblLicence").Text;
					Ui.Get<Button>(dialog, "btnOK").PerformClick();
				});
				Ui.Click(main, "mnuHelpAbout_Click");
				Assert.Equal("Version 1.0.0.0", version);
				Assert.Equal("Trial Version", licence);
			});
		}

		/// <summary>
		/// P17: the licence check stays in force, so a typed key is refused and the trial stays.
		/// </summary>
		[Fact]
		public void AProductKeyIsRefusedAndTheTrialStays()
		{
			Ui.Run(delegate
			{
				MainForm main = Ui.Main(null);
				Ui.On<ProductKey>(delegate(ProductKey dialog)
				{
					Ui.Get<TextBox>(dialog, "txtKey").Text = "ABCD-EFGH-JKLM-NPQR";
					Ui.Get<Button>(dialog, "btnOK").PerformClick();
					Assert.True(dialog.Visible);
					Assert.False(dialog.Checked);
					Ui.Get<Button>(dialog, "btnCancel").PerformClick();
				});
				Ui.OnMessage("not valid", DialogResult.OK);
				Ui.Click(main, "mnuHelpPK_Click");
				Assert.Equal("Rapid Sitemaps (Trial Version)", main.Text);
				Assert.True(MainForm.InTrial);
				Assert.Null(MainForm.Options.Registry.GetValue("LicenseKey", null));
			});
		}

		/// <summary>
		/// P18: with no help file beside the program, the code's own message shows. (Buy and
		/// Visit hand their address to Process.Start, which this Mono cannot shell-execute.)
		/// </summary>
		[Fact]
		public void HelpWithoutAHelpFileSaysSo()
		{
			Ui.Run(delegate
			{
				MainForm main = Ui.Main(null);
				Ui.OnMessage("The help file could not be found.", DialogResult.OK);
				Ui.Click(main, "mnuHelpHelp_Click");
			});
		}

		/// <summary>
		/// P19: closing with unsaved work offers to save; Cancel keeps the window open and Yes
		/// opens the save dialog.
		/// </summary>
		[Fact]
		public void ClosingWithUnsavedWorkOffersToSave()
		{
			Ui.Run(delegate
			{
				MainForm main = Site("http://www.close.example/", "a.htm");
				Ui.OnMessage("save the sitemap", DialogResult.Cancel);
				main.Close();
				Assert.True(main.Visible);

				Ui.OnMessage("save the sitemap", DialogResult.Yes);
				Ui.On<SaveSitemapDialog>(delegate(SaveSitemapDialog dialog) { dialog.Close(); });
				main.Close();
				Assert.False(main.Visible);
			});
		}
	}
}

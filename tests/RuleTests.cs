using System;
using Xunit;

namespace Norsavo.RapidSitemaps.Tests
{
	/// <summary>
	/// The rules the jobs rest on: the sitemap's folders and robots.txt.
	/// </summary>
	public class RuleTests
	{
		const string Root = "http://r.example/";

		static MapFileCollection Collection(params string[] files)
		{
			MapFileCollection root = new MapFileCollection(Root, Root, null);
			foreach (string file in files)
				root.Add(new MapFile(Root + file));
			return root;
		}

		[Fact]
		public void AddressesMakeFoldersAndOnlyAddressesUnderTheFolderAreTaken()
		{
			Ui.Run(delegate
			{
				MapFileCollection root = Collection("a/b/c.htm", "p.php?x=a/b", "a/d.htm");
				Assert.Equal(-1, root.Add(new MapFile("http://other.example/x.htm")));
				Assert.Equal(1, root.Count);
				MapFileCollection a = (MapFileCollection)root.Folders[0];
				Assert.Equal(Root + "a/", a.URL);
				Assert.Equal("a", a.DisplayName);
				Assert.Equal("b", ((MapFileCollection)a.Folders[0]).DisplayName);
				Assert.Equal(2, root.FolderCount);

				// The index runs over a folder's own files first, then its subfolders depth first.
				Assert.Equal(Root + "p.php?x=a/b", root[0].Url);
				Assert.Equal(Root + "a/d.htm", root[1].Url);
				Assert.Equal(Root + "a/b/c.htm", root[2].Url);
				Assert.Null(root[3]);
				Assert.Equal(3, root.CountAll);
			});
		}

		[Fact]
		public void ARepeatedAddressKeepsTheLaterDateUnlessTold()
		{
			Ui.Run(delegate
			{
				MapFileCollection root = Collection();
				root.Add(new MapFile(Root + "x.htm", "", 0.5f, new DateTime(2005, 1, 1), ChangeFrequency.none));
				root.Add(new MapFile(Root + "x.htm", "", 0.5f, new DateTime(2006, 1, 1), ChangeFrequency.none));
				root.Add(new MapFile(Root + "x.htm", "", 0.5f, new DateTime(2004, 1, 1), ChangeFrequency.none));
				Assert.Equal(new DateTime(2006, 1, 1), root[0].LastUpdated);
				root.Add(new MapFile(Root + "x.htm", "", 0.5f, new DateTime(2007, 1, 1), ChangeFrequency.none), false);
				Assert.Equal(new DateTime(2006, 1, 1), root[0].LastUpdated);
				Assert.Equal(1, root.CountAll);
			});
		}

		[Fact]
		public void VirtualFoldersFillInOrderShiftOnRemoveAndReset()
		{
			Ui.Run(delegate
			{
				int count = MainForm.Options.VirtualFolderCount;
				try
				{
					Ui.Set(MainForm.Options, "c_virtualfoldercount", 3);
					MapFileCollection root = Collection("ggg.htm", "aaa.htm", "fff.htm", "bbb.htm", "", "eee.htm", "ccc.htm", "ddd.htm");
					Assert.True(root.HasVirtualFolders);
					Assert.Equal(1, root.Count);
					Assert.Equal(7, root.VirtualFileCount);
					Assert.Equal(0, root.FolderCount);
					Assert.Equal("_vf_aaa - ccc", ((MapFileCollection)root.Folders[0]).DisplayName);
					Assert.Equal("_vf_ggg - ggg", ((MapFileCollection)root.Folders[2]).DisplayName);

					// The last address of a full virtual folder, added again, is merged where it is.
					root.Add(new MapFile(Root + "ccc.htm", "", 0.5f, new DateTime(2006, 1, 1), ChangeFrequency.none));
					root.Add(new MapFile(Root + "ccc.htm", "", 0.5f, new DateTime(2007, 1, 1), ChangeFrequency.none), false);
					Assert.Equal(8, root.CountAll);
					Assert.Equal(new DateTime(2006, 1, 1), root[Root + "ccc.htm"].LastUpdated);

					root.Remove(Root + "bbb.htm");
					Assert.Equal(2, root.Folders.Count);
					Assert.Equal("_vf_aaa - ddd", ((MapFileCollection)root.Folders[0]).DisplayName);
					Assert.Equal("_vf_eee - ggg", ((MapFileCollection)root.Folders[1]).DisplayName);
					root.Add(new MapFile(Root + "zz.htm"));
					Assert.Equal("_vf_zz - zz", ((MapFileCollection)root.Folders[2]).DisplayName);

					Ui.Set(MainForm.Options, "c_virtualfoldercount", 10);
					root.ResetVirtualFolders();
					Assert.False(root.HasVirtualFolders);
					Assert.Equal(0, root.Folders.Count);
					Assert.Equal(8, root.Count);
				}
				finally
				{
					Ui.Set(MainForm.Options, "c_virtualfoldercount", count);
				}
			});
		}

		[Fact]
		public void RenamingAFolderMovesTheAddressesBelowIt()
		{
			Ui.Run(delegate
			{
				MapFileCollection root = Collection("a/x.htm", "a/caf%C3%A9/y.htm");
				MapFileCollection a = (MapFileCollection)root.Folders[0];
				a.Rename("z");
				Assert.Equal(Root + "z/", a.URL);
				Assert.Equal(Root + "z/x.htm", root[Root + "z/x.htm"].Url);
				// A subfolder keeps its encoded address and its name.
				Assert.Equal(Root + "z/caf%C3%A9/", ((MapFileCollection)a.Folders[0]).URL);
				Assert.Equal("caf\u00e9", ((MapFileCollection)a.Folders[0]).DisplayName);
				Assert.NotNull(root[Root + "Z/CAF%C3%A9/Y.HTM"]);
				Assert.Null(root[Root + "a/x.htm"]);
			});
		}

		[Fact]
		public void RobotsRulesApplyToOurAgentsWithTheMoreSpecificRuleFirst()
		{
			using (Web web = new Web())
			{
				web.Page("/robots.txt", "Disallow: /before/\n\nUser-agent: otherbot\nDisallow: /\n"
					+ "User-agent: *\nDisallow:\nDisallow: /private/ # keep out\nAllow: /private/open/\nAllow: /docs\nDisallow: /docs/old/\n"
					+ "Disallow: /a.htm\nAllow: /a\nUser-agent: Googlebot-Image\nDisallow: /g/\n");
				RobotTextFile robots = new RobotTextFile(web.Root);
				Assert.True(robots.SpiderPath(web.Root + "before/x.htm"));
				Assert.True(robots.SpiderPath(web.Root + "index.htm"));
				Assert.False(robots.SpiderPath(web.Root + "private/x.htm"));
				Assert.True(robots.SpiderPath(web.Root + "private/open/x.htm"));
				Assert.False(robots.SpiderPath(web.Root + "docs/old/x.htm"));
				Assert.False(robots.SpiderPath(web.Root + "a.htm"));
				Assert.False(robots.SpiderPath(web.Root + "g/x.png"));
				Assert.True(new RobotTextFile("http://127.0.0.1:" + Ui.FreePort() + "/").SpiderPath(web.Root + "private/x.htm"));
			}
		}
	}
}

/*
 * Arranges sitemap entries into a folder tree built from their URLs. Add takes each entry's path
 * relative to this folder's URL: a path containing a slash is passed to a child folder, created on
 * first use, and anything else is stored here. Once a real folder reaches the options'
 * VirtualFolderCount limit, its files move into virtual folders that share its URL, each holding a
 * sorted run of at most that many entries. The Remove methods shift entries back so that earlier
 * virtual folders stay full. Counts and indexers walk the tree recursively, CreateTreeNode mirrors
 * it as WinForms tree nodes, and ResetVirtualFolders re-applies the limit and reports each
 * re-added file through VirtualFileReset.
 */
#region Using Directives

using System;
using System.Web;
using System.Collections;
using System.Windows.Forms;

#endregion

namespace Norsavo.RapidSitemaps
{
	public class MapFileCollection : System.Collections.CollectionBase, IComparer
	{
		#region Privates

		private MapFileCollection c_parent;
		private string c_url;
		private string c_displayname;
		/// <summary>
		/// Holds both real and virtual child folders; c_virtualfolders lists the virtual ones again
		/// in fill order.
		/// </summary>
		private ArrayList c_folders = new ArrayList();
		private ArrayList c_virtualfolders = new ArrayList();
		/// <summary>
		/// Set when this folder overflows the limit; from then on, files with no subpath go to
		/// virtual folders instead of this folder's own list.
		/// </summary>
		private bool c_hasvirtualfolders = false;
		private bool c_isvirtualfolder = false;
		private bool c_isrootfolder = false;

		/// <summary>
		/// Raised for each file re-added by ResetVirtualFolders and passed up from child folders,
		/// so a handler on the root sees resets from any depth.
		/// </summary>
		public event EventHandler VirtualFileReset;

		#endregion

		#region Constructors

		public MapFileCollection(string path, string name, MapFileCollection parent)
		{
			c_url = path;
			// Trailing slashes are trimmed, so "images/" displays as "images".
			c_displayname = name.TrimEnd("\\/".ToCharArray());
			c_parent = parent;
		}

		#endregion

		#region Properties

		public string URL
		{
			get { return c_url; }
		}

		public string DisplayName
		{
			get { return c_displayname; }
		}

		public bool HasVirtualFolders
		{
			get { return c_hasvirtualfolders; }
		}

		public bool IsVirtualFolder
		{
			get { return c_isvirtualfolder; }
			set { c_isvirtualfolder = value; }
		}

		public bool IsRootFolder
		{
			get { return c_isrootfolder; }
			set { c_isrootfolder = value; }
		}

		public ArrayList Folders
		{
			get { return c_folders; }
		}

		public MapFileCollection Parent
		{
			get { return c_parent; }
		}

		#endregion

		#region Methods

		public int Add(MapFile map)
		{
			return Add(map, true);
		}

		/// <summary>
		/// Returns the index in this folder's own list, or -1 when the map went to a child, was
		/// merged with an existing entry, lay outside this folder's URL, or was null.
		/// </summary>
		public int Add(MapFile map, bool uselatestdate)
		{
			int result = -1;
			if (map != null)
			{
				bool blnAdd = false;

				if (map.Url.StartsWith(c_url))
				{
					string relurl = map.Url.Remove(0, c_url.Length);

					// Query and fragment are cut off first, so "page?x=a/b" is not taken for a
					// subfolder.
					if (relurl.IndexOfAny("?#".ToCharArray()) > -1)
						relurl = relurl.Substring(0, relurl.IndexOfAny("?#".ToCharArray()));

					if (relurl.IndexOfAny("\\/".ToCharArray()) > -1)
					{
						// The subpath keeps its slash: "img/logo.png" gives "img/" and a child URL
						// of c_url + "img/".
						string subpath = relurl.Substring(0, relurl.IndexOfAny("\\/".ToCharArray()) + 1);
						string subvirtualpath = c_url + subpath;
						bool blnNewFolder = true;

						foreach (MapFileCollection sub in c_folders)
						{
							if (sub.URL == subvirtualpath)
							{
								sub.Add(map, uselatestdate);
								blnNewFolder = false;
								break;
							}
						}

						if (blnNewFolder)
						{
							// The display name is URL-decoded, so "my%20docs/" shows as "my docs".
							MapFileCollection sub = new MapFileCollection(subvirtualpath, HttpUtility.UrlDecode(subpath), this);
							sub.VirtualFileReset += new EventHandler(fold_VirtualFileReset);
							c_folders.Add(sub);
							sub.Add(map, uselatestdate);
						}
					}
					else if (c_hasvirtualfolders)
					{
						// An address with an empty file name, such as the folder's own URL with a
						// query, stays in this folder's own list.
						if (System.IO.Path.GetFileName(map.Uri.AbsolutePath) == "")
							blnAdd = true;
						else
						{
							bool blnFilled = false;

							// Virtual folders are filled in order. When a full folder's last entry
							// sorts after the new map, they swap and the displaced entry moves on
							// to the next folder, so the folders stay in sequence. A folder that
							// holds the address already takes the map, so it is merged, not kept
							// twice.
							foreach (MapFileCollection fold in c_virtualfolders)
							{
								if (fold.Count < MainForm.Options.VirtualFolderCount || fold.Contains(map.Url) != null)
								{
									fold.Add(map, uselatestdate);
									blnFilled = true;
									break;
								}
								else
								{
									MapFile lastfile = fold[fold.Count-1];

									if (string.Compare(lastfile.Url, map.Url) > 0)
									{
										fold.Remove(lastfile);
										fold.Add(map);
										map = lastfile;
									}
								}
							}

							if (!blnFilled)
							{
								// The new folder shares this URL. Its placeholder name is replaced
								// on its first Add, because IsVirtualFolder is set before that
								// call.
								MapFileCollection newfolder = new MapFileCollection(c_url, "_vf_aaa-zzz", this);
								newfolder.IsVirtualFolder = true;
								c_folders.Add(newfolder);
								c_virtualfolders.Add(newfolder);
								newfolder.Add(map);
							}
						}
					}
					else if (Count >= MainForm.Options.VirtualFolderCount && !c_isvirtualfolder)
					{
						c_hasvirtualfolders = true;

						ArrayList temp = new ArrayList();
						foreach (MapFile mapfil in List)
							temp.Add(mapfil);

						List.Clear();
						AddRange(temp);
						Add(map);
					}
					else
						blnAdd = true;
				}

				if (blnAdd)
				{
					// Duplicate URLs are not stored twice; with uselatestdate, the stored entry
					// takes the later LastUpdated.
					foreach (MapFile mapfil in List)
					{
						if (mapfil.Url == map.Url)
						{
							blnAdd = false;

							if (uselatestdate &&
								mapfil.LastUpdated.CompareTo(map.LastUpdated) < 0)
							{
								mapfil.LastUpdated = map.LastUpdated;
							}
							break;
						}
					}
				}

				if (blnAdd)
				{
					result = List.Add(map);
					// Sorting after each add keeps the list in URL order, which the swap above
					// relies on when it reads the last entry.
					Sort();

					if (c_isvirtualfolder)
					{
						// With first ".../apple.html" and last ".../zebra.html", the name becomes
						// "_vf_app - zeb".
						MapFile first = this[0];
						MapFile last = this[Count - 1];

						// The name is built from up to three characters of the first and last
						// file names; a shorter name is used whole.
						c_displayname = "_vf_" + FirstChars(System.IO.Path.GetFileNameWithoutExtension(first.Uri.AbsolutePath)) + " - " + FirstChars(System.IO.Path.GetFileNameWithoutExtension(last.Uri.AbsolutePath));
					}
				}
			}

			return result;
		}

		public void AddRange(ICollection collection)
		{
			AddRange(collection, true);
		}

		public void AddRange(ICollection collection, bool uselatestdate)
		{
			if (collection != null)
			{
				foreach (MapFile map in collection)
					Add(map, uselatestdate);
			}
		}

		/// <summary>
		/// A map not held directly is searched for in the virtual folders. After it is removed,
		/// each later folder hands its first entry to the previous one, so only the last folder is
		/// ever short.
		/// </summary>
		public void Remove(MapFile map)
		{
			if (List.Contains(map))
			{
				List.Remove(map);

				if (c_isvirtualfolder && List.Count > 0)
				{
					MapFile first = this[0];
					MapFile last = this[Count - 1];

					c_displayname = "_vf_" + FirstChars(System.IO.Path.GetFileNameWithoutExtension(first.Uri.AbsolutePath)) + " - " + FirstChars(System.IO.Path.GetFileNameWithoutExtension(last.Uri.AbsolutePath));
				}
			}
			else if (c_hasvirtualfolders)
			{
				MapFileCollection prev = null;
				bool blnRemove = false;

				foreach (MapFileCollection fold in c_virtualfolders)
				{
					if (prev == null)
					{
						if (fold.Contains(map))
						{
							prev = fold;
							fold.Remove(map);

							// Marks that a folder was emptied; the folder dropped at the end is
							// prev, the last folder the shift reached.
							if (fold.Count == 0)
								blnRemove = true;
						}
					}
					else if (fold.Count > 0)
					{
						MapFile tempmap = fold[0];
						fold.Remove(tempmap);
						prev.Add(tempmap);
						prev = fold;

						if (fold.Count == 0)
							blnRemove = true;
					}
				}

				if (blnRemove)
				{
					c_virtualfolders.Remove(prev);
					c_folders.Remove(prev);
				}
			}
		}

		/// <summary>
		/// Works like Remove(MapFile) but finds the entry by exact, case-sensitive URL.
		/// </summary>
		public void Remove(string url)
		{
			MapFile map = Contains(url);

			if (map != null)
			{
				List.Remove(map);

				if (c_isvirtualfolder && List.Count > 0)
				{
					MapFile first = this[0];
					MapFile last = this[Count - 1];

					c_displayname = "_vf_" + FirstChars(System.IO.Path.GetFileNameWithoutExtension(first.Uri.AbsolutePath)) + " - " + FirstChars(System.IO.Path.GetFileNameWithoutExtension(last.Uri.AbsolutePath));
				}
			}
			else if (c_hasvirtualfolders)
			{
				MapFileCollection prev = null;
				bool blnRemove = false;

				foreach (MapFileCollection fold in c_virtualfolders)
				{
					if (prev == null)
					{
						map = fold.Contains(url);

						if (map != null)
						{
							prev = fold;
							fold.Remove(map);

							if (fold.Count == 0)
								blnRemove = true;
						}
					}
					else if (fold.Count > 0)
					{
						MapFile tempmap = fold[0];
						fold.Remove(tempmap);
						prev.Add(tempmap);
						prev = fold;

						if (fold.Count == 0)
							blnRemove = true;
					}
				}

				if (blnRemove)
				{
					c_virtualfolders.Remove(prev);
					c_folders.Remove(prev);
				}
			}
		}

		/// <summary>
		/// Includes virtual folders, since they sit in c_folders too.
		/// </summary>
		public int CountAll
		{
			get
			{
				int result = List.Count;

				foreach (MapFileCollection sub in c_folders)
					result += sub.CountAll;

				return result;
			}
		}

		/// <summary>
		/// Counts real folders only: virtual ones are subtracted and not descended into.
		/// </summary>
		public int FolderCount
		{
			get
			{
				int result = c_folders.Count - c_virtualfolders.Count;

				foreach (MapFileCollection sub in c_folders)
				{
					if (!sub.IsVirtualFolder)
						result += sub.FolderCount;
				}

				return result;
			}
		}

		public int VirtualFileCount
		{
			get
			{
				int result = 0;

				foreach (MapFileCollection fold in c_virtualfolders)
					result += fold.Count;

				foreach (MapFileCollection sub in c_folders)
					result += sub.VirtualFileCount;

				return result;
			}
		}

		public bool Contains(MapFile map)
		{
			return List.Contains(map);
		}

		/// <summary>
		/// Searches only this folder's own list, using an exact, case-sensitive match.
		/// </summary>
		public MapFile Contains(string url)
		{
			foreach (MapFile map in List)
			{
				if (map.Url == url)
					return map;
			}
			return null;
		}

		/// <summary>
		/// Treats the tree as one flat list: own files first, then each child's whole subtree in
		/// c_folders order. With 2 own files and a first child holding 3, index 4 becomes 2 and
		/// returns that child's [2]. A negative or out-of-range index yields null.
		/// </summary>
		public MapFile this[int index]
		{
			get
			{
				if (index >= 0 && List.Count > index)
				{
					return (MapFile)List[index];
				}
				else
				{
					if (index >= 0)
					{
						index -= List.Count;

						foreach (MapFileCollection sub in c_folders)
						{
							if (sub.CountAll > index)
							{
								return sub[index];
							}
							else
							{
								index -= sub.CountAll;
							}
						}
					}
					return null;
				}
			}
		}

		/// <summary>
		/// Matches case-insensitively and searches depth-first, this folder's own files before its
		/// children.
		/// </summary>
		public MapFile this[string url]
		{
			get
			{
				foreach (MapFile map in List)
				{
					if (map.Url.ToLower() == url.ToLower())
						return map;
				}

				foreach (MapFileCollection sub in c_folders)
				{
					MapFile res = sub[url];
					if (res != null)
						return res;
				}
				return null;
			}
		}

		public void Sort()
		{
			InnerList.Sort(this);
		}

		/// <summary>
		/// Orders children by display name, ignoring case. This also changes which entry a given
		/// number in the flat indexer returns.
		/// </summary>
		public void SortFolders()
		{
			c_folders.Sort(this);
		}

		/// <summary>
		/// The root gets image 0 and virtual folders images 3 and 4; other folders keep the
		/// default. Tag links each node back to its collection.
		/// </summary>
		public TreeNode CreateTreeNode()
		{
			TreeNode node = new TreeNode(c_displayname);

			if (c_isrootfolder)
			{
				node.ImageIndex = 0;
				node.SelectedImageIndex = 0;
			}
			else if (c_isvirtualfolder)
			{
				node.ImageIndex = 3;
				node.SelectedImageIndex = 4;
			}

			node.Tag = this;
			SortFolders();

			foreach (MapFileCollection fold in c_folders)
			{
				node.Nodes.Add(fold.CreateTreeNode());
			}

			return node;
		}

		/// <summary>
		/// Rebuilds virtual folders after the limit changes. Each file is re-added through Add,
		/// which recreates virtual folders as needed, and then announced by VirtualFileReset. Real
		/// child folders are then reset recursively.
		/// </summary>
		public void ResetVirtualFolders()
		{
			if (c_hasvirtualfolders)
			{
				ArrayList temp = new ArrayList();

				foreach (MapFileCollection folder in c_virtualfolders)
				{
					foreach (MapFile file in folder)
						temp.Add(file);

					c_folders.Remove(folder);
				}

				c_virtualfolders.Clear();

				// With the limit at 100 and exactly 100 files gathered, virtual mode is switched
				// off and all the files return to this folder's own list.
				if (temp.Count <= MainForm.Options.VirtualFolderCount)
					c_hasvirtualfolders = false;

				foreach (MapFile file in temp)
				{
					Add(file);
					if (VirtualFileReset != null)
						VirtualFileReset(file, null);
				}
			}
			else if (Count > MainForm.Options.VirtualFolderCount)
			{
				c_hasvirtualfolders = true;

				ArrayList temp = new ArrayList();
				foreach (MapFile mapfil in List)
					temp.Add(mapfil);

				List.Clear();
				foreach (MapFile file in temp)
				{
					Add(file);
					if (VirtualFileReset != null)
						VirtualFileReset(file, null);
				}
			}

			foreach (MapFileCollection folder in c_folders)
			{
				if (!folder.IsVirtualFolder)
					folder.ResetVirtualFolders();
			}
		}

		public void Rename(string newname)
		{
			string oldurl = c_url;

			// A virtual folder keeps its parent's URL. A real folder's URL is the parent's URL
			// plus the new name, each space written as %20, with a trailing slash added if missing.
			c_url = c_parent.URL + (c_isvirtualfolder ? "" : newname.Replace(" ", "%20") + (newname.EndsWith("/") || newname.EndsWith("\\") ? "" : "/"));
			c_displayname = newname.TrimEnd("\\/".ToCharArray());

			// Every occurrence of the old folder URL in each file's address is replaced with the
			// new one.
			foreach (MapFile mapfil in List)
				mapfil.UpdateUrl( mapfil.Url.Replace(oldurl, c_url) );

			// Each child is renamed with its own address segment, kept as it is encoded, so its URL
			// is rebuilt from this folder's new URL; its name stays.
			foreach (MapFileCollection folder in c_folders)
			{
				string name = folder.DisplayName;
				folder.Rename(folder.URL.Substring(oldurl.Length));
				folder.c_displayname = name;
			}
		}

		/// <summary>
		/// Files compare by URL and folders by display name, both ignoring case; mixed types count
		/// as equal.
		/// </summary>
		public int Compare(object x, object y)
		{
			if (x is MapFile && y is MapFile)
			{
				return string.Compare(((MapFile)x).Url, ((MapFile)y).Url, true);
			}
			else if (x is MapFileCollection && y is MapFileCollection)
			{
				return string.Compare(((MapFileCollection)x).DisplayName, ((MapFileCollection)y).DisplayName, true);
			}

			return 0;
		}

		/// <summary>
		/// "index" gives "ind"; "ab" is returned whole.
		/// </summary>
		private static string FirstChars(string name)
		{
			return name.Substring(0, Math.Min(3, name.Length));
		}

		#endregion

		private void fold_VirtualFileReset(object sender, EventArgs e)
		{
			if (VirtualFileReset != null)
				VirtualFileReset(sender, e);
		}
	}
}

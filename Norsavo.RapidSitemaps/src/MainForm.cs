/*
 * Main window of a sitemap editor. The folder tree on the left holds a hierarchy of
 * MapFileCollection objects, with each node's Tag pointing to its collection. The list on the
 * right shows the MapFile entries of the selected folder, with their priority, last-updated date
 * and change frequency. Menu items, context-menu items and toolbar buttons all run the same
 * handler methods. Static fields hold the current sitemap root, the base site and URI, the output
 * folders and the shared Options and Filters, and internal static properties expose them to other
 * dialogs. A sitemap must be created or opened first: EnableUI builds the root collection and
 * enables the controls, and the import and edit handlers then change the collections and rebuild
 * the tree through PopulateLists, while c_justsaved decides whether closing offers a save.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Web;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Norsavo.RapidSitemaps;

namespace Norsavo.RapidSitemaps
{
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TreeView trvFolders;
		private System.Windows.Forms.ListView lstFiles;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.MainMenu mnuMain;
		private System.Windows.Forms.ToolBar tlbButtons;
		private System.Windows.Forms.ImageList imlToolbar;
		private System.Windows.Forms.ImageList imlFileState;
		private System.Windows.Forms.ColumnHeader clmFileName;
		private System.Windows.Forms.ColumnHeader clmPriority;
		private System.Windows.Forms.ColumnHeader clmLastUpdated;
		private System.Windows.Forms.StatusBar stbStatus;
		private System.Windows.Forms.ColumnHeader clmFrequency;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.ToolBarButton tbbNew;
		private System.Windows.Forms.ToolBarButton tbbOpen;
		private System.Windows.Forms.ToolBarButton tbbSave;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton tbbSpiderSite;
		private System.Windows.Forms.ToolBarButton tbbImportFiles;
		private System.Windows.Forms.ToolBarButton tbbSpiderFiles;
		private System.Windows.Forms.MenuItem mnuFile;
		private System.Windows.Forms.MenuItem mnuFileNew;
		private System.Windows.Forms.MenuItem mnuFileOpen;
		private System.Windows.Forms.MenuItem mnuFileSave;
		private System.Windows.Forms.MenuItem mnuFileClose;
		private System.Windows.Forms.MenuItem mnuImport;
		private System.Windows.Forms.MenuItem mnuImportSpiderSite;
		private System.Windows.Forms.MenuItem mnuImportSpiderFiles;
		private System.Windows.Forms.MenuItem mnuImportFiles;
		private System.Windows.Forms.MenuItem menuItem13;
		private System.Windows.Forms.MenuItem mnuFileOptions;
		private System.Windows.Forms.MenuItem mnuHelp;
		private System.Windows.Forms.MenuItem mnuHelpPK;
		private System.Windows.Forms.MenuItem mnuHelpHelp;
		private System.Windows.Forms.MenuItem mnuHelpAbout;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.ToolBarButton tbbSpiderLocal;
		private System.Windows.Forms.MenuItem mnuImportSpiderLocal;
		private System.Windows.Forms.MenuItem mnuManage;
		private System.Windows.Forms.MenuItem mnuManageEditFolder;
		private System.Windows.Forms.MenuItem mnuManageDeleteFolder;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem mnuManageEditFile;
		private System.Windows.Forms.MenuItem mnuManageDeleteFile;
		private System.Windows.Forms.ToolBarButton toolBarButton2;
		private System.Windows.Forms.ToolBarButton tbbEditFolder;
		private System.Windows.Forms.ToolBarButton tbbDeleteFolder;
		private System.Windows.Forms.ToolBarButton toolBarButton3;
		private System.Windows.Forms.ToolBarButton tbbEditFile;
		private System.Windows.Forms.ToolBarButton tbbDeleteFile;
		private System.Windows.Forms.ContextMenu mnuFolder;
		private System.Windows.Forms.ContextMenu mnuFiles;
		private System.Windows.Forms.MenuItem mnuFolderAdd;
		private System.Windows.Forms.MenuItem mnuFolderEdit;
		private System.Windows.Forms.MenuItem mnuFolderDelete;
		private System.Windows.Forms.MenuItem mnuFilesAdd;
		private System.Windows.Forms.MenuItem mnuFilesEdit;
		private System.Windows.Forms.MenuItem mnuFilesRename;
		private System.Windows.Forms.MenuItem mnuFilesDelete;
		private System.Windows.Forms.MenuItem mnuManageAddFolder;
		private System.Windows.Forms.MenuItem mnuManageAddFile;
		private System.Windows.Forms.ToolBarButton tbbAddFolder;
		private System.Windows.Forms.ToolBarButton tbbAddFile;
		private System.Windows.Forms.Panel pnlBaseSite;
		private System.Windows.Forms.Label lblBaseSite;
		private System.Windows.Forms.Label lblBaseSiteName;
		private System.Windows.Forms.StatusBarPanel sbpStatus;
		private System.Windows.Forms.StatusBarPanel sbpFiles;
		private System.Windows.Forms.StatusBarPanel sbpFolders;
		private System.Windows.Forms.ImageList imlTreeview;
		private System.Windows.Forms.SaveFileDialog dlgSaveFile;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem mnuFilesCopy;
		private System.Windows.Forms.MenuItem mnuFilesPaste;
		private System.Windows.Forms.MenuItem mnuFileNotify;
		private System.Windows.Forms.MenuItem mnuFileUpload;
		private System.Windows.Forms.ToolBarButton toolBarButton4;
		private System.Windows.Forms.ToolBarButton tbbNotify;
		private System.Windows.Forms.ToolBarButton tbbUpload;
		private System.Windows.Forms.MenuItem mnuHelpBuy;
		private System.Windows.Forms.MenuItem mnuHelpVisit;
		private System.Windows.Forms.ToolBarButton toolBarButton5;
		private System.Windows.Forms.ToolBarButton tbbBuyNow;
		private System.Windows.Forms.ToolBarButton tbbEnterKey;
		private System.Windows.Forms.ToolBarButton toolBarButton6;
		private System.Windows.Forms.MenuItem mnuFileFilters;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Entry whose attributes were last copied. Paste copies its LastUpdated, Priority and
		/// ChangeFrequency onto each selected entry. It stays null until the first copy, which
		/// keeps Paste disabled.
		/// </summary>
		private MapFile c_clipboard = null;
		/// <summary>
		/// Folder node that the folder commands act on. It is set on every tree selection and when
		/// the folder context menu opens, so toolbar, main-menu and context-menu commands all
		/// target the same node.
		/// </summary>
		private TreeNode c_lastclickednode = null;

		/// <summary>
		/// Output locations taken from the save dialog. The two base folders are also set to the
		/// local import folder if they are still null.
		/// </summary>
		private static string c_googlebasefolder;
		private static string c_googlesitemapfile;
		private static string[] c_googlefiles;
		private static string c_yahoobasefolder;
		private static string c_yahoofile;
		/// <summary>
		/// Site root chosen in the New or Open dialog. EnableUI uses it as the root collection's
		/// URL and name, and as the URL of the first entry.
		/// </summary>
		private static string c_basesite;
		private static Uri c_baseuri;
		/// <summary>
		/// Local folder from the last successful Spider Files or Import Files run.
		/// </summary>
		private static string c_basefolder;

		/// <summary>
		/// Root of the loaded sitemap. It stays null until New or Open succeeds, so UpdateStatus
		/// and PopulateLists must not run before then.
		/// </summary>
		private static MapFileCollection c_mapfiles = null;
		internal static MapFileCollection MapFiles
		{
			get { return c_mapfiles; }
		}
	
		/// <summary>
		/// Single filter set shared by the whole program. The constructor may load it from a file,
		/// and the Filters menu item edits it.
		/// </summary>
		private static Filters c_filters = new Filters();
		internal static Filters Filters
		{
			get { return c_filters; }
		}

		private static Options c_options = new Options();
		internal static Options Options
		{
			get { return c_options; }
		}

		/// <summary>
		/// Starts true and becomes false only when the license check passes, either in the
		/// constructor or after a product key is entered.
		/// </summary>
		private static bool c_intrial = true;
		internal static bool InTrial
		{
			get { return c_intrial; }
		}

		internal static string BaseSite
		{
			get { return c_basesite; }
		}

		internal static Uri BaseUri
		{
			get { return c_baseuri; }
		}

		internal static string BaseFolder
		{
			get { return c_basefolder; }
		}

		internal static string GoogleBaseFolder
		{
			get { return c_googlebasefolder; }
		}
		internal static string YahooBaseFolder
		{
			get { return c_yahoobasefolder; }
		}
		internal static string GoogleFile
		{
			get { return c_googlesitemapfile; }
		}
		internal static string YahooFile
		{
			get { return c_yahoofile; }
		}
		internal static string[] GoogleFiles
		{
			get { return c_googlefiles; }
		}

		/// <summary>
		/// Passes a null path, so no filter file is loaded at startup.
		/// </summary>
		public MainForm() : this(null)
		{
		}
		/// <summary>
		/// Each extension ends with a comma, so looking up ext + "," matches whole extensions only.
		/// For example, ".jpeg," is found in ".jpg,.jpeg," but ".jp," is not.
		/// </summary>
		private const string WORDEXTENSIONS = ".doc,.rtf,";
		private const string EXCELEXTENSIONS = ".xls,.csv,";
		private const string PDFEXTENSIONS = ".pdf,";
		private const string JPGEXTENSIONS = ".jpg,.jpeg,";
		private const string PNGEXTENSIONS = ".png,";
		private const string BMPEXTENSIONS = ".bmp,";
		private const string TEXTEXTENSIONS = ".txt,.text,";

		/// <summary>
		/// Starts true, so closing before any change skips the save prompt and never reads the
		/// still-null root. Edits and rebuilds set it to false, and a confirmed save sets it back
		/// to true.
		/// </summary>
		private bool c_justsaved = true;

		/// <summary>
		/// Optional path is a filter file to load, normally the first command-line argument.
		/// </summary>
		public MainForm(string path)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();


			// With a valid license, the purchase and key-entry commands are hidden, the visit item
			// is shown and the trial marker is dropped from the title.
			if (Options.Registry.CheckLicense())
			{
				c_intrial = false;

				mnuHelpPK.Visible = false;
				mnuHelpBuy.Visible = false;
				mnuHelpVisit.Visible = true;

				tbbBuyNow.Visible = false;
				tbbEnterKey.Visible = false;

				this.Text = "Rapid Sitemaps";
			}

			// The extension comparison is exact and case-sensitive, so a name ending ".RSF" is not
			// loaded. A missing file is ignored without a message.
			if (path != null
				&& File.Exists(path)
				&& Path.GetExtension(path) == ".rsf")
			{
				Filters.LoadFilter(path);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed disposal releases the designer's component container. The base class
			// always gets its Dispose call.
			if( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Forms stuff

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.trvFolders = new System.Windows.Forms.TreeView();
			this.mnuFolder = new System.Windows.Forms.ContextMenu();
			this.mnuFolderAdd = new System.Windows.Forms.MenuItem();
			this.mnuFolderEdit = new System.Windows.Forms.MenuItem();
			this.mnuFolderDelete = new System.Windows.Forms.MenuItem();
			this.imlTreeview = new System.Windows.Forms.ImageList(this.components);
			this.lstFiles = new System.Windows.Forms.ListView();
			this.clmFileName = new System.Windows.Forms.ColumnHeader();
			this.clmPriority = new System.Windows.Forms.ColumnHeader();
			this.clmLastUpdated = new System.Windows.Forms.ColumnHeader();
			this.clmFrequency = new System.Windows.Forms.ColumnHeader();
			this.mnuFiles = new System.Windows.Forms.ContextMenu();
			this.mnuFilesAdd = new System.Windows.Forms.MenuItem();
			this.mnuFilesEdit = new System.Windows.Forms.MenuItem();
			this.mnuFilesRename = new System.Windows.Forms.MenuItem();
			this.mnuFilesDelete = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.mnuFilesCopy = new System.Windows.Forms.MenuItem();
			this.mnuFilesPaste = new System.Windows.Forms.MenuItem();
			this.imlFileState = new System.Windows.Forms.ImageList(this.components);
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.stbStatus = new System.Windows.Forms.StatusBar();
			this.sbpStatus = new System.Windows.Forms.StatusBarPanel();
			this.sbpFiles = new System.Windows.Forms.StatusBarPanel();
			this.sbpFolders = new System.Windows.Forms.StatusBarPanel();
			this.mnuMain = new System.Windows.Forms.MainMenu();
			this.mnuFile = new System.Windows.Forms.MenuItem();
			this.mnuFileNew = new System.Windows.Forms.MenuItem();
			this.mnuFileOpen = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.mnuFileSave = new System.Windows.Forms.MenuItem();
			this.mnuFileUpload = new System.Windows.Forms.MenuItem();
			this.mnuFileNotify = new System.Windows.Forms.MenuItem();
			this.menuItem13 = new System.Windows.Forms.MenuItem();
			this.mnuFileOptions = new System.Windows.Forms.MenuItem();
			this.mnuFileFilters = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.mnuFileClose = new System.Windows.Forms.MenuItem();
			this.mnuImport = new System.Windows.Forms.MenuItem();
			this.mnuImportSpiderSite = new System.Windows.Forms.MenuItem();
			this.mnuImportSpiderLocal = new System.Windows.Forms.MenuItem();
			this.mnuImportSpiderFiles = new System.Windows.Forms.MenuItem();
			this.mnuImportFiles = new System.Windows.Forms.MenuItem();
			this.mnuManage = new System.Windows.Forms.MenuItem();
			this.mnuManageAddFolder = new System.Windows.Forms.MenuItem();
			this.mnuManageEditFolder = new System.Windows.Forms.MenuItem();
			this.mnuManageDeleteFolder = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.mnuManageAddFile = new System.Windows.Forms.MenuItem();
			this.mnuManageEditFile = new System.Windows.Forms.MenuItem();
			this.mnuManageDeleteFile = new System.Windows.Forms.MenuItem();
			this.mnuHelp = new System.Windows.Forms.MenuItem();
			this.mnuHelpHelp = new System.Windows.Forms.MenuItem();
			this.mnuHelpAbout = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.mnuHelpPK = new System.Windows.Forms.MenuItem();
			this.mnuHelpBuy = new System.Windows.Forms.MenuItem();
			this.mnuHelpVisit = new System.Windows.Forms.MenuItem();
			this.tlbButtons = new System.Windows.Forms.ToolBar();
			this.tbbNew = new System.Windows.Forms.ToolBarButton();
			this.tbbOpen = new System.Windows.Forms.ToolBarButton();
			this.tbbSave = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.tbbSpiderSite = new System.Windows.Forms.ToolBarButton();
			this.tbbSpiderLocal = new System.Windows.Forms.ToolBarButton();
			this.tbbSpiderFiles = new System.Windows.Forms.ToolBarButton();
			this.tbbImportFiles = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
			this.tbbAddFolder = new System.Windows.Forms.ToolBarButton();
			this.tbbEditFolder = new System.Windows.Forms.ToolBarButton();
			this.tbbDeleteFolder = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton3 = new System.Windows.Forms.ToolBarButton();
			this.tbbAddFile = new System.Windows.Forms.ToolBarButton();
			this.tbbEditFile = new System.Windows.Forms.ToolBarButton();
			this.tbbDeleteFile = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton4 = new System.Windows.Forms.ToolBarButton();
			this.tbbUpload = new System.Windows.Forms.ToolBarButton();
			this.tbbNotify = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton5 = new System.Windows.Forms.ToolBarButton();
			this.tbbBuyNow = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton6 = new System.Windows.Forms.ToolBarButton();
			this.tbbEnterKey = new System.Windows.Forms.ToolBarButton();
			this.imlToolbar = new System.Windows.Forms.ImageList(this.components);
			this.pnlBaseSite = new System.Windows.Forms.Panel();
			this.lblBaseSiteName = new System.Windows.Forms.Label();
			this.lblBaseSite = new System.Windows.Forms.Label();
			this.dlgSaveFile = new System.Windows.Forms.SaveFileDialog();
			((System.ComponentModel.ISupportInitialize)(this.sbpStatus)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpFiles)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpFolders)).BeginInit();
			this.pnlBaseSite.SuspendLayout();
			this.SuspendLayout();
			// 
			// trvFolders
			// 
			this.trvFolders.ContextMenu = this.mnuFolder;
			this.trvFolders.Dock = System.Windows.Forms.DockStyle.Left;
			this.trvFolders.Enabled = false;
			this.trvFolders.HideSelection = false;
			this.trvFolders.ImageIndex = 1;
			this.trvFolders.ImageList = this.imlTreeview;
			this.trvFolders.LabelEdit = true;
			this.trvFolders.Location = new System.Drawing.Point(0, 56);
			this.trvFolders.Name = "trvFolders";
			this.trvFolders.PathSeparator = "/";
			this.trvFolders.SelectedImageIndex = 2;
			this.trvFolders.Size = new System.Drawing.Size(232, 442);
			this.trvFolders.TabIndex = 0;
			this.trvFolders.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.trvFolders_AfterSelect);
			this.trvFolders.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.trvFolders_AfterLabelEdit);
			this.trvFolders.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.trvFolders_BeforeLabelEdit);
			// 
			// mnuFolder
			// 
			this.mnuFolder.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mnuFolderAdd,
																					  this.mnuFolderEdit,
																					  this.mnuFolderDelete});
			this.mnuFolder.Popup += new System.EventHandler(this.mnuFolder_Popup);
			// 
			// mnuFolderAdd
			// 
			this.mnuFolderAdd.Index = 0;
			this.mnuFolderAdd.Text = "&Add New Folder";
			this.mnuFolderAdd.Click += new System.EventHandler(this.mnuFolderAdd_Click);
			// 
			// mnuFolderEdit
			// 
			this.mnuFolderEdit.Index = 1;
			this.mnuFolderEdit.Text = "&Edit all files in Folder and Subfolders";
			this.mnuFolderEdit.Click += new System.EventHandler(this.mnuFolderEdit_Click);
			// 
			// mnuFolderDelete
			// 
			this.mnuFolderDelete.Index = 2;
			this.mnuFolderDelete.Text = "&Delete Folder and Subfolders";
			this.mnuFolderDelete.Click += new System.EventHandler(this.mnuFolderDelete_Click);
			// 
			// imlTreeview
			// 
			this.imlTreeview.ImageSize = new System.Drawing.Size(16, 16);
			this.imlTreeview.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlTreeview.ImageStream")));
			this.imlTreeview.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// lstFiles
			// 
			this.lstFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					   this.clmFileName,
																					   this.clmPriority,
																					   this.clmLastUpdated,
																					   this.clmFrequency});
			this.lstFiles.ContextMenu = this.mnuFiles;
			this.lstFiles.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstFiles.Enabled = false;
			this.lstFiles.HideSelection = false;
			this.lstFiles.LabelEdit = true;
			this.lstFiles.Location = new System.Drawing.Point(232, 56);
			this.lstFiles.Name = "lstFiles";
			this.lstFiles.Size = new System.Drawing.Size(532, 442);
			this.lstFiles.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lstFiles.StateImageList = this.imlFileState;
			this.lstFiles.TabIndex = 1;
			this.lstFiles.View = System.Windows.Forms.View.Details;
			this.lstFiles.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.lstFiles_AfterLabelEdit);
			this.lstFiles.SelectedIndexChanged += new System.EventHandler(this.lstFiles_SelectedIndexChanged);
			// 
			// clmFileName
			// 
			this.clmFileName.Text = "File Name";
			this.clmFileName.Width = 247;
			// 
			// clmPriority
			// 
			this.clmPriority.Text = "Priority";
			this.clmPriority.Width = 47;
			// 
			// clmLastUpdated
			// 
			this.clmLastUpdated.Text = "Last Updated";
			this.clmLastUpdated.Width = 154;
			// 
			// clmFrequency
			// 
			this.clmFrequency.Text = "Change";
			// 
			// mnuFiles
			// 
			this.mnuFiles.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.mnuFilesAdd,
																					 this.mnuFilesEdit,
																					 this.mnuFilesRename,
																					 this.mnuFilesDelete,
																					 this.menuItem2,
																					 this.mnuFilesCopy,
																					 this.mnuFilesPaste});
			this.mnuFiles.Popup += new System.EventHandler(this.mnuFiles_Popup);
			// 
			// mnuFilesAdd
			// 
			this.mnuFilesAdd.Index = 0;
			this.mnuFilesAdd.Text = "&Add New File";
			this.mnuFilesAdd.Click += new System.EventHandler(this.mnuFilesAdd_Click);
			// 
			// mnuFilesEdit
			// 
			this.mnuFilesEdit.Index = 1;
			this.mnuFilesEdit.Text = "&Edit Selected Files";
			this.mnuFilesEdit.Click += new System.EventHandler(this.mnuFilesEdit_Click);
			// 
			// mnuFilesRename
			// 
			this.mnuFilesRename.Index = 2;
			this.mnuFilesRename.Text = "&Rename File";
			this.mnuFilesRename.Click += new System.EventHandler(this.mnuFilesRename_Click);
			// 
			// mnuFilesDelete
			// 
			this.mnuFilesDelete.Index = 3;
			this.mnuFilesDelete.Text = "&Delete Selected Files";
			this.mnuFilesDelete.Click += new System.EventHandler(this.mnuFilesDelete_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 4;
			this.menuItem2.Text = "-";
			// 
			// mnuFilesCopy
			// 
			this.mnuFilesCopy.Index = 5;
			this.mnuFilesCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this.mnuFilesCopy.Text = "&Copy Attributes";
			this.mnuFilesCopy.Click += new System.EventHandler(this.mnuFilesCopy_Click);
			// 
			// mnuFilesPaste
			// 
			this.mnuFilesPaste.Index = 6;
			this.mnuFilesPaste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
			this.mnuFilesPaste.Text = "&Paste Attributes";
			this.mnuFilesPaste.Click += new System.EventHandler(this.mnuFilesPaste_Click);
			// 
			// imlFileState
			// 
			this.imlFileState.ImageSize = new System.Drawing.Size(16, 16);
			this.imlFileState.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlFileState.ImageStream")));
			this.imlFileState.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(232, 56);
			this.splitter1.MinExtra = 200;
			this.splitter1.MinSize = 100;
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 442);
			this.splitter1.TabIndex = 2;
			this.splitter1.TabStop = false;
			// 
			// stbStatus
			// 
			this.stbStatus.Location = new System.Drawing.Point(0, 498);
			this.stbStatus.Name = "stbStatus";
			this.stbStatus.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						 this.sbpStatus,
																						 this.sbpFiles,
																						 this.sbpFolders});
			this.stbStatus.ShowPanels = true;
			this.stbStatus.Size = new System.Drawing.Size(764, 20);
			this.stbStatus.TabIndex = 3;
			this.stbStatus.Text = "Ready";
			// 
			// sbpStatus
			// 
			this.sbpStatus.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.sbpStatus.Icon = ((System.Drawing.Icon)(resources.GetObject("sbpStatus.Icon")));
			this.sbpStatus.Text = "Ready";
			this.sbpStatus.Width = 591;
			// 
			// sbpFiles
			// 
			this.sbpFiles.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.sbpFiles.Icon = ((System.Drawing.Icon)(resources.GetObject("sbpFiles.Icon")));
			this.sbpFiles.Text = "Files: 0";
			this.sbpFiles.Width = 72;
			// 
			// sbpFolders
			// 
			this.sbpFolders.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.sbpFolders.Icon = ((System.Drawing.Icon)(resources.GetObject("sbpFolders.Icon")));
			this.sbpFolders.Text = "Folders: 0";
			this.sbpFolders.Width = 85;
			// 
			// mnuMain
			// 
			this.mnuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.mnuFile,
																					this.mnuImport,
																					this.mnuManage,
																					this.mnuHelp});
			// 
			// mnuFile
			// 
			this.mnuFile.Index = 0;
			this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.mnuFileNew,
																					this.mnuFileOpen,
																					this.menuItem4,
																					this.mnuFileSave,
																					this.mnuFileUpload,
																					this.mnuFileNotify,
																					this.menuItem13,
																					this.mnuFileOptions,
																					this.mnuFileFilters,
																					this.menuItem7,
																					this.mnuFileClose});
			this.mnuFile.Text = "&File";
			// 
			// mnuFileNew
			// 
			this.mnuFileNew.Index = 0;
			this.mnuFileNew.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
			this.mnuFileNew.Text = "&New Sitemap";
			this.mnuFileNew.Click += new System.EventHandler(this.mnuFileNew_Click);
			// 
			// mnuFileOpen
			// 
			this.mnuFileOpen.Index = 1;
			this.mnuFileOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.mnuFileOpen.Text = "&Open Sitemap";
			this.mnuFileOpen.Click += new System.EventHandler(this.mnuFileOpen_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 2;
			this.menuItem4.Text = "-";
			// 
			// mnuFileSave
			// 
			this.mnuFileSave.Enabled = false;
			this.mnuFileSave.Index = 3;
			this.mnuFileSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.mnuFileSave.Text = "&Save Sitemap";
			this.mnuFileSave.Click += new System.EventHandler(this.mnuFileSave_Click);
			// 
			// mnuFileUpload
			// 
			this.mnuFileUpload.Enabled = false;
			this.mnuFileUpload.Index = 4;
			this.mnuFileUpload.Shortcut = System.Windows.Forms.Shortcut.CtrlU;
			this.mnuFileUpload.Text = "&Upload Sitemap using FTP";
			this.mnuFileUpload.Click += new System.EventHandler(this.mnuFileUpload_Click);
			// 
			// mnuFileNotify
			// 
			this.mnuFileNotify.Enabled = false;
			this.mnuFileNotify.Index = 5;
			this.mnuFileNotify.Text = "Notify &Google";
			this.mnuFileNotify.Click += new System.EventHandler(this.mnuFileNotify_Click);
			// 
			// menuItem13
			// 
			this.menuItem13.Index = 6;
			this.menuItem13.Text = "-";
			// 
			// mnuFileOptions
			// 
			this.mnuFileOptions.Index = 7;
			this.mnuFileOptions.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftO;
			this.mnuFileOptions.Text = "Op&tions";
			this.mnuFileOptions.Click += new System.EventHandler(this.mnuFileOptions_Click);
			// 
			// mnuFileFilters
			// 
			this.mnuFileFilters.Index = 8;
			this.mnuFileFilters.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftF;
			this.mnuFileFilters.Text = "&Filters";
			this.mnuFileFilters.Click += new System.EventHandler(this.mnuFileFilters_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 9;
			this.menuItem7.Text = "-";
			// 
			// mnuFileClose
			// 
			this.mnuFileClose.Index = 10;
			this.mnuFileClose.Text = "&Close";
			this.mnuFileClose.Click += new System.EventHandler(this.mnuFileClose_Click);
			// 
			// mnuImport
			// 
			this.mnuImport.Enabled = false;
			this.mnuImport.Index = 1;
			this.mnuImport.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mnuImportSpiderSite,
																					  this.mnuImportSpiderLocal,
																					  this.mnuImportSpiderFiles,
																					  this.mnuImportFiles});
			this.mnuImport.Text = "&Import";
			// 
			// mnuImportSpiderSite
			// 
			this.mnuImportSpiderSite.Index = 0;
			this.mnuImportSpiderSite.Shortcut = System.Windows.Forms.Shortcut.F5;
			this.mnuImportSpiderSite.Text = "&Spider Live Site";
			this.mnuImportSpiderSite.Click += new System.EventHandler(this.mnuImportSpiderSite_Click);
			// 
			// mnuImportSpiderLocal
			// 
			this.mnuImportSpiderLocal.Index = 1;
			this.mnuImportSpiderLocal.Shortcut = System.Windows.Forms.Shortcut.F6;
			this.mnuImportSpiderLocal.Text = "Spider &Local Mirror Site";
			this.mnuImportSpiderLocal.Click += new System.EventHandler(this.mnuImportSpiderLocal_Click);
			// 
			// mnuImportSpiderFiles
			// 
			this.mnuImportSpiderFiles.Index = 2;
			this.mnuImportSpiderFiles.Shortcut = System.Windows.Forms.Shortcut.F7;
			this.mnuImportSpiderFiles.Text = "Spider &Files";
			this.mnuImportSpiderFiles.Click += new System.EventHandler(this.mnuImportSpiderFiles_Click);
			// 
			// mnuImportFiles
			// 
			this.mnuImportFiles.Index = 3;
			this.mnuImportFiles.Shortcut = System.Windows.Forms.Shortcut.F8;
			this.mnuImportFiles.Text = "&Import Files";
			this.mnuImportFiles.Click += new System.EventHandler(this.mnuImportFiles_Click);
			// 
			// mnuManage
			// 
			this.mnuManage.Enabled = false;
			this.mnuManage.Index = 2;
			this.mnuManage.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mnuManageAddFolder,
																					  this.mnuManageEditFolder,
																					  this.mnuManageDeleteFolder,
																					  this.menuItem5,
																					  this.mnuManageAddFile,
																					  this.mnuManageEditFile,
																					  this.mnuManageDeleteFile});
			this.mnuManage.Text = "&Manage";
			// 
			// mnuManageAddFolder
			// 
			this.mnuManageAddFolder.Index = 0;
			this.mnuManageAddFolder.Text = "&Add New Folder";
			this.mnuManageAddFolder.Click += new System.EventHandler(this.mnuManageAddFolder_Click);
			// 
			// mnuManageEditFolder
			// 
			this.mnuManageEditFolder.Enabled = false;
			this.mnuManageEditFolder.Index = 1;
			this.mnuManageEditFolder.Text = "&Edit Folder && Subfolders";
			this.mnuManageEditFolder.Click += new System.EventHandler(this.mnuManageEditFolder_Click);
			// 
			// mnuManageDeleteFolder
			// 
			this.mnuManageDeleteFolder.Enabled = false;
			this.mnuManageDeleteFolder.Index = 2;
			this.mnuManageDeleteFolder.Text = "&Delete Folder && Subfolders";
			this.mnuManageDeleteFolder.Click += new System.EventHandler(this.mnuManageDeleteFolder_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 3;
			this.menuItem5.Text = "-";
			// 
			// mnuManageAddFile
			// 
			this.mnuManageAddFile.Index = 4;
			this.mnuManageAddFile.Text = "&Add New File";
			this.mnuManageAddFile.Click += new System.EventHandler(this.mnuManageAddFile_Click);
			// 
			// mnuManageEditFile
			// 
			this.mnuManageEditFile.Enabled = false;
			this.mnuManageEditFile.Index = 5;
			this.mnuManageEditFile.Text = "&Edit Selected Files";
			this.mnuManageEditFile.Click += new System.EventHandler(this.mnuManageEditFile_Click);
			// 
			// mnuManageDeleteFile
			// 
			this.mnuManageDeleteFile.Enabled = false;
			this.mnuManageDeleteFile.Index = 6;
			this.mnuManageDeleteFile.Text = "&Delete Selected Files";
			this.mnuManageDeleteFile.Click += new System.EventHandler(this.mnuManageDeleteFile_Click);
			// 
			// mnuHelp
			// 
			this.mnuHelp.Index = 3;
			this.mnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.mnuHelpHelp,
																					this.mnuHelpAbout,
																					this.menuItem1,
																					this.mnuHelpPK,
																					this.mnuHelpBuy,
																					this.mnuHelpVisit});
			this.mnuHelp.Text = "&Help";
			// 
			// mnuHelpHelp
			// 
			this.mnuHelpHelp.Index = 0;
			this.mnuHelpHelp.Shortcut = System.Windows.Forms.Shortcut.F1;
			this.mnuHelpHelp.Text = "&Help";
			this.mnuHelpHelp.Click += new System.EventHandler(this.mnuHelpHelp_Click);
			// 
			// mnuHelpAbout
			// 
			this.mnuHelpAbout.Index = 1;
			this.mnuHelpAbout.Text = "&About";
			this.mnuHelpAbout.Click += new System.EventHandler(this.mnuHelpAbout_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 2;
			this.menuItem1.Text = "-";
			// 
			// mnuHelpPK
			// 
			this.mnuHelpPK.Index = 3;
			this.mnuHelpPK.Text = "&Enter Product Key";
			this.mnuHelpPK.Click += new System.EventHandler(this.mnuHelpPK_Click);
			// 
			// mnuHelpBuy
			// 
			this.mnuHelpBuy.Index = 4;
			this.mnuHelpBuy.Text = "&Buy Rapid Sitemaps Now";
			this.mnuHelpBuy.Click += new System.EventHandler(this.mnuHelpBuy_Click);
			// 
			// mnuHelpVisit
			// 
			this.mnuHelpVisit.Index = 5;
			this.mnuHelpVisit.Text = "&Visit www.product-home.example";
			this.mnuHelpVisit.Visible = false;
			this.mnuHelpVisit.Click += new System.EventHandler(this.mnuHelpVisit_Click);
			// 
			// tlbButtons
			// 
			this.tlbButtons.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						  this.tbbNew,
																						  this.tbbOpen,
																						  this.tbbSave,
																						  this.toolBarButton1,
																						  this.tbbSpiderSite,
																						  this.tbbSpiderLocal,
																						  this.tbbSpiderFiles,
																						  this.tbbImportFiles,
																						  this.toolBarButton2,
																						  this.tbbAddFolder,
																						  this.tbbEditFolder,
																						  this.tbbDeleteFolder,
																						  this.toolBarButton3,
																						  this.tbbAddFile,
																						  this.tbbEditFile,
																						  this.tbbDeleteFile,
																						  this.toolBarButton4,
																						  this.tbbUpload,
																						  this.tbbNotify,
																						  this.toolBarButton5,
																						  this.tbbBuyNow,
																						  this.toolBarButton6,
																						  this.tbbEnterKey});
			this.tlbButtons.DropDownArrows = true;
			this.tlbButtons.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tlbButtons.ImageList = this.imlToolbar;
			this.tlbButtons.Location = new System.Drawing.Point(0, 0);
			this.tlbButtons.Name = "tlbButtons";
			this.tlbButtons.ShowToolTips = true;
			this.tlbButtons.Size = new System.Drawing.Size(764, 32);
			this.tlbButtons.TabIndex = 4;
			this.tlbButtons.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
			this.tlbButtons.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tlbButtons_ButtonClick);
			// 
			// tbbNew
			// 
			this.tbbNew.ImageIndex = 0;
			this.tbbNew.ToolTipText = "New Sitemap";
			// 
			// tbbOpen
			// 
			this.tbbOpen.ImageIndex = 1;
			this.tbbOpen.ToolTipText = "Open Existing Sitemap";
			// 
			// tbbSave
			// 
			this.tbbSave.Enabled = false;
			this.tbbSave.ImageIndex = 2;
			this.tbbSave.ToolTipText = "Save Current Sitemap";
			// 
			// toolBarButton1
			// 
			this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbbSpiderSite
			// 
			this.tbbSpiderSite.Enabled = false;
			this.tbbSpiderSite.ImageIndex = 3;
			this.tbbSpiderSite.ToolTipText = "Import files directly from the live site";
			// 
			// tbbSpiderLocal
			// 
			this.tbbSpiderLocal.Enabled = false;
			this.tbbSpiderLocal.ImageIndex = 6;
			this.tbbSpiderLocal.ToolTipText = "Import files from a mirror site (usually on your local computer)";
			// 
			// tbbSpiderFiles
			// 
			this.tbbSpiderFiles.Enabled = false;
			this.tbbSpiderFiles.ImageIndex = 5;
			this.tbbSpiderFiles.ToolTipText = "Import files directly from this computer (cannot spider dynamic content)";
			// 
			// tbbImportFiles
			// 
			this.tbbImportFiles.Enabled = false;
			this.tbbImportFiles.ImageIndex = 4;
			this.tbbImportFiles.ToolTipText = "Import all the files from a folder on this computer";
			// 
			// toolBarButton2
			// 
			this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbbAddFolder
			// 
			this.tbbAddFolder.Enabled = false;
			this.tbbAddFolder.ImageIndex = 12;
			this.tbbAddFolder.ToolTipText = "Add a new subfolder to the selected folder";
			// 
			// tbbEditFolder
			// 
			this.tbbEditFolder.Enabled = false;
			this.tbbEditFolder.ImageIndex = 9;
			this.tbbEditFolder.ToolTipText = "Edit all files in the selected folder";
			// 
			// tbbDeleteFolder
			// 
			this.tbbDeleteFolder.Enabled = false;
			this.tbbDeleteFolder.ImageIndex = 7;
			this.tbbDeleteFolder.ToolTipText = "Delete this folder, and all it\'s subfolders";
			// 
			// toolBarButton3
			// 
			this.toolBarButton3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbbAddFile
			// 
			this.tbbAddFile.Enabled = false;
			this.tbbAddFile.ImageIndex = 11;
			this.tbbAddFile.ToolTipText = "Add a new file to the selected folder";
			// 
			// tbbEditFile
			// 
			this.tbbEditFile.Enabled = false;
			this.tbbEditFile.ImageIndex = 10;
			this.tbbEditFile.ToolTipText = "Edit all selected files.";
			// 
			// tbbDeleteFile
			// 
			this.tbbDeleteFile.Enabled = false;
			this.tbbDeleteFile.ImageIndex = 8;
			this.tbbDeleteFile.ToolTipText = "Delete the selected files";
			// 
			// toolBarButton4
			// 
			this.toolBarButton4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbbUpload
			// 
			this.tbbUpload.Enabled = false;
			this.tbbUpload.ImageIndex = 14;
			this.tbbUpload.ToolTipText = "Upload sitemap using FTP";
			// 
			// tbbNotify
			// 
			this.tbbNotify.Enabled = false;
			this.tbbNotify.ImageIndex = 13;
			this.tbbNotify.ToolTipText = "Notify Google of a Sitemap file";
			// 
			// toolBarButton5
			// 
			this.toolBarButton5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbbBuyNow
			// 
			this.tbbBuyNow.ImageIndex = 15;
			this.tbbBuyNow.Text = "Buy Now!";
			this.tbbBuyNow.ToolTipText = "Purchase a full version of Rapid Sitemaps";
			// 
			// toolBarButton6
			// 
			this.toolBarButton6.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbbEnterKey
			// 
			this.tbbEnterKey.ImageIndex = 16;
			this.tbbEnterKey.Text = "Product Key Ent";
			this.tbbEnterKey.ToolTipText = "Enter the product key you were given when you purchased Rapid Sitemaps";
			// 
			// imlToolbar
			// 
			this.imlToolbar.ImageSize = new System.Drawing.Size(20, 20);
			this.imlToolbar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlToolbar.ImageStream")));
			this.imlToolbar.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// pnlBaseSite
			// 
			this.pnlBaseSite.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.lblBaseSiteName,
																					  this.lblBaseSite});
			this.pnlBaseSite.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlBaseSite.Enabled = false;
			this.pnlBaseSite.Location = new System.Drawing.Point(0, 32);
			this.pnlBaseSite.Name = "pnlBaseSite";
			this.pnlBaseSite.Size = new System.Drawing.Size(764, 24);
			this.pnlBaseSite.TabIndex = 5;
			// 
			// lblBaseSiteName
			// 
			this.lblBaseSiteName.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblBaseSiteName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblBaseSiteName.Location = new System.Drawing.Point(40, 0);
			this.lblBaseSiteName.Name = "lblBaseSiteName";
			this.lblBaseSiteName.Size = new System.Drawing.Size(724, 24);
			this.lblBaseSiteName.TabIndex = 1;
			this.lblBaseSiteName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblBaseSite
			// 
			this.lblBaseSite.Dock = System.Windows.Forms.DockStyle.Left;
			this.lblBaseSite.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblBaseSite.Location = new System.Drawing.Point(0, 0);
			this.lblBaseSite.Name = "lblBaseSite";
			this.lblBaseSite.Size = new System.Drawing.Size(40, 24);
			this.lblBaseSite.TabIndex = 0;
			this.lblBaseSite.Text = "Site:";
			this.lblBaseSite.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// dlgSaveFile
			// 
			this.dlgSaveFile.FileName = "sitemap";
			this.dlgSaveFile.Filter = "Google Sitemap files (*.xml)|*.xml;*.xml.gz";
			this.dlgSaveFile.OverwritePrompt = false;
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(764, 518);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.splitter1,
																		  this.lstFiles,
																		  this.trvFolders,
																		  this.stbStatus,
																		  this.pnlBaseSite,
																		  this.tlbButtons});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mnuMain;
			this.MinimumSize = new System.Drawing.Size(464, 300);
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Rapid Sitemaps (Trial Version)";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			((System.ComponentModel.ISupportInitialize)(this.sbpStatus)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpFiles)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpFolders)).EndInit();
			this.pnlBaseSite.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Windows Forms needs a single-threaded apartment for its UI thread and for components
		/// such as common dialogs.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// Any exception that escapes the message loop is reported in a message box, and then
			// Main returns, which ends the program.
			try
			{
				if (args != null && args.Length > 0)
				{
					Application.Run( new MainForm(args[0]));
				}
				else
				{
					Application.Run(new MainForm());
				}
			} 
			catch (Exception ex)
			{
				MessageBox.Show(
					"There was an unhandled error in the application, and it will be closed. The error reported was:\r\n\r\n"
					+ ex.Message,
					"Error Reported",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Rebuilds the whole tree from the root collection and replaces every existing node. The
		/// fresh root is expanded and selected, and the method marks the sitemap as changed.
		/// </summary>
		private TreeNode PopulateLists()
		{
			trvFolders.SuspendLayout();
			TreeNode tn = c_mapfiles.CreateTreeNode();
			trvFolders.Nodes.Clear();
			trvFolders.Nodes.Add(tn);
			tn.Expand();
			trvFolders.ResumeLayout();
			// Selecting the new node raises AfterSelect, which refills the file list and the
			// command states. Callers therefore get a list that matches the rebuilt tree.
			trvFolders.SelectedNode = tn;

			UpdateStatus();
			c_justsaved = false;
			return tn;
		}

		/// <summary>
		/// A null node, or one with no collection in its Tag, falls back to a full rebuild.
		/// </summary>
		private TreeNode PopulateLists(TreeNode node)
		{
			if (node == null || node.Tag == null)
				return PopulateLists();
			return PopulateLists(node, (MapFileCollection)node.Tag);
		}
		/// <summary>
		/// Rebuilds one subtree in place. The old node is removed from its parent's Nodes, and a
		/// fresh node is created from the collection and inserted at the same index, so the sibling
		/// order stays the same. A node with no parent makes the whole tree be cleared and rebuilt
		/// at index 0. Callers must keep using the returned node, because the old one is detached.
		/// </summary>
		private TreeNode PopulateLists(TreeNode node, MapFileCollection collection)
		{
			trvFolders.SuspendLayout();
			int index = 0;
			TreeNodeCollection siblings = trvFolders.Nodes;
			if (node != null && node.Parent != null)
			{
				siblings = node.Parent.Nodes;
				// The index is read before removal. For example, a node at index 2 among four
				// siblings goes back to index 2.
				index = siblings.IndexOf(node);
				siblings.Remove(node);
			}
			else
			{
				siblings.Clear();
			}
			node = collection.CreateTreeNode();
			siblings.Insert(index,node);
			node.Expand();
			trvFolders.ResumeLayout();
			trvFolders.SelectedNode = node;

			UpdateStatus();
			c_justsaved = false;
			return node;
		}

		#region Event Handlers

		/// <summary>
		/// Fills the list with one item per entry of the selected folder, each item's Tag holding
		/// its MapFile. It then sets the folder commands: the root can be added to and edited but
		/// not deleted, a virtual folder can only be edited, and any other folder allows all three.
		/// </summary>
		private void trvFolders_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			lstFiles.SuspendLayout();
			lstFiles.Items.Clear();
			this.Cursor = Cursors.WaitCursor;
			// Records the node so that later folder commands act on the current selection,
			// whatever they were started from.
			c_lastclickednode = e.Node;
			if (e.Node.Tag != null)
			{
				MapFileCollection coll = (MapFileCollection)e.Node.Tag;
				
				foreach (MapFile map in coll)
				{
					ListViewItem item = new ListViewItem();
					item.Tag = map;
					UpdateListViewItem(item);
					lstFiles.Items.Add(item);
				}
			}
			
			lstFiles.ResumeLayout();
			if (trvFolders.SelectedNode == null)
			{
				mnuManageAddFolder.Enabled = false;
				mnuManageEditFolder.Enabled = false;
				mnuManageDeleteFolder.Enabled = false;
				tbbAddFolder.Enabled = false;
				tbbEditFolder.Enabled = false;
				tbbDeleteFolder.Enabled = false;
			}
			else if (trvFolders.SelectedNode == trvFolders.Nodes[0])
			{
				mnuManageAddFolder.Enabled = true;
				mnuManageEditFolder.Enabled = true;
				mnuManageDeleteFolder.Enabled = false;
				tbbAddFolder.Enabled = true;
				tbbEditFolder.Enabled = true;
				tbbDeleteFolder.Enabled = false;
			}
			else	
			{
				MapFileCollection coll = (MapFileCollection)trvFolders.SelectedNode.Tag;
				if (coll.IsVirtualFolder)
				{
					mnuManageAddFolder.Enabled = false;
					mnuManageEditFolder.Enabled = true;
					mnuManageDeleteFolder.Enabled = false;
					tbbAddFolder.Enabled = false;
					tbbEditFolder.Enabled = true;
					tbbDeleteFolder.Enabled = false;
				}
				else
				{
					mnuManageAddFolder.Enabled = true;
					mnuManageEditFolder.Enabled = true;
					mnuManageDeleteFolder.Enabled = true;
					tbbAddFolder.Enabled = true;
					tbbEditFolder.Enabled = true;
					tbbDeleteFolder.Enabled = true;
				}
			}

			// Clearing the list drops the selection, so the file commands and status text are
			// refreshed to match.
			lstFiles_SelectedIndexChanged(null,null);
			this.Cursor = Cursors.Default;

		}

		/// <summary>
		/// A null Label means the edit was cancelled or left unchanged. Otherwise the tree's own
		/// edit is always cancelled, and on success the node text is set from the collection's
		/// DisplayName after Rename.
		/// </summary>
		private void trvFolders_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			if (e.Label != null)
			{
				e.CancelEdit = true;
				// Matches any character other than letters, digits, space, hyphen, underscore,
				// comma and percent. "Old Docs_2" passes, while "a/b" fails on the slash.
				Regex rx = new Regex("[^a-zA-Z0-9 \\-_,%]", RegexOptions.Compiled | RegexOptions.Singleline);
				if (rx.Match(e.Label).Success)
				{
					MessageBox.Show(
						this,
						"The folder name you selected has some invalid characters. Valid "
						+ "characters are:\r\n\r\na-zA-Z0-9 -_,%",
						"Invalid Characters Found",
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);
				}
				else 
				{
					MapFileCollection coll = (MapFileCollection)e.Node.Tag;
					coll.Rename(e.Label);

					e.Node.Text = coll.DisplayName;
				}
				// Runs whether or not the name was accepted.
				UpdateStatus();
				c_justsaved = false;
			}
		}

		/// <summary>
		/// Stops the root node from being renamed, since it stands for the base site.
		/// </summary>
		private void trvFolders_BeforeLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			if (e.Node == trvFolders.Nodes[0])
				e.CancelEdit = true;
		}

		/// <summary>
		/// Also called directly with null arguments after the list is refilled, so it must not use
		/// its parameters. The status panel shows the URL of the first selected entry.
		/// </summary>
		private void lstFiles_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			mnuManageEditFile.Enabled = lstFiles.SelectedItems.Count > 0;
			mnuManageDeleteFile.Enabled = lstFiles.SelectedItems.Count > 0;
			tbbEditFile.Enabled = lstFiles.SelectedItems.Count > 0;
			tbbDeleteFile.Enabled = lstFiles.SelectedItems.Count > 0;
			// Copy and Paste keep their shortcuts without the context menu, so they follow the
			// selection here too.
			mnuFiles_Popup(null, null);
			if (lstFiles.SelectedItems.Count == 0)
			{
				sbpStatus.Text = "Ready";
				return;
			}

			MapFile map = (MapFile)lstFiles.SelectedItems[0].Tag;
			sbpStatus.Text = map.Url;
		}

		/// <summary>
		/// Renaming an entry gives it the URL folder URL + typed text. The list's own edit is
		/// cancelled, and the shown text comes from UpdateListViewItem instead.
		/// </summary>
		private void lstFiles_AfterLabelEdit(object sender, System.Windows.Forms.LabelEditEventArgs e)
		{
			e.CancelEdit = true;
			ListViewItem liv = lstFiles.Items[e.Item];
			if (e.Label != null)
			{
					MapFile map = (MapFile)liv.Tag;
					TreeNode tn = trvFolders.SelectedNode;
					MapFileCollection coll = (MapFileCollection)tn.Tag;
					string url = coll.URL + e.Label;
					url = map.UpdateUrl(url);
				
					// For a virtual folder, the removal, the re-add and the rebuild act on its
					// parent collection and node instead.
					if (coll.IsVirtualFolder)
					{
						coll = coll.Parent;
						tn = tn.Parent;
					}
					// The entry is removed and re-added to its owning collection after its URL
					// changes, and then that subtree is rebuilt.
					coll.Remove(map);
					coll.Add(map);
					tn = PopulateLists(tn);

					// FindItemByMapFile selects the folder that holds the entry, which refills the
					// list, and returns the entry's new item so it can be selected.
					ListViewItem newliv = FindItemByMapFile(tn,map);
					if (newliv == liv)
						UpdateListViewItem(liv);
					if (newliv != null)
						newliv.Selected = true;
					c_justsaved = false;
			}
		}

		/// <summary>
		/// Writes the four columns for the item's MapFile. The name is the last segment of the
		/// URI's absolute path plus its query, URL-decoded. For example, the path
		/// "/docs/My%20File.htm" with the query "?id=2" shows "My File.htm?id=2", and an empty last
		/// segment shows "&lt;root file&gt;".
		/// </summary>
		private void UpdateListViewItem(ListViewItem itm)
		{
			MapFile map = (MapFile)itm.Tag;
			string filename = Path.GetFileName(map.Uri.AbsolutePath);
			if (filename == "")
				filename = "<root file>";
			if (map.Uri.Query != "")
				filename = filename + map.Uri.Query;
			itm.SubItems[0].Text = HttpUtility.UrlDecode(filename);
			// A new item has only its first sub-item, so the first call adds the columns and later
			// calls overwrite them. DateTime.MinValue and ChangeFrequency.none are shown blank.
			if (itm.SubItems.Count < 2)
				itm.SubItems.Add(map.Priority.ToString());
			else
				itm.SubItems[1].Text = map.Priority.ToString();
			if (itm.SubItems.Count < 3)
				itm.SubItems.Add(map.LastUpdated == DateTime.MinValue ? "": 
					map.LastUpdated.ToString("dd MMMM yyyy HH:mm:ss"));
			else
				itm.SubItems[2].Text = map.LastUpdated == DateTime.MinValue ? "": 
					map.LastUpdated.ToString("dd MMMM yyyy HH:mm:ss");
			if (itm.SubItems.Count < 4)
				itm.SubItems.Add(map.ChangeFrequency == ChangeFrequency.none ? "" : map.ChangeFrequency.ToString());
			else
				itm.SubItems[3].Text = map.ChangeFrequency == ChangeFrequency.none ? "" : map.ChangeFrequency.ToString();
			// Picks the state icon. The fixed extension lists are checked first, then the Options
			// categories in order, and the first match wins. A name with no extension gets image
			// 0, and an unknown extension keeps 4.
			int imgindex = 4;
			string ext = Path.GetExtension(map.Uri.AbsolutePath);
			if (ext == "")
				imgindex = 0;
			else if (WORDEXTENSIONS.IndexOf(ext.ToLower() + ",") > -1)
				imgindex = 9;
			else if (EXCELEXTENSIONS.IndexOf(ext.ToLower() + ",") > -1)
				imgindex = 7;
			else if (PDFEXTENSIONS.IndexOf(ext.ToLower() + ",") > -1)
				imgindex = 8;
			else if (JPGEXTENSIONS.IndexOf(ext.ToLower() + ",") > -1)
				imgindex = 3;
			else if (PNGEXTENSIONS.IndexOf(ext.ToLower() + ",") > -1)
				imgindex = 2;
			else if (BMPEXTENSIONS.IndexOf(ext.ToLower() + ",") > -1)
				imgindex = 6;
			else if (TEXTEXTENSIONS.IndexOf(ext.ToLower() + ",") > -1)
				imgindex = 1;
			else if (Options.IsStaticWebContent(ext))
				imgindex = 0;
			else if (Options.IsDynamicWebContent(ext))
				imgindex = 11;
			else if (Options.IsXml(ext))
				imgindex = 10;
			else if (Options.IsAudioVideo(ext))
				imgindex = 12;
			else if (Options.IsImage(ext))
				imgindex = 2;
			else if (Options.IsCompressedFile(ext))
				imgindex = 5;
			itm.StateImageIndex = imgindex;

		}

		/// <summary>
		/// Forwards each toolbar button to the matching menu handler with null event arguments.
		/// Separators match no branch and do nothing.
		/// </summary>
		private void tlbButtons_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if (e.Button == tbbNew)
				this.mnuFileNew_Click(tbbNew, null);
			else if (e.Button == tbbOpen)
				this.mnuFileOpen_Click(tbbOpen, null);
			else if (e.Button == tbbSave)
				this.mnuFileSave_Click(tbbSave, null);
			else if (e.Button == tbbSpiderSite)
				this.mnuImportSpiderSite_Click(tbbSpiderSite, null);
			else if (e.Button == tbbSpiderLocal)
				this.mnuImportSpiderLocal_Click(tbbSpiderLocal, null);
			else if (e.Button == tbbSpiderFiles)
				this.mnuImportSpiderFiles_Click(tbbSpiderFiles, null);
			else if (e.Button == tbbImportFiles)
				this.mnuImportFiles_Click(tbbImportFiles, null);
			else if (e.Button == tbbAddFolder)
				this.mnuManageAddFolder_Click(tbbAddFolder, null);
			else if (e.Button == tbbEditFolder)
				this.mnuManageEditFolder_Click(tbbEditFolder, null);
			else if (e.Button == tbbDeleteFolder)
				this.mnuManageDeleteFolder_Click(tbbDeleteFolder, null);
			else if (e.Button == tbbAddFile)
				this.mnuManageAddFile_Click(tbbAddFile, null);
			else if (e.Button == tbbEditFile)
				this.mnuManageEditFile_Click(tbbEditFile, null);
			else if (e.Button == tbbDeleteFile)
				this.mnuManageDeleteFile_Click(tbbDeleteFile, null);
			else if (e.Button == tbbUpload)
				this.mnuFileUpload_Click(tbbUpload,null);
			else if (e.Button == tbbNotify)
				this.mnuFileNotify_Click(tbbNotify, null);
			else if (e.Button == tbbBuyNow)
				this.mnuHelpBuy_Click(tbbBuyNow, null);
			else if (e.Button == tbbEnterKey)
				this.mnuHelpPK_Click(tbbEnterKey, null);
		}
		
		#endregion


		#endregion

		/// <summary>
		/// Starts an empty sitemap. It creates a root collection whose URL and name are both the
		/// base site, and adds one entry for the base site itself. Callers must set c_basesite
		/// first and call PopulateLists afterwards.
		/// </summary>
		private void EnableUI()
		{
			c_mapfiles = new MapFileCollection(c_basesite, c_basesite, null);
			c_mapfiles.IsRootFolder = true;
			MapFile mf = new MapFile(c_basesite); 
			c_mapfiles.Add(mf);

			tbbSave.Enabled = true;
			tbbSpiderSite.Enabled = true;
			tbbSpiderLocal.Enabled = true;
			tbbSpiderFiles.Enabled = true;
			tbbImportFiles.Enabled = true;
			tbbAddFolder.Enabled = true;
			tbbAddFile.Enabled = true;
			tbbUpload.Enabled = true;
			tbbNotify.Enabled = true;
			mnuImport.Enabled = true;
			mnuManage.Enabled = true;
			mnuFileSave.Enabled = true;
			mnuFileNotify.Enabled = true;
			mnuFileUpload.Enabled = true;

			pnlBaseSite.Enabled = true;
			lblBaseSiteName.Text = c_basesite;
			trvFolders.Enabled = true;
			lstFiles.Enabled = true;

			// The tree is now empty, so SelectedNode is null and folder edit and delete stay
			// disabled until PopulateLists selects the root.
			trvFolders.Nodes.Clear();
			lstFiles.Items.Clear();
			mnuManageEditFolder.Enabled = trvFolders.SelectedNode != null;
			mnuManageDeleteFolder.Enabled = trvFolders.SelectedNode != null;
			tbbEditFolder.Enabled = trvFolders.SelectedNode != null;
			tbbDeleteFolder.Enabled = trvFolders.SelectedNode != null;
			this.lstFiles_SelectedIndexChanged(null,null);
		}

		#region Menu Handlers
		/// <summary>
		/// On OK, the site from the dialog replaces any current sitemap without a save prompt.
		/// </summary>
		private void mnuFileNew_Click(object sender, System.EventArgs e)
		{
			NewSiteDialog dialog = new NewSiteDialog();
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				c_baseuri = dialog.BaseUri;
				c_basesite = dialog.BaseSite;
				EnableUI();
				this.PopulateLists();
			}
			
		}

		/// <summary>
		/// On OK, the loaded entries replace the current sitemap. More than 500 entries are handed
		/// to ImportSitemapFilesDialog, and smaller sets are added straight to the root.
		/// </summary>
		private void mnuFileOpen_Click(object sender, System.EventArgs e)
		{
			ImportSitemapDialog dialog = new ImportSitemapDialog();
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				c_baseuri = dialog.BaseUri;
				c_basesite = dialog.BaseSite;
				EnableUI();
				if (dialog.MapFiles.Count > 500)
				{
					ImportSitemapFilesDialog isfdialog = new ImportSitemapFilesDialog(dialog.MapFiles);
					isfdialog.ShowDialog();
				}
				else
				{
					c_mapfiles.AddRange(dialog.MapFiles);
				}
				this.PopulateLists();
			}
		}

		/// <summary>
		/// Both OK and Yes count as a save and record the output locations. Yes also goes on to the
		/// upload dialog, which can in turn go on to notification.
		/// </summary>
		private void mnuFileSave_Click(object sender, System.EventArgs e)
		{
			SaveSitemapDialog dialog = new SaveSitemapDialog();
			DialogResult result = dialog.ShowDialog();
			if (result == DialogResult.OK || result == DialogResult.Yes)
			{
				c_justsaved = true;
				c_googlebasefolder = dialog.GoogleBaseFolder;
				c_googlesitemapfile = dialog.GoogleFile;
				c_googlefiles = dialog.GoogleFiles;
				c_yahoobasefolder = dialog.YahooBaseFolder;
				c_yahoofile = dialog.YahooFile;
				if (result == DialogResult.Yes)
				{
					this.mnuFileUpload_Click(mnuFileSave, null);
				}
			}
		}

		/// <summary>
		/// A Yes result from the upload dialog goes on to the notify dialog.
		/// </summary>
		private void mnuFileUpload_Click(object sender, System.EventArgs e)
		{
			UploadFileDialog dialog = new UploadFileDialog();
			DialogResult result = dialog.ShowDialog();
			if (result == DialogResult.Yes)
			{
				this.mnuFileNotify_Click(mnuFileUpload, null);
			}
		}

		private void mnuFileNotify_Click(object sender, System.EventArgs e)
		{
			NotifyDialog ndialog = new NotifyDialog();
			ndialog.ShowDialog();
		}

		/// <summary>
		/// Remembers the virtual-folder count before the options dialog opens. If the count changed
		/// and a sitemap is loaded, the reset dialog runs and the tree is rebuilt.
		/// </summary>
		private void mnuFileOptions_Click(object sender, System.EventArgs e)
		{
			int vci = MainForm.Options.VirtualFolderCount;
			MainForm.Options.ShowDialog();
			if (c_mapfiles != null && MainForm.Options.VirtualFolderCount != vci)
			{
				this.sbpStatus.Text = "Recalculating virtual folders";
				ResetVirtualFilesDialog dialog = new ResetVirtualFilesDialog();
				dialog.ShowDialog();
				this.PopulateLists();
				this.sbpStatus.Text = "Ready";
			}
		}
		private void mnuFileFilters_Click(object sender, System.EventArgs e)
		{
			MainForm.Filters.ShowDialog();
		}

		private void mnuFileClose_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		/// <summary>
		/// The tree is rebuilt only when the spider dialog returns OK.
		/// </summary>
		private void mnuImportSpiderSite_Click(object sender, System.EventArgs e)
		{
			SpiderSiteDialog ssd = new SpiderSiteDialog(c_basesite);
			if (ssd.ShowDialog() == DialogResult.OK)
				this.PopulateLists();
		}

		private void mnuImportSpiderLocal_Click(object sender, System.EventArgs e)
		{
			SpiderLocalDialog sld = new SpiderLocalDialog(c_basesite);
			if (sld.ShowDialog() == DialogResult.OK)
				this.PopulateLists();
		}

		/// <summary>
		/// The local folder becomes the base folder. The two output folders take it only if they
		/// are still null, so paths chosen in an earlier save are kept.
		/// </summary>
		private void mnuImportSpiderFiles_Click(object sender, System.EventArgs e)
		{
			SpiderFilesDialog sfd = new SpiderFilesDialog(c_basesite);
			if (sfd.ShowDialog() == DialogResult.OK)
			{
				c_basefolder = sfd.LocalPath;
				if (c_googlebasefolder == null)
					c_googlebasefolder = c_basefolder;
				if (c_yahoobasefolder == null)
					c_yahoobasefolder = c_basefolder;
				this.PopulateLists();
			}
		}

		private void mnuImportFiles_Click(object sender, System.EventArgs e)
		{
			ImportFilesDialog ifd = new ImportFilesDialog(c_basesite);
			if (ifd.ShowDialog() == DialogResult.OK)
			{
				c_basefolder = ifd.LocalPath;
				if (c_googlebasefolder == null)
					c_googlebasefolder = c_basefolder;
				if (c_yahoobasefolder == null)
					c_yahoobasefolder = c_basefolder;
				this.PopulateLists();
			}
		}

		/// <summary>
		/// Adds a child under the last clicked folder with the name "New Folder". Its URL is the
		/// parent URL plus "New%20Folder/", so a parent ending "/docs/" gives
		/// "/docs/New%20Folder/". Label editing starts at once so the user can rename it through
		/// trvFolders_AfterLabelEdit.
		/// </summary>
		private void mnuManageAddFolder_Click(object sender, System.EventArgs e)
		{
			TreeNode tn = new TreeNode("New Folder");
			TreeNode parent = c_lastclickednode;
			MapFileCollection coll = (MapFileCollection)parent.Tag;
			parent.Nodes.Add(tn);
			MapFileCollection child = new MapFileCollection(coll.URL + "New%20Folder/", "New%20Folder", coll);
			tn.Tag = child;
			coll.Folders.Add(child);

			trvFolders.SelectedNode = tn;
			UpdateStatus();
			tn.BeginEdit();
			c_justsaved = false;
		}

		/// <summary>
		/// Applies the dialog's values to every entry in the folder and in all tree nodes below it.
		/// Exactly one entry fills the dialog with its values, and any other count opens it blank.
		/// Only the fields the dialog marks for update are changed.
		/// </summary>
		private void mnuManageEditFolder_Click(object sender, System.EventArgs e)
		{
			MapFileDetailsDialog dialog = null;
			TreeNode parent = c_lastclickednode;
			ArrayList deets = GetSubFolderLists(parent);
			if (deets.Count == 1)
			{
				dialog = new MapFileDetailsDialog((MapFile)deets[0]);
			}
			else
			{
				dialog = new MapFileDetailsDialog();
			}
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				foreach (MapFile map in deets)
				{
					if (dialog.UpdateDate)
						map.LastUpdated = dialog.LastUpdated;
					if (dialog.UpdatePriority)
						map.Priority = dialog.Priority;
					if (dialog.UpdateFrequency)
						map.ChangeFrequency = dialog.Frequency;
				}
				c_justsaved = false;
			}
			// Setting SelectedNode to the node that is already selected raises no AfterSelect, so
			// the handler is called directly to refresh the list.
			if (trvFolders.SelectedNode == parent)
			{
				trvFolders_AfterSelect(this.mnuManageEditFolder, new TreeViewEventArgs(parent));
			}
			else
			{
				trvFolders.SelectedNode = parent;
			}
		}

		/// <summary>
		/// Removes the folder from its parent's Folders and rebuilds the whole tree. The root has
		/// no Parent, which is why the root selection disables or hides delete.
		/// </summary>
		private void mnuManageDeleteFolder_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show(this, 
				"Are you sure you want to delete the selected folder and all subfolders?",
				"Delete Files", 
				MessageBoxButtons.OKCancel,
				MessageBoxIcon.Warning) == DialogResult.OK)
			{
				MapFileCollection coll = (MapFileCollection)c_lastclickednode.Tag;
				coll.Parent.Folders.Remove(coll);
				PopulateLists();
			}
		}
		/// <summary>
		/// Walks the tree depth-first: the node's own entries come first, then each child's in tree
		/// order. It follows the tree nodes rather than the collections.
		/// </summary>
		private ArrayList GetSubFolderLists(TreeNode node)
		{
			ArrayList list = new ArrayList();
			list.AddRange((MapFileCollection)node.Tag);
			foreach (TreeNode n in node.Nodes)
			{
				list.AddRange(GetSubFolderLists(n));
			}
			return list;
		}

		/// <summary>
		/// Adds "New_File.htm" to the selected folder with priority 0.5, no date and no frequency,
		/// then starts editing its name. For a virtual folder, the entry is added to the parent
		/// collection and node instead.
		/// </summary>
		private void mnuManageAddFile_Click(object sender, System.EventArgs e)
		{
			TreeNode tn = trvFolders.SelectedNode;
			MapFileCollection coll = (MapFileCollection)trvFolders.SelectedNode.Tag;
			string newfile = coll.URL + "New_File.htm";
			MapFile map = new MapFile(newfile, "", 0.5f, DateTime.MinValue, ChangeFrequency.none);
			if (coll.IsVirtualFolder)
			{
				coll = coll.Parent;
				tn = tn.Parent;
			}
			coll.Add(map);
			tn = PopulateLists(tn);
			ListViewItem lstitm = FindItemByMapFile(tn, map);
			// If the rebuilt tree holds no list item for the entry, one is added to the current
			// list so the edit can still start.
			if (lstitm == null)
			{
				lstitm = new ListViewItem();
				lstitm.Tag = map;
				UpdateListViewItem(lstitm);
				lstFiles.Items.Add(lstitm);
			}
			UpdateStatus();
			lstitm.BeginEdit();
			c_justsaved = false;
		}

		/// <summary>
		/// With exactly one entry selected, the dialog is pre-filled from it. With several, it
		/// opens blank and only the fields it marks are written to every selected entry.
		/// </summary>
		private void mnuManageEditFile_Click(object sender, System.EventArgs e)
		{
			MapFileDetailsDialog dialog = null;
			
			if (lstFiles.SelectedItems.Count == 1)
			{
				dialog = new MapFileDetailsDialog((MapFile)lstFiles.SelectedItems[0].Tag);
			}
			else
			{
				dialog = new MapFileDetailsDialog();
			}
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				foreach (ListViewItem liv in lstFiles.SelectedItems)
				{
					MapFile map = (MapFile)liv.Tag;
					if (dialog.UpdateDate)
						map.LastUpdated = dialog.LastUpdated;
					if (dialog.UpdatePriority)
						map.Priority = dialog.Priority;
					if (dialog.UpdateFrequency)
						map.ChangeFrequency = dialog.Frequency;
					this.UpdateListViewItem(liv);
				}
				c_justsaved = false;
			}
		}

		/// <summary>
		/// After the user confirms, the selected entries are removed from the folder's collection,
		/// or from its parent's for a virtual folder, and that subtree is rebuilt.
		/// </summary>
		private void mnuManageDeleteFile_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show(this, 
				"Are you sure you want to delete the selected files?",
				"Delete Files", 
				MessageBoxButtons.OKCancel,
				MessageBoxIcon.Warning) == DialogResult.OK)
			{
				TreeNode tn = trvFolders.SelectedNode;
				MapFileCollection coll = (MapFileCollection)tn.Tag;
				if (coll.IsVirtualFolder)
				{
					coll = coll.Parent;
					tn = tn.Parent;
				}
				foreach (ListViewItem liv in lstFiles.SelectedItems)
				{
					MapFile map = (MapFile)liv.Tag;
					coll.Remove(map);
				}
				PopulateLists(tn);
				UpdateStatus();
				c_justsaved = false;
			}
		}

		/// <summary>
		/// Depth-first search for the list item that shows a given entry, starting from the first
		/// tree node when root is null. At the first folder whose collection contains the entry,
		/// that folder is selected, which refills the list, and the items are compared by
		/// reference. The selection therefore changes as a side effect.
		/// </summary>
		private ListViewItem FindItemByMapFile(TreeNode root, MapFile map)
		{
			if (root == null)
				if (trvFolders.Nodes.Count == 0)
					return null;
				else
					root = trvFolders.Nodes[0];
			MapFileCollection mfc = (MapFileCollection)root.Tag;
			if (mfc.Contains(map))
			{
				trvFolders.SelectedNode = root;
				foreach (ListViewItem liv in lstFiles.Items)
				{
					MapFile mfi = (MapFile)liv.Tag;
					if (mfi == map)
					{
						return liv;
					}
				}
			}
			foreach (TreeNode node in root.Nodes)
			{
				ListViewItem find = FindItemByMapFile(node, map);
				if (find != null)
				{
					return find;
				}
			}
			return null;
		}
		#endregion


		#region Context Menu Handlers
		/// <summary>
		/// Also called on every list selection change, so the Ctrl+C and Ctrl+V shortcuts follow
		/// the selection. Rename and Copy need exactly one selected entry, and Paste needs a
		/// selection and a copied entry.
		/// </summary>
		private void mnuFiles_Popup(object sender, System.EventArgs e)
		{
			mnuFilesEdit.Visible = lstFiles.SelectedItems.Count > 0;
			mnuFilesDelete.Visible = lstFiles.SelectedItems.Count > 0;
			mnuFilesRename.Visible = lstFiles.SelectedItems.Count == 1;
			mnuFilesCopy.Enabled = lstFiles.SelectedItems.Count == 1;
			mnuFilesPaste.Enabled = lstFiles.SelectedItems.Count > 0 && c_clipboard != null;
		}

		private void mnuFilesAdd_Click(object sender, System.EventArgs e)
		{
			this.mnuManageAddFile_Click(mnuFilesAdd, null);
		}
		private void mnuFilesEdit_Click(object sender, System.EventArgs e)
		{
			this.mnuManageEditFile_Click(mnuFilesEdit,null);
		}
		private void mnuFilesRename_Click(object sender, System.EventArgs e)
		{
			// Starts editing the name in place. The result is handled by lstFiles_AfterLabelEdit.
			this.lstFiles.SelectedItems[0].BeginEdit();
		}
		private void mnuFilesDelete_Click(object sender, System.EventArgs e)
		{
			this.mnuManageDeleteFile_Click(mnuFilesDelete, null);
		}
		private void mnuFilesCopy_Click(object sender, System.EventArgs e)
		{
			// Keeps a reference to the entry itself, so Paste copies whatever values it has when
			// Paste runs.
			c_clipboard = (MapFile)lstFiles.SelectedItems[0].Tag;
		}
		/// <summary>
		/// Copies all three attributes to every selected entry and redraws each one.
		/// </summary>
		private void mnuFilesPaste_Click(object sender, System.EventArgs e)
		{
			foreach (ListViewItem item in lstFiles.SelectedItems)
			{
				MapFile map = (MapFile)item.Tag;
				map.LastUpdated = c_clipboard.LastUpdated;
				map.Priority = c_clipboard.Priority;
				map.ChangeFrequency = c_clipboard.ChangeFrequency;
				this.UpdateListViewItem(item);
			}
			c_justsaved = false;
		}

		/// <summary>
		/// Targets the node under the mouse, or the selected node when there is none, and shows
		/// only the commands that apply. A virtual folder hides all three, and the root hides
		/// delete. Selecting the node keeps the list and the folder commands on the same folder.
		/// </summary>
		private void mnuFolder_Popup(object sender, System.EventArgs e)
		{
			c_lastclickednode = GetCurrentNode();
			if (c_lastclickednode == null)
			{
				mnuFolderAdd.Visible = false;
				mnuFolderEdit.Visible = false;
				mnuFolderDelete.Visible = false;
			}
			else if (c_lastclickednode == trvFolders.Nodes[0])
			{
				mnuFolderAdd.Visible = true;
				mnuFolderEdit.Visible = true;
				mnuFolderDelete.Visible = false;
			}
			else
			{
				MapFileCollection col =(MapFileCollection)c_lastclickednode.Tag;
				if (col.IsVirtualFolder)
				{
					mnuFolderAdd.Visible = false;
					mnuFolderEdit.Visible = false;
					mnuFolderDelete.Visible = false;
				}
				else
				{
					mnuFolderAdd.Visible = true;
					mnuFolderEdit.Visible = true;
					mnuFolderDelete.Visible = true;
				}
			}
			trvFolders.SelectedNode = c_lastclickednode;
		}
		private void mnuFolderAdd_Click(object sender, System.EventArgs e)
		{
			this.mnuManageAddFolder_Click(mnuFolderAdd, null);
		}
		private void mnuFolderEdit_Click(object sender, System.EventArgs e)
		{
			this.mnuManageEditFolder_Click(mnuFolderEdit, null);
		}
		private void mnuFolderDelete_Click(object sender, System.EventArgs e)
		{
			this.mnuManageDeleteFolder_Click(mnuFolderDelete, null);
		}

		/// <summary>
		/// The mouse position is converted from screen to tree coordinates. When the pointer is not
		/// over a node, the current selection is used.
		/// </summary>
		private TreeNode GetCurrentNode()
		{
			TreeNode node = this.trvFolders.GetNodeAt(this.trvFolders.PointToClient(Control.MousePosition));
			if (node == null)
				node = trvFolders.SelectedNode;
			return node;
		}
		#endregion


		/// <summary>
		/// The folder panel shows FolderCount plus one, so a FolderCount of 3 displays "Folders:
		/// 4".
		/// </summary>
		private void UpdateStatus()
		{
			sbpFiles.Text = "Files: " + c_mapfiles.CountAll;
			sbpFolders.Text = "Folders: " + (c_mapfiles.FolderCount + 1);
		}

		/// <summary>
		/// Stores the entered key and then runs the license check again. The trial state and the
		/// interface change only if that check passes.
		/// </summary>
		private void mnuHelpPK_Click(object sender, System.EventArgs e)
		{
			ProductKey pkd = new ProductKey();
			if (pkd.ShowDialog() == DialogResult.OK && pkd.Checked)
			{
				MainForm.Options.Registry.SetLicense(pkd.ProductKeyString);
				c_intrial = !MainForm.Options.Registry.CheckLicense();
				if (!MainForm.InTrial)
				{
					mnuHelpPK.Visible = false;
					mnuHelpBuy.Visible = false;
					mnuHelpVisit.Visible = true;

					tbbBuyNow.Visible = false;
					tbbEnterKey.Visible = false;

					this.Text = "Rapid Sitemaps";
				}
			}
		}

		/// <summary>
		/// Looks for the help file in the folder of the executable and opens it with its associated
		/// program.
		/// </summary>
		private void mnuHelpHelp_Click(object sender, System.EventArgs e)
		{
			string filename = Path.GetDirectoryName(Application.ExecutablePath) + "\\RapidSitemapsHelp.chm";
			if (File.Exists(filename))
			{
				System.Diagnostics.Process.Start(filename);
			}
			else
			{
				MessageBox.Show(this, "The help file could not be found.", "File Not Found", MessageBoxButtons.OK, MessageBoxIcon.Error);	
			}
		}

		private void mnuHelpAbout_Click(object sender, System.EventArgs e)
		{
			AboutDialog dialog = new AboutDialog();
			dialog.ShowDialog();
		}

		/// <summary>
		/// Opens the purchase page with the system's default handler.
		/// </summary>
		private void mnuHelpBuy_Click(object sender, System.EventArgs e)
		{
			System.Diagnostics.Process.Start("http://store.esellerate.net/norsavo/rsm");
		}

		private void mnuHelpVisit_Click(object sender, System.EventArgs e)
		{
			System.Diagnostics.Process.Start("http://www.product-home.example");
		}

		/// <summary>
		/// Offers to save only when the option is on, changes are unsaved and the root holds
		/// entries. Cancel keeps the window open. Yes runs the save dialog, and closing goes on
		/// whatever that dialog returns.
		/// </summary>
		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (MainForm.Options.OfferSaveOnExit && !c_justsaved && c_mapfiles.Count > 0)
			{
				DialogResult save = MessageBox.Show(
					this,
					"Would you like to save the sitemap?",
					"Save Sitemap",
					MessageBoxButtons.YesNoCancel,
					MessageBoxIcon.Question);
				if (save == DialogResult.Cancel)
				{
					e.Cancel = true;
					return;
				}
				if (save == DialogResult.Yes)
				{
					this.mnuFileSave_Click(tbbSave, null);
				}
			}
		}


	}
}

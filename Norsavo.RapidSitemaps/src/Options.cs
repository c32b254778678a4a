/*
 * Reads every setting from the registry once, in the constructor, into private fields that the
 * read-only properties and the file-category tests hand to the rest of the program. Showing the
 * dialog copies the fields into the controls; OK copies the controls back, normalised, and writes
 * each value to the registry. The category tests look an extension up as a whole comma-ended entry
 * in one of six lists.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Norsavo.LicenceManager;

namespace Norsavo.RapidSitemaps
{
	/// <summary>
	/// The program's settings, kept in the registry. OK stores what the dialog shows; Cancel puts
	/// the stored values back into the controls.
	/// </summary>
	public class Options : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox grpGeneral;
		private System.Windows.Forms.Label lblVirtualFolders;
		private System.Windows.Forms.NumericUpDown nudVirtualFolders;
		private System.Windows.Forms.Label lblRememberSites;
		private System.Windows.Forms.NumericUpDown nudRememberSites;
		private System.Windows.Forms.CheckBox chkOfferSave;
		private System.Windows.Forms.CheckBox chkOfferUpload;
		private System.Windows.Forms.CheckBox chkOfferNotify;
		private System.Windows.Forms.GroupBox grpSpider;
		private System.Windows.Forms.Label lblThreads;
		private System.Windows.Forms.NumericUpDown nudThreads;
		private System.Windows.Forms.CheckBox chkSpiderImages;
		private System.Windows.Forms.Label lblIgnoreQuery;
		private System.Windows.Forms.TextBox txtIgnoreQuery;
		private System.Windows.Forms.GroupBox grpFileTypes;
		private System.Windows.Forms.Label lblStatic;
		private System.Windows.Forms.TextBox txtStatic;
		private System.Windows.Forms.Label lblDynamic;
		private System.Windows.Forms.TextBox txtDynamic;
		private System.Windows.Forms.Label lblXml;
		private System.Windows.Forms.TextBox txtXml;
		private System.Windows.Forms.Label lblImages;
		private System.Windows.Forms.TextBox txtImages;
		private System.Windows.Forms.Label lblAudioVideo;
		private System.Windows.Forms.TextBox txtAudioVideo;
		private System.Windows.Forms.Label lblCompressed;
		private System.Windows.Forms.TextBox txtCompressed;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private RegistryManager c_registry;
		private int c_virtualfoldercount;
		private int c_remembersites;
		private int c_spiderthreads;
		private bool c_spiderimages;
		private string c_ignorequeryattributes;
		private bool c_offersaveonexit;
		private bool c_offeruploadonsave;
		private bool c_offernotifyonupload;
		/// <summary>
		/// Extension lists are kept in lower case with a comma after each entry, as MainForm keeps
		/// WORDEXTENSIONS, so only whole extensions match.
		/// </summary>
		private string c_static;
		private string c_dynamic;
		private string c_xml;
		private string c_images;
		private string c_audiovideo;
		private string c_compressed;

		public Options()
		{
			InitializeComponent();

			// The licence library refuses every call until the program opens it.
			LicenseManagerLock.UnLockEncrypted("<encrypted-unlock-key>");
			// Every value below is read from and written to this one key path.
			c_registry = new RegistryManager(@"Software\Norsavo\RapidSitemaps");

			// Raised to at least 1, so a stored 0 or negative value becomes 1 and ShowSettings
			// never needs to check nudVirtualFolders' minimum.
			c_virtualfoldercount = Math.Max(c_registry.GetIntValue("VirtualFolderCount", 100), 1);
			// These are read as stored, without limits; the limits apply only in ShowSettings, and
			// a value outside them is replaced by the control's value at the next OK.
			c_remembersites = c_registry.GetIntValue("RememberSites", 10);
			c_spiderthreads = c_registry.GetIntValue("SpiderThreads", 4);
			c_spiderimages = c_registry.GetBoolValue("SpiderImages", true);
			// An empty default gives IgnoreQueryAttributes one empty entry, since splitting ""
			// yields a single empty string.
			c_ignorequeryattributes = c_registry.GetValue("IgnoreQueryAttributes", "");
			c_offersaveonexit = c_registry.GetBoolValue("OfferSaveOnExit", true);
			c_offeruploadonsave = c_registry.GetBoolValue("OfferUploadOnSave", true);
			c_offernotifyonupload = c_registry.GetBoolValue("OfferNotifyOnUpload", true);
			// The defaults already have the lower-case, comma-ended form InList needs; a value put
			// in the registry by other means is used without ExtensionList's normalising.
			c_static = c_registry.GetValue("StaticWebContent", ".htm,.html,.shtml,.xhtml,");
			c_dynamic = c_registry.GetValue("DynamicWebContent", ".asp,.aspx,.php,.jsp,.cfm,.cgi,.pl,");
			c_xml = c_registry.GetValue("XmlFiles", ".xml,.rss,");
			c_images = c_registry.GetValue("ImageFiles", ".jpg,.jpeg,.gif,.png,.bmp,.tif,.tiff,.ico,");
			c_audiovideo = c_registry.GetValue("AudioVideoFiles", ".mp3,.wav,.wma,.mid,.avi,.mpg,.mpeg,.mov,.wmv,.swf,");
			c_compressed = c_registry.GetValue("CompressedFiles", ".zip,.gz,.tar,.tgz,.rar,.7z,");
		}

		#region Properties

		/// <summary>
		/// Lets other code keep its own values under the same key, as NotifyDialog reads NotifyUrl.
		/// </summary>
		public RegistryManager Registry
		{
			get { return c_registry; }
		}

		/// <summary>
		/// Each getter returns its field, which changes only in btnOK_Click, so edits in the open
		/// dialog are not seen until OK.
		/// </summary>
		public int VirtualFolderCount
		{
			get { return c_virtualfoldercount; }
		}

		public int RememberSites
		{
			get { return c_remembersites; }
		}

		public int SpiderThreads
		{
			get { return c_spiderthreads; }
		}

		public bool SpiderImages
		{
			get { return c_spiderimages; }
		}

		/// <summary>
		/// A comma list split; the callers skip the empty entries.
		/// </summary>
		public string[] IgnoreQueryAttributes
		{
			// "sid,,ref" splits into "sid", "" and "ref".
			get { return c_ignorequeryattributes.Split(','); }
		}

		public bool OfferSaveOnExit
		{
			get { return c_offersaveonexit; }
		}

		public bool OfferUploadOnSave
		{
			get { return c_offeruploadonsave; }
		}

		public bool OfferNotifyOnUpload
		{
			get { return c_offernotifyonupload; }
		}

		#endregion

		#region File Categories

		public bool IsStaticWebContent(string ext)
		{
			return InList(c_static, ext);
		}

		public bool IsDynamicWebContent(string ext)
		{
			return InList(c_dynamic, ext);
		}

		public bool IsWebContent(string ext)
		{
			return IsStaticWebContent(ext) || IsDynamicWebContent(ext);
		}

		public bool IsXml(string ext)
		{
			return InList(c_xml, ext);
		}

		public bool IsImage(string ext)
		{
			return InList(c_images, ext);
		}

		public bool IsAudioVideo(string ext)
		{
			return InList(c_audiovideo, ext);
		}

		public bool IsCompressedFile(string ext)
		{
			return InList(c_compressed, ext);
		}

		public bool IsOtherFile(string ext)
		{
			// An extension in none of the six lists, the empty extension included, counts as
			// other.
			return !IsWebContent(ext) && !IsXml(ext) && !IsImage(ext) && !IsAudioVideo(ext) && !IsCompressedFile(ext);
		}

		/// <summary>
		/// An empty extension belongs to no list; otherwise ".HTM" is looked up as ".htm,".
		/// </summary>
		private bool InList(string list, string ext)
		{
			// Only the extension's case is folded, since ExtensionList keeps the lists lower case.
			// The test is a substring search: ".htm" finds ".htm," at position 0 in ".htm,.html,",
			// while ".ht" looks for ".ht," and is not found.
			return ext != "" && list.IndexOf(ext.ToLower() + ",") > -1;
		}

		#endregion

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
			this.grpGeneral = new System.Windows.Forms.GroupBox();
			this.lblVirtualFolders = new System.Windows.Forms.Label();
			this.nudVirtualFolders = new System.Windows.Forms.NumericUpDown();
			this.lblRememberSites = new System.Windows.Forms.Label();
			this.nudRememberSites = new System.Windows.Forms.NumericUpDown();
			this.chkOfferSave = new System.Windows.Forms.CheckBox();
			this.chkOfferUpload = new System.Windows.Forms.CheckBox();
			this.chkOfferNotify = new System.Windows.Forms.CheckBox();
			this.grpSpider = new System.Windows.Forms.GroupBox();
			this.lblThreads = new System.Windows.Forms.Label();
			this.nudThreads = new System.Windows.Forms.NumericUpDown();
			this.chkSpiderImages = new System.Windows.Forms.CheckBox();
			this.lblIgnoreQuery = new System.Windows.Forms.Label();
			this.txtIgnoreQuery = new System.Windows.Forms.TextBox();
			this.grpFileTypes = new System.Windows.Forms.GroupBox();
			this.lblStatic = new System.Windows.Forms.Label();
			this.txtStatic = new System.Windows.Forms.TextBox();
			this.lblDynamic = new System.Windows.Forms.Label();
			this.txtDynamic = new System.Windows.Forms.TextBox();
			this.lblXml = new System.Windows.Forms.Label();
			this.txtXml = new System.Windows.Forms.TextBox();
			this.lblImages = new System.Windows.Forms.Label();
			this.txtImages = new System.Windows.Forms.TextBox();
			this.lblAudioVideo = new System.Windows.Forms.Label();
			this.txtAudioVideo = new System.Windows.Forms.TextBox();
			this.lblCompressed = new System.Windows.Forms.Label();
			this.txtCompressed = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.grpGeneral.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudVirtualFolders)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudRememberSites)).BeginInit();
			this.grpSpider.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudThreads)).BeginInit();
			this.grpFileTypes.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpGeneral
			// 
			this.grpGeneral.Controls.Add(this.lblVirtualFolders);
			this.grpGeneral.Controls.Add(this.nudVirtualFolders);
			this.grpGeneral.Controls.Add(this.lblRememberSites);
			this.grpGeneral.Controls.Add(this.nudRememberSites);
			this.grpGeneral.Controls.Add(this.chkOfferSave);
			this.grpGeneral.Controls.Add(this.chkOfferUpload);
			this.grpGeneral.Controls.Add(this.chkOfferNotify);
			this.grpGeneral.Location = new System.Drawing.Point(8, 8);
			this.grpGeneral.Name = "grpGeneral";
			this.grpGeneral.Size = new System.Drawing.Size(448, 96);
			this.grpGeneral.TabIndex = 0;
			this.grpGeneral.TabStop = false;
			this.grpGeneral.Text = "General";
			// 
			// lblVirtualFolders
			// 
			this.lblVirtualFolders.Location = new System.Drawing.Point(8, 24);
			this.lblVirtualFolders.Name = "lblVirtualFolders";
			this.lblVirtualFolders.Size = new System.Drawing.Size(144, 16);
			this.lblVirtualFolders.TabIndex = 0;
			this.lblVirtualFolders.Text = "Files in a virtual folder:";
			// 
			// nudVirtualFolders
			// 
			this.nudVirtualFolders.Location = new System.Drawing.Point(160, 22);
			this.nudVirtualFolders.Maximum = new System.Decimal(new int[] {100000, 0, 0, 0});
			this.nudVirtualFolders.Minimum = new System.Decimal(new int[] {1, 0, 0, 0});
			this.nudVirtualFolders.Name = "nudVirtualFolders";
			this.nudVirtualFolders.Size = new System.Drawing.Size(72, 20);
			this.nudVirtualFolders.TabIndex = 1;
			this.nudVirtualFolders.Value = new System.Decimal(new int[] {100, 0, 0, 0});
			// 
			// lblRememberSites
			// 
			this.lblRememberSites.Location = new System.Drawing.Point(8, 50);
			this.lblRememberSites.Name = "lblRememberSites";
			this.lblRememberSites.Size = new System.Drawing.Size(144, 16);
			this.lblRememberSites.TabIndex = 2;
			this.lblRememberSites.Text = "Recent sites to remember:";
			// 
			// nudRememberSites
			// 
			this.nudRememberSites.Location = new System.Drawing.Point(160, 48);
			this.nudRememberSites.Maximum = new System.Decimal(new int[] {99, 0, 0, 0});
			this.nudRememberSites.Name = "nudRememberSites";
			this.nudRememberSites.Size = new System.Drawing.Size(72, 20);
			this.nudRememberSites.TabIndex = 3;
			this.nudRememberSites.Value = new System.Decimal(new int[] {10, 0, 0, 0});
			// 
			// chkOfferSave
			// 
			this.chkOfferSave.Location = new System.Drawing.Point(256, 24);
			this.chkOfferSave.Name = "chkOfferSave";
			this.chkOfferSave.Size = new System.Drawing.Size(184, 16);
			this.chkOfferSave.TabIndex = 4;
			this.chkOfferSave.Text = "Offer to save on exit";
			// 
			// chkOfferUpload
			// 
			this.chkOfferUpload.Location = new System.Drawing.Point(256, 48);
			this.chkOfferUpload.Name = "chkOfferUpload";
			this.chkOfferUpload.Size = new System.Drawing.Size(184, 16);
			this.chkOfferUpload.TabIndex = 5;
			this.chkOfferUpload.Text = "Offer to upload after saving";
			// 
			// chkOfferNotify
			// 
			this.chkOfferNotify.Location = new System.Drawing.Point(256, 72);
			this.chkOfferNotify.Name = "chkOfferNotify";
			this.chkOfferNotify.Size = new System.Drawing.Size(184, 16);
			this.chkOfferNotify.TabIndex = 6;
			this.chkOfferNotify.Text = "Offer to notify Google after upload";
			// 
			// grpSpider
			// 
			this.grpSpider.Controls.Add(this.lblThreads);
			this.grpSpider.Controls.Add(this.nudThreads);
			this.grpSpider.Controls.Add(this.chkSpiderImages);
			this.grpSpider.Controls.Add(this.lblIgnoreQuery);
			this.grpSpider.Controls.Add(this.txtIgnoreQuery);
			this.grpSpider.Location = new System.Drawing.Point(8, 112);
			this.grpSpider.Name = "grpSpider";
			this.grpSpider.Size = new System.Drawing.Size(448, 80);
			this.grpSpider.TabIndex = 1;
			this.grpSpider.TabStop = false;
			this.grpSpider.Text = "Spider";
			// 
			// lblThreads
			// 
			this.lblThreads.Location = new System.Drawing.Point(8, 24);
			this.lblThreads.Name = "lblThreads";
			this.lblThreads.Size = new System.Drawing.Size(144, 16);
			this.lblThreads.TabIndex = 0;
			this.lblThreads.Text = "Spider threads:";
			// 
			// nudThreads
			// 
			this.nudThreads.Location = new System.Drawing.Point(160, 22);
			this.nudThreads.Maximum = new System.Decimal(new int[] {20, 0, 0, 0});
			this.nudThreads.Minimum = new System.Decimal(new int[] {1, 0, 0, 0});
			this.nudThreads.Name = "nudThreads";
			this.nudThreads.Size = new System.Drawing.Size(72, 20);
			this.nudThreads.TabIndex = 1;
			this.nudThreads.Value = new System.Decimal(new int[] {4, 0, 0, 0});
			// 
			// chkSpiderImages
			// 
			this.chkSpiderImages.Location = new System.Drawing.Point(256, 24);
			this.chkSpiderImages.Name = "chkSpiderImages";
			this.chkSpiderImages.Size = new System.Drawing.Size(184, 16);
			this.chkSpiderImages.TabIndex = 2;
			this.chkSpiderImages.Text = "Include images";
			// 
			// lblIgnoreQuery
			// 
			this.lblIgnoreQuery.Location = new System.Drawing.Point(8, 50);
			this.lblIgnoreQuery.Name = "lblIgnoreQuery";
			this.lblIgnoreQuery.Size = new System.Drawing.Size(144, 16);
			this.lblIgnoreQuery.TabIndex = 3;
			this.lblIgnoreQuery.Text = "Ignore query attributes:";
			// 
			// txtIgnoreQuery
			// 
			this.txtIgnoreQuery.Location = new System.Drawing.Point(160, 48);
			this.txtIgnoreQuery.Name = "txtIgnoreQuery";
			this.txtIgnoreQuery.Size = new System.Drawing.Size(280, 20);
			this.txtIgnoreQuery.TabIndex = 4;
			this.txtIgnoreQuery.Text = "";
			// 
			// grpFileTypes
			// 
			this.grpFileTypes.Controls.Add(this.lblStatic);
			this.grpFileTypes.Controls.Add(this.txtStatic);
			this.grpFileTypes.Controls.Add(this.lblDynamic);
			this.grpFileTypes.Controls.Add(this.txtDynamic);
			this.grpFileTypes.Controls.Add(this.lblXml);
			this.grpFileTypes.Controls.Add(this.txtXml);
			this.grpFileTypes.Controls.Add(this.lblImages);
			this.grpFileTypes.Controls.Add(this.txtImages);
			this.grpFileTypes.Controls.Add(this.lblAudioVideo);
			this.grpFileTypes.Controls.Add(this.txtAudioVideo);
			this.grpFileTypes.Controls.Add(this.lblCompressed);
			this.grpFileTypes.Controls.Add(this.txtCompressed);
			this.grpFileTypes.Location = new System.Drawing.Point(8, 200);
			this.grpFileTypes.Name = "grpFileTypes";
			this.grpFileTypes.Size = new System.Drawing.Size(448, 176);
			this.grpFileTypes.TabIndex = 2;
			this.grpFileTypes.TabStop = false;
			this.grpFileTypes.Text = "File Types (extensions, separated by commas)";
			// 
			// lblStatic
			// 
			this.lblStatic.Location = new System.Drawing.Point(8, 26);
			this.lblStatic.Name = "lblStatic";
			this.lblStatic.Size = new System.Drawing.Size(144, 16);
			this.lblStatic.TabIndex = 0;
			this.lblStatic.Text = "Static web content:";
			// 
			// txtStatic
			// 
			this.txtStatic.Location = new System.Drawing.Point(160, 24);
			this.txtStatic.Name = "txtStatic";
			this.txtStatic.Size = new System.Drawing.Size(280, 20);
			this.txtStatic.TabIndex = 1;
			this.txtStatic.Text = "";
			// 
			// lblDynamic
			// 
			this.lblDynamic.Location = new System.Drawing.Point(8, 50);
			this.lblDynamic.Name = "lblDynamic";
			this.lblDynamic.Size = new System.Drawing.Size(144, 16);
			this.lblDynamic.TabIndex = 2;
			this.lblDynamic.Text = "Dynamic web content:";
			// 
			// txtDynamic
			// 
			this.txtDynamic.Location = new System.Drawing.Point(160, 48);
			this.txtDynamic.Name = "txtDynamic";
			this.txtDynamic.Size = new System.Drawing.Size(280, 20);
			this.txtDynamic.TabIndex = 3;
			this.txtDynamic.Text = "";
			// 
			// lblXml
			// 
			this.lblXml.Location = new System.Drawing.Point(8, 74);
			this.lblXml.Name = "lblXml";
			this.lblXml.Size = new System.Drawing.Size(144, 16);
			this.lblXml.TabIndex = 4;
			this.lblXml.Text = "XML files:";
			// 
			// txtXml
			// 
			this.txtXml.Location = new System.Drawing.Point(160, 72);
			this.txtXml.Name = "txtXml";
			this.txtXml.Size = new System.Drawing.Size(280, 20);
			this.txtXml.TabIndex = 5;
			this.txtXml.Text = "";
			// 
			// lblImages
			// 
			this.lblImages.Location = new System.Drawing.Point(8, 98);
			this.lblImages.Name = "lblImages";
			this.lblImages.Size = new System.Drawing.Size(144, 16);
			this.lblImages.TabIndex = 6;
			this.lblImages.Text = "Images:";
			// 
			// txtImages
			// 
			this.txtImages.Location = new System.Drawing.Point(160, 96);
			this.txtImages.Name = "txtImages";
			this.txtImages.Size = new System.Drawing.Size(280, 20);
			this.txtImages.TabIndex = 7;
			this.txtImages.Text = "";
			// 
			// lblAudioVideo
			// 
			this.lblAudioVideo.Location = new System.Drawing.Point(8, 122);
			this.lblAudioVideo.Name = "lblAudioVideo";
			this.lblAudioVideo.Size = new System.Drawing.Size(144, 16);
			this.lblAudioVideo.TabIndex = 8;
			this.lblAudioVideo.Text = "Audio and video:";
			// 
			// txtAudioVideo
			// 
			this.txtAudioVideo.Location = new System.Drawing.Point(160, 120);
			this.txtAudioVideo.Name = "txtAudioVideo";
			this.txtAudioVideo.Size = new System.Drawing.Size(280, 20);
			this.txtAudioVideo.TabIndex = 9;
			this.txtAudioVideo.Text = "";
			// 
			// lblCompressed
			// 
			this.lblCompressed.Location = new System.Drawing.Point(8, 146);
			this.lblCompressed.Name = "lblCompressed";
			this.lblCompressed.Size = new System.Drawing.Size(144, 16);
			this.lblCompressed.TabIndex = 10;
			this.lblCompressed.Text = "Compressed files:";
			// 
			// txtCompressed
			// 
			this.txtCompressed.Location = new System.Drawing.Point(160, 144);
			this.txtCompressed.Name = "txtCompressed";
			this.txtCompressed.Size = new System.Drawing.Size(280, 20);
			this.txtCompressed.TabIndex = 11;
			this.txtCompressed.Text = "";
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(296, 384);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(376, 384);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// 
			// Options
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(464, 416);
			this.Controls.Add(this.grpGeneral);
			this.Controls.Add(this.grpSpider);
			this.Controls.Add(this.grpFileTypes);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Options";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
			this.VisibleChanged += new System.EventHandler(this.Options_VisibleChanged);
			this.grpGeneral.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nudVirtualFolders)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudRememberSites)).EndInit();
			this.grpSpider.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nudThreads)).EndInit();
			this.grpFileTypes.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Puts the kept values into the controls.
		/// </summary>
		private void ShowSettings()
		{
			// Setting Value outside Minimum to Maximum throws ArgumentOutOfRangeException, so each
			// count is held to its control's range first: a stored 250000 folders shows as 100000,
			// 150 sites as 99, 0 threads as 1. Folders need only the upper bound because the
			// constructor already made them at least 1.
			nudVirtualFolders.Value = Math.Min(c_virtualfoldercount, (int)nudVirtualFolders.Maximum);
			nudRememberSites.Value = Math.Max(Math.Min(c_remembersites, 99), 0);
			nudThreads.Value = Math.Max(Math.Min(c_spiderthreads, 20), 1);
			chkSpiderImages.Checked = c_spiderimages;
			txtIgnoreQuery.Text = c_ignorequeryattributes;
			chkOfferSave.Checked = c_offersaveonexit;
			chkOfferUpload.Checked = c_offeruploadonsave;
			chkOfferNotify.Checked = c_offernotifyonupload;
			txtStatic.Text = c_static;
			txtDynamic.Text = c_dynamic;
			txtXml.Text = c_xml;
			txtImages.Text = c_images;
			txtAudioVideo.Text = c_audiovideo;
			txtCompressed.Text = c_compressed;
		}

		/// <summary>
		/// Lower case, no spaces, and a comma after the last entry: " .HTM, .Html" becomes
		/// ".htm,.html,".
		/// </summary>
		private string ExtensionList(string text)
		{
			// Trim(',') strips only outer commas, so ",.htm,,.php," becomes ".htm,,.php" and then
			// ".htm,,.php,"; input of only commas and spaces becomes "", which InList never
			// matches.
			string list = text.ToLower().Replace(" ", "").Trim(',');
			return list == "" ? "" : list + ",";
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// The controls show no decimal places, so casting their decimal values to int loses
			// nothing.
			c_virtualfoldercount = (int)nudVirtualFolders.Value;
			c_remembersites = (int)nudRememberSites.Value;
			c_spiderthreads = (int)nudThreads.Value;
			c_spiderimages = chkSpiderImages.Checked;
			// Only spaces are removed from the attribute list; case and empty entries stay as
			// typed.
			c_ignorequeryattributes = txtIgnoreQuery.Text.Replace(" ", "");
			c_offersaveonexit = chkOfferSave.Checked;
			c_offeruploadonsave = chkOfferUpload.Checked;
			c_offernotifyonupload = chkOfferNotify.Checked;
			c_static = ExtensionList(txtStatic.Text);
			c_dynamic = ExtensionList(txtDynamic.Text);
			c_xml = ExtensionList(txtXml.Text);
			c_images = ExtensionList(txtImages.Text);
			c_audiovideo = ExtensionList(txtAudioVideo.Text);
			c_compressed = ExtensionList(txtCompressed.Text);

			// Numbers and flags are stored as their ToString text, such as "4" and "True", and
			// read back through GetIntValue and GetBoolValue.
			c_registry.SetValue("VirtualFolderCount", c_virtualfoldercount.ToString());
			c_registry.SetValue("RememberSites", c_remembersites.ToString());
			c_registry.SetValue("SpiderThreads", c_spiderthreads.ToString());
			c_registry.SetValue("SpiderImages", c_spiderimages.ToString());
			c_registry.SetValue("IgnoreQueryAttributes", c_ignorequeryattributes);
			c_registry.SetValue("OfferSaveOnExit", c_offersaveonexit.ToString());
			c_registry.SetValue("OfferUploadOnSave", c_offeruploadonsave.ToString());
			c_registry.SetValue("OfferNotifyOnUpload", c_offernotifyonupload.ToString());
			c_registry.SetValue("StaticWebContent", c_static);
			c_registry.SetValue("DynamicWebContent", c_dynamic);
			c_registry.SetValue("XmlFiles", c_xml);
			c_registry.SetValue("ImageFiles", c_images);
			c_registry.SetValue("AudioVideoFiles", c_audiovideo);
			c_registry.SetValue("CompressedFiles", c_compressed);
		}

		/// <summary>
		/// The dialog opens on the kept values, so what Cancel left behind is dropped.
		/// </summary>
		private void Options_VisibleChanged(object sender, System.EventArgs e)
		{
			if (Visible)
				ShowSettings();
		}
	}
}

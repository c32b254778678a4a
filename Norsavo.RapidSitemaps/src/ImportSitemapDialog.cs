/*
 * Imports page entries for a sitemap from a Sitemap XML file or a plain list of URLs, read from a
 * local file or downloaded from an address, either of which may be gzip-compressed. The Import
 * button resets the shared state, then ParseXml or ParseTextFile fills c_mapfiles, following a
 * sitemap index into each child sitemap by calling ParseXml again. Problems are gathered as lines
 * in c_error instead of stopping the import, and shown afterwards. CreateRadioButtons then offers
 * base addresses from the host down through the folders that all imported URLs share, and OK
 * stores the checked one. Callers read BaseSite, BaseUri and MapFiles once the dialog returns OK.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Xml;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.GZip;
using Norsavo.LicenceManager;

namespace Norsavo.RapidSitemaps
{
	public class ImportSitemapDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnFolder;
		private System.Windows.Forms.TextBox txtLocalFolder;
		private System.Windows.Forms.Label lblLocal;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.GroupBox grpSiteUrls;
		private System.Windows.Forms.PictureBox picGlobe;
		private System.Windows.Forms.Panel pnlSiteUrls;
		private System.Windows.Forms.RadioButton rdbSiteUrl;
		private System.Windows.Forms.Button btnImport;
		private System.Windows.Forms.Label lblCurrentUrl;
		private System.Windows.Forms.Label lblImportedText;
		private System.Windows.Forms.Label lblImported;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.OpenFileDialog dlgSiteMap;
		private System.Windows.Forms.Panel pnlCurrentUrl;
		private System.Windows.Forms.ComboBox lstUrl;
		private System.Windows.Forms.RadioButton rdbUseFile;
		private System.Windows.Forms.RadioButton rdbUseUrl;
		private System.Windows.Forms.Label lblError;
		private System.Windows.Forms.GroupBox grpImport;
		private System.Windows.Forms.Label lblBase;
		private System.Windows.Forms.RadioButton rdbXML;
		private System.Windows.Forms.RadioButton rdbText;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private string c_basesite;
		private System.Uri c_baseuri;
		private ArrayList c_mapfiles;
		/// <summary>
		/// The entry being filled while the XML is read; the validation handler sets it to null so
		/// the entry in error is not kept.
		/// </summary>
		private MapFile c_current = null;
		/// <summary>
		/// Each recorded problem is appended as a new line starting with "\r\n* ".
		/// </summary>
		private string c_error = "";
		private int c_imported = 0;
		/// <summary>
		/// After an import, item 0 is always the designer's rdbSiteUrl and the rest are buttons
		/// created at run time.
		/// </summary>
		private ArrayList c_radios = null;

		/// <summary>
		/// Each recent site is offered as the gzip sitemap at its root; an entry without a trailing
		/// slash gets one first, so both forms give the same address.
		/// </summary>
		public ImportSitemapDialog()
		{
			InitializeComponent();

			RegistryManager regmanager = MainForm.Options.Registry;
			string[] items = regmanager.GetRecent("RecentSites", MainForm.Options.RememberSites);

			if(items != null) 
			{
				foreach(string item in items)
				{
					lstUrl.Items.Add(item + (item.EndsWith("/")?"":"/") + "sitemap.xml.gz");
				}
			}
		}

		/// <summary>
		/// Gets the selected base site address
		/// </summary>
		public string BaseSite
		{
			get
			{
				return c_basesite;
			}
		}

		/// <summary>
		/// Gets the selected base Uri
		/// </summary>
		public Uri BaseUri
		{
			get
			{
				return c_baseuri;
			}
		}

		/// <summary>
		/// Null until an import runs, and null again if an exception escapes the parsing in
		/// btnImport_Click.
		/// </summary>
		public ArrayList MapFiles
		{
			get
			{
				return c_mapfiles;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing) 
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ImportSitemapDialog));
            this.btnFolder = new System.Windows.Forms.Button();
            this.txtLocalFolder = new System.Windows.Forms.TextBox();
            this.lblLocal = new System.Windows.Forms.Label();
            this.dlgSiteMap = new System.Windows.Forms.OpenFileDialog();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.grpSiteUrls = new System.Windows.Forms.GroupBox();
            this.pnlSiteUrls = new System.Windows.Forms.Panel();
            this.lblError = new System.Windows.Forms.Label();
            this.rdbSiteUrl = new System.Windows.Forms.RadioButton();
            this.picGlobe = new System.Windows.Forms.PictureBox();
            this.lblBase = new System.Windows.Forms.Label();
            this.btnImport = new System.Windows.Forms.Button();
            this.grpImport = new System.Windows.Forms.GroupBox();
            this.lstUrl = new System.Windows.Forms.ComboBox();
            this.rdbUseUrl = new System.Windows.Forms.RadioButton();
            this.rdbUseFile = new System.Windows.Forms.RadioButton();
            this.pnlCurrentUrl = new System.Windows.Forms.Panel();
            this.lblCurrentUrl = new System.Windows.Forms.Label();
            this.lblImported = new System.Windows.Forms.Label();
            this.lblImportedText = new System.Windows.Forms.Label();
            this.rdbXML = new System.Windows.Forms.RadioButton();
            this.rdbText = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.grpSiteUrls.SuspendLayout();
            this.pnlSiteUrls.SuspendLayout();
            this.grpImport.SuspendLayout();
            this.pnlCurrentUrl.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnFolder
            // 
            this.btnFolder.Image = ((System.Drawing.Image)(resources.GetObject("btnFolder.Image")));
            this.btnFolder.ImageAlign = System.Drawing.ContentAlignment.BottomRight;
            this.btnFolder.Location = new System.Drawing.Point(416, 48);
            this.btnFolder.Name = "btnFolder";
            this.btnFolder.Size = new System.Drawing.Size(24, 24);
            this.btnFolder.TabIndex = 18;
            this.btnFolder.Click += new System.EventHandler(this.btnFolder_Click);
            // 
            // txtLocalFolder
            // 
            this.txtLocalFolder.BackColor = System.Drawing.SystemColors.Window;
            this.txtLocalFolder.Location = new System.Drawing.Point(88, 48);
            this.txtLocalFolder.Name = "txtLocalFolder";
            this.txtLocalFolder.ReadOnly = true;
            this.txtLocalFolder.Size = new System.Drawing.Size(320, 20);
            this.txtLocalFolder.TabIndex = 17;
            this.txtLocalFolder.Text = "";
            // 
            // lblLocal
            // 
            this.lblLocal.Location = new System.Drawing.Point(8, 50);
            this.lblLocal.Name = "lblLocal";
            this.lblLocal.Size = new System.Drawing.Size(72, 16);
            this.lblLocal.TabIndex = 16;
            this.lblLocal.Text = "Sitemap File:";
            // 
            // dlgSiteMap
            // 
            this.dlgSiteMap.Filter = "Sitemap File (*.xml)|*.xml;*.xml.gz|URL List (*.txt)|*.txt;*.txt.gz";
            this.dlgSiteMap.Title = "Select Sitemap File";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(384, 384);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 20;
            this.btnCancel.Text = "Cancel";
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Enabled = false;
            this.btnOk.Location = new System.Drawing.Point(304, 384);
            this.btnOk.Name = "btnOk";
            this.btnOk.TabIndex = 19;
            this.btnOk.Text = "Ok";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // grpSiteUrls
            // 
            this.grpSiteUrls.Controls.Add(this.pnlSiteUrls);
            this.grpSiteUrls.Controls.Add(this.picGlobe);
            this.grpSiteUrls.Controls.Add(this.lblBase);
            this.grpSiteUrls.Location = new System.Drawing.Point(8, 288);
            this.grpSiteUrls.Name = "grpSiteUrls";
            this.grpSiteUrls.Size = new System.Drawing.Size(448, 88);
            this.grpSiteUrls.TabIndex = 21;
            this.grpSiteUrls.TabStop = false;
            this.grpSiteUrls.Text = "Site Url";
            // 
            // pnlSiteUrls
            // 
            this.pnlSiteUrls.AutoScroll = true;
            this.pnlSiteUrls.Controls.Add(this.lblError);
            this.pnlSiteUrls.Controls.Add(this.rdbSiteUrl);
            this.pnlSiteUrls.Location = new System.Drawing.Point(56, 32);
            this.pnlSiteUrls.Name = "pnlSiteUrls";
            this.pnlSiteUrls.Size = new System.Drawing.Size(384, 48);
            this.pnlSiteUrls.TabIndex = 14;
            // 
            // lblError
            // 
            this.lblError.ForeColor = System.Drawing.Color.Red;
            this.lblError.Location = new System.Drawing.Point(-8, -16);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(384, 48);
            this.lblError.TabIndex = 1;
            this.lblError.Text = "This sitemap contains no valid urls. Please try again.";
            this.lblError.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblError.Visible = false;
            // 
            // rdbSiteUrl
            // 
            this.rdbSiteUrl.Location = new System.Drawing.Point(8, 0);
            this.rdbSiteUrl.Name = "rdbSiteUrl";
            this.rdbSiteUrl.Size = new System.Drawing.Size(348, 16);
            this.rdbSiteUrl.TabIndex = 0;
            this.rdbSiteUrl.Visible = false;
            // 
            // picGlobe
            // 
            this.picGlobe.Image = ((System.Drawing.Image)(resources.GetObject("picGlobe.Image")));
            this.picGlobe.Location = new System.Drawing.Point(8, 16);
            this.picGlobe.Name = "picGlobe";
            this.picGlobe.Size = new System.Drawing.Size(40, 40);
            this.picGlobe.TabIndex = 13;
            this.picGlobe.TabStop = false;
            // 
            // lblBase
            // 
            this.lblBase.Location = new System.Drawing.Point(64, 16);
            this.lblBase.Name = "lblBase";
            this.lblBase.Size = new System.Drawing.Size(336, 16);
            this.lblBase.TabIndex = 2;
            this.lblBase.Text = "Please select the Base Url for this site";
            this.lblBase.Visible = false;
            // 
            // btnImport
            // 
            this.btnImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnImport.Enabled = false;
            this.btnImport.Location = new System.Drawing.Point(360, 16);
            this.btnImport.Name = "btnImport";
            this.btnImport.TabIndex = 22;
            this.btnImport.Text = "Import";
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // grpImport
            // 
            this.grpImport.Controls.Add(this.lstUrl);
            this.grpImport.Controls.Add(this.rdbUseUrl);
            this.grpImport.Controls.Add(this.rdbUseFile);
            this.grpImport.Controls.Add(this.lblLocal);
            this.grpImport.Controls.Add(this.txtLocalFolder);
            this.grpImport.Controls.Add(this.btnFolder);
            this.grpImport.Location = new System.Drawing.Point(8, 8);
            this.grpImport.Name = "grpImport";
            this.grpImport.Size = new System.Drawing.Size(448, 80);
            this.grpImport.TabIndex = 23;
            this.grpImport.TabStop = false;
            this.grpImport.Text = "Source";
            // 
            // lstUrl
            // 
            this.lstUrl.Location = new System.Drawing.Point(88, 48);
            this.lstUrl.Name = "lstUrl";
            this.lstUrl.Size = new System.Drawing.Size(352, 21);
            this.lstUrl.TabIndex = 29;
            this.lstUrl.Text = "http://";
            this.lstUrl.Visible = false;
            this.lstUrl.SelectionChangeCommitted += new System.EventHandler(this.lstUrl_SelectionChangeCommitted);
            this.lstUrl.Validating += new System.ComponentModel.CancelEventHandler(this.lstUrl_Validating);
            // 
            // rdbUseUrl
            // 
            this.rdbUseUrl.Image = ((System.Drawing.Image)(resources.GetObject("rdbUseUrl.Image")));
            this.rdbUseUrl.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.rdbUseUrl.Location = new System.Drawing.Point(232, 16);
            this.rdbUseUrl.Name = "rdbUseUrl";
            this.rdbUseUrl.Size = new System.Drawing.Size(144, 24);
            this.rdbUseUrl.TabIndex = 28;
            this.rdbUseUrl.Text = "      Import From url";
            this.rdbUseUrl.Click += new System.EventHandler(this.rdbUseFile_Click);
            // 
            // rdbUseFile
            // 
            this.rdbUseFile.Checked = true;
            this.rdbUseFile.Image = ((System.Drawing.Image)(resources.GetObject("rdbUseFile.Image")));
            this.rdbUseFile.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.rdbUseFile.Location = new System.Drawing.Point(88, 16);
            this.rdbUseFile.Name = "rdbUseFile";
            this.rdbUseFile.Size = new System.Drawing.Size(144, 24);
            this.rdbUseFile.TabIndex = 27;
            this.rdbUseFile.TabStop = true;
            this.rdbUseFile.Text = "       Import From file";
            this.rdbUseFile.Click += new System.EventHandler(this.rdbUseFile_Click);
            // 
            // pnlCurrentUrl
            // 
            this.pnlCurrentUrl.AutoScroll = true;
            this.pnlCurrentUrl.Controls.Add(this.lblCurrentUrl);
            this.pnlCurrentUrl.Location = new System.Drawing.Point(8, 40);
            this.pnlCurrentUrl.Name = "pnlCurrentUrl";
            this.pnlCurrentUrl.Size = new System.Drawing.Size(432, 80);
            this.pnlCurrentUrl.TabIndex = 26;
            // 
            // lblCurrentUrl
            // 
            this.lblCurrentUrl.Location = new System.Drawing.Point(0, 0);
            this.lblCurrentUrl.Name = "lblCurrentUrl";
            this.lblCurrentUrl.Size = new System.Drawing.Size(414, 80);
            this.lblCurrentUrl.TabIndex = 23;
            // 
            // lblImported
            // 
            this.lblImported.Location = new System.Drawing.Point(336, 16);
            this.lblImported.Name = "lblImported";
            this.lblImported.Size = new System.Drawing.Size(100, 16);
            this.lblImported.TabIndex = 25;
            this.lblImported.Text = "0";
            // 
            // lblImportedText
            // 
            this.lblImportedText.Location = new System.Drawing.Point(280, 16);
            this.lblImportedText.Name = "lblImportedText";
            this.lblImportedText.Size = new System.Drawing.Size(56, 16);
            this.lblImportedText.TabIndex = 24;
            this.lblImportedText.Text = "Imported:";
            // 
            // rdbXML
            // 
            this.rdbXML.Checked = true;
            this.rdbXML.Image = ((System.Drawing.Image)(resources.GetObject("rdbXML.Image")));
            this.rdbXML.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.rdbXML.Location = new System.Drawing.Point(88, 16);
            this.rdbXML.Name = "rdbXML";
            this.rdbXML.Size = new System.Drawing.Size(176, 24);
            this.rdbXML.TabIndex = 0;
            this.rdbXML.TabStop = true;
            this.rdbXML.Text = "       Sitemap XML File";
            // 
            // rdbText
            // 
            this.rdbText.Image = ((System.Drawing.Image)(resources.GetObject("rdbText.Image")));
            this.rdbText.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.rdbText.Location = new System.Drawing.Point(232, 16);
            this.rdbText.Name = "rdbText";
            this.rdbText.Size = new System.Drawing.Size(184, 24);
            this.rdbText.TabIndex = 1;
            this.rdbText.Text = "       URL List File";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.pnlCurrentUrl);
            this.groupBox1.Controls.Add(this.lblImportedText);
            this.groupBox1.Controls.Add(this.lblImported);
            this.groupBox1.Location = new System.Drawing.Point(8, 152);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(448, 128);
            this.groupBox1.TabIndex = 24;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Progress";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnImport);
            this.groupBox2.Controls.Add(this.rdbText);
            this.groupBox2.Controls.Add(this.rdbXML);
            this.groupBox2.Location = new System.Drawing.Point(8, 96);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(448, 48);
            this.groupBox2.TabIndex = 25;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Type";
            // 
            // ImportSitemapDialog
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(466, 416);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.grpImport);
            this.Controls.Add(this.grpSiteUrls);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportSitemapDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Import Sitemap";
            this.grpSiteUrls.ResumeLayout(false);
            this.pnlSiteUrls.ResumeLayout(false);
            this.grpImport.ResumeLayout(false);
            this.pnlCurrentUrl.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

		#endregion

		/// <summary>
		/// The file filter follows the chosen type, and Import becomes usable once a file has been
		/// picked.
		/// </summary>
		private void btnFolder_Click(object sender, System.EventArgs e)
		{
            if (rdbXML.Checked)
                dlgSiteMap.Filter = "Sitemap File (*.xml)|*.xml;*.xml.gz";
            else
                dlgSiteMap.Filter = "URL List (*.txt)|*.txt;*.txt.gz";

			if(dlgSiteMap.ShowDialog() == DialogResult.OK)
			{
				txtLocalFolder.Text = dlgSiteMap.FileName;

				btnImport.Enabled = (txtLocalFolder.Text != "");
			}
		}

		private void rdbUseFile_Click(object sender, System.EventArgs e)
		{
			lstUrl.Visible = rdbUseUrl.Checked;
			txtLocalFolder.Visible = rdbUseFile.Checked;
			btnFolder.Visible = rdbUseFile.Checked;

			btnImport.Enabled = ( (rdbUseUrl.Checked && lstUrl.Text != "" && lstUrl.Text != "http://")
							  || (rdbUseFile.Checked && txtLocalFolder.Text != "") );
		}

		private void lstUrl_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				// The empty and the default "http://" text leave Import disabled, and focus may
				// leave the combo.
				Uri test = (lstUrl.Text == "" || lstUrl.Text == "http://") ? null : new Uri(lstUrl.Text);
				btnImport.Enabled = ( lstUrl.Text != "" && lstUrl.Text != "http://");
			}
			catch
			{
				MessageBox.Show(this, "Please enter a valid URL for the sitemap.", "Invalid URL", MessageBoxButtons.OK, MessageBoxIcon.Error);
				e.Cancel = true;
			}
		}

		/// <summary>
		/// A recent entry that does not parse as a Uri shows the message but cannot hold the
		/// selection back, as this event has no cancel flag.
		/// </summary>
		private void lstUrl_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			try
			{
				Uri test = new Uri(lstUrl.Text);
				btnImport.Enabled = ( lstUrl.Text != "" && lstUrl.Text != "http://");
			}
			catch
			{
				MessageBox.Show(this, "Please enter a valid URL for the sitemap.", "Invalid URL", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Runs before the form closes with OK; the first checked button in c_radios becomes the
		/// base, and AbsoluteUri gives its normalised text.
		/// </summary>
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			foreach(RadioButton rdb in c_radios)
			{
				if(rdb.Checked)
				{
					c_baseuri = new Uri(rdb.Text);
					c_basesite = c_baseuri.AbsoluteUri;
					break;
				}
			}
		}

		/// <summary>
		/// A local file is opened as it is; an address is downloaded whole into memory before
		/// reading starts.
		/// </summary>
		private XmlValidatingReader GetXmlStream(string path)
		{
			Stream stream = null;

			if(rdbUseFile.Checked)
			{
				stream = File.OpenRead(path);
				return GetXmlStream(stream, path);
			}

			lblCurrentUrl.Text += "Downloading " + path + "\r\n";
			// DoEvents lets the status label repaint, and lets a Cancel click through, while the
			// work runs on the UI thread.
			Application.DoEvents();

			WebClient web = new WebClient();
			stream = new MemoryStream(web.DownloadData(path));
			return GetXmlStream(stream, path);
		}

		/// <summary>
		/// Decompression is chosen only by a ".gz" ending on the path, not by the content.
		/// </summary>
		private XmlValidatingReader GetXmlStream(Stream stream, string path)
		{
			lblCurrentUrl.Text += "Importing " + path + "\r\n";
			Application.DoEvents();

			if(path.EndsWith(".gz"))
			{
				GZipInputStream gzstream = new GZipInputStream(stream);
				XmlTextReader reader = new XmlTextReader(gzstream);
				XmlValidatingReader valreader = new XmlValidatingReader(reader);
				// A resolver that holds only the well-known DTDs fetches no external DTD or entity
				// named by the document; a null one would leave the added schema unused.
				valreader.XmlResolver = new System.Xml.Resolvers.XmlPreloadedResolver();
				return valreader;
			}

			XmlTextReader txtreader = new XmlTextReader(stream);
			XmlValidatingReader txtvalreader = new XmlValidatingReader(txtreader);
			txtvalreader.XmlResolver = new System.Xml.Resolvers.XmlPreloadedResolver();
			return txtvalreader;
		}

		/// <summary>
		/// Follows the same file or download choice as GetXmlStream but returns a line reader.
		/// </summary>
		private StreamReader GetTextStream(string path)
		{
			Stream stream = null;

			if(rdbUseFile.Checked)
			{
				stream = File.OpenRead(path);
				return GetTextStream(stream, path);
			}

			lblCurrentUrl.Text += "Downloading " + path + "\r\n";
			Application.DoEvents();

			WebClient web = new WebClient();
			stream = new MemoryStream(web.DownloadData(lstUrl.Text));
			return GetTextStream(stream, path);
		}

		private StreamReader GetTextStream(Stream stream, string path)
		{
			lblCurrentUrl.Text += "Importing " + path + "\r\n";
			Application.DoEvents();

			if(path.EndsWith(".gz"))
			{
				GZipInputStream gzstream = new GZipInputStream(stream);
				return new StreamReader(gzstream);
			}

			return new StreamReader(stream);
		}

		/// <summary>
		/// Opens one sitemap, validates it against the schema embedded as
		/// "&lt;namespace&gt;.sitemapall.xsd", and reads it; any exception, including one from a
		/// child sitemap, becomes an error line and the reader is always closed.
		/// </summary>
		private void ParseXml(string url)
		{
			XmlValidatingReader valreader = null;
			try
			{
				valreader = GetXmlStream(url);
				// The schema, handler and validation type are all set before ParseSitemapXml makes
				// the first Read.
				valreader.Schemas.Add(
					null, new XmlTextReader(GetType().Assembly.GetManifestResourceStream(GetType().Namespace + ".sitemapall.xsd")));
				valreader.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(valreader_ValidationEventHandler);
				valreader.ValidationType = ValidationType.Schema;
				ParseSitemapXml(valreader);
			}
			catch(Exception ex)
			{
				c_error += "\r\n* " + ex.Message;
			}
			finally
			{
				if(valreader != null)
				{
					valreader.Close();
				}
			}
		}

		/// <summary>
		/// Each "url" start commits the previous entry if it has a Url and begins a new one; the
		/// other elements fill the current entry. Entries go to a local list and reach c_mapfiles
		/// only if the dialog was not cancelled.
		/// </summary>
		private void ParseSitemapXml(XmlValidatingReader valreader)
		{
			c_current = null;
			bool index = false;  // contains another sitemap
			ArrayList temp = new ArrayList();

			while(valreader.Read())
			{
				// Once "sitemapindex" is seen, every later "loc" names a child sitemap instead of
				// a page.
				if(valreader.IsStartElement("sitemapindex"))
					index = true;

				else if(valreader.IsStartElement("url"))
				{
					if(c_current != null && c_current.Url != null)
					{
						temp.Add(c_current);
						c_imported += 1;
						lblImported.Text = c_imported.ToString();
						Application.DoEvents();
					}

					c_current = new MapFile();								
				}

				else if(valreader.IsStartElement("loc") && valreader.Read())
				{
					if(index)
					{
						string url = valreader.Value;
						if(rdbUseFile.Checked)
						{
							// A local index's child is looked for under the index file's folder,
							// dropping the deepest directory each time while keeping the file
							// name: "/a/b/s.xml" tries "a\b\s.xml", then "a\s.xml", then "s.xml".
							Uri nUri = new Uri(valreader.Value);
							string path = Path.GetDirectoryName(txtLocalFolder.Text);
							string file = nUri.AbsolutePath.Trim(new char[]{'\\', '/'});
							while(!File.Exists(path + "\\" + file) && file.IndexOfAny(new char[]{'\\', '/'}) > -1)
							{
								string dir = Path.GetDirectoryName(file);
								int dirI = dir.LastIndexOfAny(new char[]{'\\', '/'});
								file = dir.Remove(dirI+1, dir.Length-dirI-1) + Path.GetFileName(file);
							}

							if(File.Exists(path + "\\" + file))
							{
								url = path + "\\" + file;
								ParseXml(url);
							}
							else
								c_error += "\r\n* " + Path.GetFileName(url) + " could not be found."; 
						}
						else
							ParseXml(url);
					}

					else if(c_current != null)
						c_current.UpdateUrl(valreader.Value);
				}

				else if(valreader.IsStartElement("lastmod") && valreader.Read())
				{
					if(c_current != null)
						c_current.LastUpdated = DateTime.Parse(valreader.Value);
				}

				else if(valreader.IsStartElement("changefreq") && valreader.Read())
				{
					if(c_current != null)
						c_current.ChangeFrequency = (ChangeFrequency)Enum.Parse(typeof(ChangeFrequency), valreader.Value, true);
				}

				else if(valreader.IsStartElement("priority") && valreader.Read())
				{
					if(c_current != null)
						c_current.Priority = float.Parse(valreader.Value, CultureInfo.InvariantCulture);
				}

				// Cancel stops mid-file, and nothing from this file is then kept.
				if(this.DialogResult == DialogResult.Cancel)
					return;

			}

			// The last entry has no following "url" to commit it, so it is added here.
			if((c_current != null) && (c_current.Url != null) )
			{
				temp.Add(c_current);
				c_current = null;
				c_imported += 1;
				lblImported.Text = c_imported.ToString();
				Application.DoEvents();
			}

			if(this.DialogResult != DialogResult.Cancel)
				c_mapfiles.AddRange(temp);

		}

		private void valreader_ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e) 
		{
			c_error += "\r\n* " + e.Message;
			c_current = null;
		}

		/// <summary>
		/// Each line becomes one entry; a line whose MapFile construction throws is recorded and
		/// skipped, and reading goes on with the next.
		/// </summary>
		private void ParseTextFile(string path)
		{
			StreamReader valreader = null;
			ArrayList temp = new ArrayList();

			try
			{				
				valreader = GetTextStream(path);
				string data = valreader.ReadLine();

				while(data != null)
				{
					try
					{
						MapFile txt = new MapFile(data);
						temp.Add(txt);
						c_imported += 1;
						lblImported.Text = c_imported.ToString();

						Application.DoEvents();
						data = valreader.ReadLine();

						// A cancel returns before the list is added, so the finally block still
						// closes the reader.
						if(this.DialogResult == DialogResult.Cancel)
							return;
					}
					catch(Exception txtex)
					{
						c_error += "\r\n* " + txtex.Message;
						data = valreader.ReadLine();
					}
				}
				if(this.DialogResult != DialogResult.Cancel)
					c_mapfiles.AddRange(temp);
			}
			catch(Exception ex)
			{
				c_error += "\r\n* " + ex.Message;
			}
			finally
			{
				if(valreader != null)
				{
					valreader.Close();
				}
			}
		}

		/// <summary>
		/// Each import starts from an empty list, count and error text, and always rebuilds the
		/// base choices, so an earlier result never carries over.
		/// </summary>
		private void btnImport_Click(object sender, System.EventArgs e)
		{
			c_mapfiles = new ArrayList();
			c_imported = 0;
			c_error = "";
			lblCurrentUrl.Text = "";
			try
			{
				btnImport.Enabled = false;
				this.Cursor = Cursors.WaitCursor;
				lblError.Visible = false;
				lblCurrentUrl.ForeColor = Color.Black;

				// Only a local file is checked for existence; a download failure surfaces as an
				// error line instead.
				if((rdbUseFile.Checked && File.Exists(txtLocalFolder.Text)) || rdbUseUrl.Checked)
				{
					try
					{
						if(rdbXML.Checked)
						{
							if(rdbUseFile.Checked)
								ParseXml(txtLocalFolder.Text);
							else
								ParseXml(lstUrl.Text);
						}

						else
						{
							if(rdbUseFile.Checked)
								ParseTextFile(txtLocalFolder.Text);
							else
								ParseTextFile(lstUrl.Text);
						}
					}
					catch(Exception ex)
					{
						c_error += "\r\n* " + ex.Message;
						c_mapfiles = null;
					}

					lblCurrentUrl.Text += "Completed";

					if(c_error != "")
					{
						lblCurrentUrl.Text = "The following errors were reported:" + c_error;
						lblCurrentUrl.ForeColor = Color.Firebrick;
						Graphics g = lblCurrentUrl.CreateGraphics();
						// The label is sized to the error text wrapped at its width; a measured 45
						// gives 45 + 5 = 50.
						int h = (int) g.MeasureString(c_error, lblCurrentUrl.Font, lblCurrentUrl.Width).Height;
						lblCurrentUrl.Height = h + (h % 8);
						g.Dispose();
					}

					CreateRadioButtons();
				}
				else
					MessageBox.Show(this, "The program could not find the file you specified:\r\n\r\n" + txtLocalFolder.Text, "File Not Found", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				btnImport.Enabled = true;
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Builds the base address choices from the imported entries, or shows the no-URLs error
		/// when there are none.
		/// </summary>
		private void CreateRadioButtons()
		{
			// The radio buttons of an earlier import leave the panel; rdbSiteUrl is reused.
			if(c_radios != null)
			{
				// Starts at 1 so the designer's rdbSiteUrl stays and is reused.
				for(int i = 1; i < c_radios.Count; i++)
					((RadioButton)c_radios[i]).Dispose();
			}

			if(c_mapfiles != null && c_mapfiles.Count > 0)
			{
				//create temporary uri to store url & base uri merge
				MapFile map = (MapFile)c_mapfiles[0];
				// Keeps the Url text from its start through the authority, so the scheme and any
				// port stay as written and the path is dropped.
				string baseuri = map.Url.Substring(0, map.Url.IndexOf(map.Uri.Authority) + map.Uri.Authority.Length);
				// The first URL's folder, without its file name, is where the narrowing starts.
				string path = map.Uri.AbsolutePath.Substring(0, map.Uri.AbsolutePath.LastIndexOf('/') + 1);

				//loop through all the urls and create a list of common sub-directories
				for(int i = 1; i < c_mapfiles.Count; i++)
				{
					map = (MapFile)c_mapfiles[i];
					// Keeps the segments that are equal in both paths up to the first difference,
					// narrowing with every URL. "/a/b/x.html" and "/a/b/y.html" give "/a/b/".
					string[] split1 = path.Split(new char[]{'\\', '/'});
					// PathAndQuery is compared, so a query stays part of the last segment.
					string[] split2 = map.Uri.PathAndQuery.Split(new char[]{'\\', '/'});

					path = "";
					for(int j = 0; j < split1.Length; j++)
					{
						if(split2.Length > j && split1[j] == split2[j])
							path += split2[j] + "/";
						else
							break;
					}
				}

				//work out if we need to add more radiobuttons
				pnlSiteUrls.SuspendLayout();
				rdbSiteUrl.Text = baseuri + "/";
				rdbSiteUrl.Visible = true;

				c_radios = new ArrayList();
				c_radios.Add(rdbSiteUrl);

				if(path != "")
				{
					Graphics g = pnlSiteUrls.CreateGraphics();
					// Each non-empty segment adds a button one folder deeper, stacked under the
					// one before: a path of "/a/b/" gives the host, host plus "a/", and host plus
					// "a/b/".
					string[] parts = path.Split("/".ToCharArray());

					foreach(string part in parts)
					{
						if(part != "")
						{
							RadioButton oldrdb = (RadioButton)c_radios[c_radios.Count-1];
							RadioButton rdb = new RadioButton();

							rdb.Text = oldrdb.Text + part + "/";
							rdb.Left = 8;
							rdb.Top = oldrdb.Bottom+1;
							rdb.Width = 348;
							int h = (int) g.MeasureString(rdb.Text, rdb.Font, rdb.Width).Height;
							rdb.Height = h + (h % 8);
							pnlSiteUrls.Controls.Add(rdb);

							c_radios.Add(rdb);
						}
					}
					g.Dispose();
				}
				// The deepest common folder is checked by default and scrolled into view.
				RadioButton radio = (RadioButton)c_radios[c_radios.Count-1];
				radio.Checked = true;

				pnlSiteUrls.ScrollControlIntoView(radio);
				pnlSiteUrls.ResumeLayout();


				lblBase.Visible = true;
				grpSiteUrls.Enabled= true;
				btnOk.Enabled = true;
			}
			else
			{
				lblError.Visible = true;
				// An earlier import's base addresses are gone, so OK waits for an import that
				// succeeds.
				btnOk.Enabled = false;
			}


		}

	}
}

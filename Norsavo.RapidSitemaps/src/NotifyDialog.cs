/*
 * Suggests a sitemap address from MainForm's site and file names, then on Notify sends one
 * blocking request to the ping address with the sitemap appended and writes the outcome into a
 * label, black for an answer and red for a refusal or failure.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Net;
using System.Web;
using System.Windows.Forms;

namespace Norsavo.RapidSitemaps
{
	/// <summary>
	/// Sends Google's sitemap ping for the saved sitemap, or for an address the user types, and
	/// shows the answer.
	/// </summary>
	public class NotifyDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblInstructions;
		private System.Windows.Forms.Label lblSitemap;
		private System.Windows.Forms.TextBox txtSitemap;
		private System.Windows.Forms.Label lblResult;
		private System.Windows.Forms.Button btnNotify;
		private System.Windows.Forms.Button btnClose;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// The ping address is a setting, so it can point at another server.
		/// </summary>
		private const string NOTIFYURL = "http://www.google.com/webmasters/sitemaps/ping?sitemap=";

		public NotifyDialog()
		{
			InitializeComponent();

			// The file name resolves against the site like a link: a site ending in "/shop/" with
			// "sitemap.xml" gives ".../shop/sitemap.xml", but "/shop" without the slash gives
			// ".../sitemap.xml". With no site the box keeps its designer text.
			if (MainForm.BaseSite != null && MainForm.GoogleFile != null)
				txtSitemap.Text = new Uri(new Uri(MainForm.BaseSite), MainForm.GoogleFile).AbsoluteUri;
			else if (MainForm.BaseSite != null)
				txtSitemap.Text = MainForm.BaseSite;
		}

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
			this.lblInstructions = new System.Windows.Forms.Label();
			this.lblSitemap = new System.Windows.Forms.Label();
			this.txtSitemap = new System.Windows.Forms.TextBox();
			this.lblResult = new System.Windows.Forms.Label();
			this.btnNotify = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblInstructions
			// 
			this.lblInstructions.Location = new System.Drawing.Point(8, 8);
			this.lblInstructions.Name = "lblInstructions";
			this.lblInstructions.Size = new System.Drawing.Size(448, 16);
			this.lblInstructions.TabIndex = 0;
			this.lblInstructions.Text = "Tell Google where your sitemap is.";
			// 
			// lblSitemap
			// 
			this.lblSitemap.Location = new System.Drawing.Point(8, 34);
			this.lblSitemap.Name = "lblSitemap";
			this.lblSitemap.Size = new System.Drawing.Size(72, 16);
			this.lblSitemap.TabIndex = 1;
			this.lblSitemap.Text = "Sitemap Url:";
			// 
			// txtSitemap
			// 
			this.txtSitemap.Location = new System.Drawing.Point(80, 32);
			this.txtSitemap.Name = "txtSitemap";
			this.txtSitemap.Size = new System.Drawing.Size(376, 20);
			this.txtSitemap.TabIndex = 2;
			this.txtSitemap.Text = "http://";
			// 
			// lblResult
			// 
			this.lblResult.Location = new System.Drawing.Point(8, 64);
			this.lblResult.Name = "lblResult";
			this.lblResult.Size = new System.Drawing.Size(448, 32);
			this.lblResult.TabIndex = 3;
			// 
			// btnNotify
			// 
			this.btnNotify.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnNotify.Location = new System.Drawing.Point(296, 104);
			this.btnNotify.Name = "btnNotify";
			this.btnNotify.TabIndex = 4;
			this.btnNotify.Text = "Notify";
			this.btnNotify.Click += new System.EventHandler(this.btnNotify_Click);
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(376, 104);
			this.btnClose.Name = "btnClose";
			this.btnClose.TabIndex = 5;
			this.btnClose.Text = "Close";
			// 
			// NotifyDialog
			// 
			this.AcceptButton = this.btnNotify;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(464, 136);
			this.Controls.Add(this.lblInstructions);
			this.Controls.Add(this.lblSitemap);
			this.Controls.Add(this.txtSitemap);
			this.Controls.Add(this.lblResult);
			this.Controls.Add(this.btnNotify);
			this.Controls.Add(this.btnClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NotifyDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Notify Google";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnNotify_Click(object sender, System.EventArgs e)
		{
			Uri sitemap = null;
			try
			{
				// An address that cannot be parsed stops here, before the cursor or label change.
				sitemap = new Uri(txtSitemap.Text);
			}
			catch
			{
				MessageBox.Show(this, "Please enter a valid Url for the sitemap.", "Invalid URL", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			this.Cursor = Cursors.WaitCursor;
			lblResult.ForeColor = Color.Black;
			lblResult.Text = "Notifying...";
			// The label is repainted now because GetResponse holds the interface thread until the
			// server answers.
			Application.DoEvents();
			try
			{
				// A stored NotifyUrl wins over the built-in one; the sitemap address is
				// URL-encoded so its ":", "/" and "?" travel as one query value.
				string ping = MainForm.Options.Registry.GetValue("NotifyUrl", NOTIFYURL) + HttpUtility.UrlEncode(sitemap.AbsoluteUri);
				HttpWebRequest req = (HttpWebRequest) WebRequest.Create(ping);
				req.UserAgent = "RapidSitemaps/1.0";
				HttpWebResponse res = (HttpWebResponse) req.GetResponse();
				lblResult.Text = "Google accepted the sitemap: " + (int)res.StatusCode + " " + res.StatusDescription;
				res.Close();
			}
			catch (WebException ex)
			{
				lblResult.ForeColor = Color.Red;
				// HttpWebRequest throws WebException for HTTP error statuses too, and then
				// Response carries the server's status; with no response, as when the host cannot
				// be reached, only the message is shown.
				HttpWebResponse res = ex.Response as HttpWebResponse;
				if (res != null)
					lblResult.Text = "Google refused the sitemap: " + (int)res.StatusCode + " " + res.StatusDescription;
				else
					lblResult.Text = "The notification failed: " + ex.Message;
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
	}
}

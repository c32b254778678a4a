/*
 * Asks the user for a site's root URL and offers up to ten recently used sites in an editable
 * combo box. The OK handler checks and parses the text. On success it stores the parsed Uri and
 * its absolute form, adds that form to the recent list and closes with DialogResult.OK. On failure
 * it shows an error and leaves the dialog open.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
namespace Norsavo.RapidSitemaps
{
	public class NewSiteDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblInstructions;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.ComboBox txtUrl;
		private System.Windows.Forms.Label lblUrl;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// This and c_baseuri stay null until OK accepts a URL.
        /// </summary>
        private string c_basesite;
        private Uri c_baseuri;

		public NewSiteDialog()
		{
			InitializeComponent();
            // A null result simply leaves the list empty, and the first entry is preselected when
            // there is one.
            string[] recent = MainForm.Options.Registry.GetRecent("RecentSites", 10);
            if (recent != null)
            {
                txtUrl.Items.AddRange(recent);
            }
            if (txtUrl.Items.Count > 0)
            {
                txtUrl.SelectedIndex = 0;
            }
        }
        public string BaseSite
        {
            get
            {
                return c_basesite;
            }
        }
        public Uri BaseUri
        {
            get
            {
                return c_baseuri;
            }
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
			this.label1 = new System.Windows.Forms.Label();
			this.lblInstructions = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.txtUrl = new System.Windows.Forms.ComboBox();
			this.lblUrl = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(448, 16);
			this.label1.TabIndex = 11;
			this.label1.Text = "Eg: http://www.yoursite.example";
			// 
			// lblInstructions
			// 
			this.lblInstructions.Location = new System.Drawing.Point(8, 8);
			this.lblInstructions.Name = "lblInstructions";
			this.lblInstructions.Size = new System.Drawing.Size(448, 16);
			this.lblInstructions.TabIndex = 10;
			this.lblInstructions.Text = "Supply the root url for your site.";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(376, 80);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 9;
			this.btnCancel.Text = "Cancel";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(296, 80);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 8;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// txtUrl
			// 
			this.txtUrl.Location = new System.Drawing.Point(64, 48);
			this.txtUrl.Name = "txtUrl";
			this.txtUrl.Size = new System.Drawing.Size(392, 21);
			this.txtUrl.TabIndex = 7;
			this.txtUrl.Text = "http://";
			// 
			// lblUrl
			// 
			this.lblUrl.Location = new System.Drawing.Point(8, 50);
			this.lblUrl.Name = "lblUrl";
			this.lblUrl.Size = new System.Drawing.Size(56, 16);
			this.lblUrl.TabIndex = 6;
			this.lblUrl.Text = "Base Url:";
			// 
			// NewSiteDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(464, 112);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lblInstructions);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtUrl);
			this.Controls.Add(this.lblUrl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewSiteDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New Site";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			string errortext = "";
			if( txtUrl.Text != "" && txtUrl.Text != "http://")
			{
                // This catch also covers SetRecent, so a failure there shows the same invalid-Url
                // message.
                try
                {
                    c_baseuri = new Uri(txtUrl.Text);
                    c_basesite = c_baseuri.AbsoluteUri;
                    MainForm.Options.Registry.SetRecent("RecentSites", c_basesite);
                    // btnOK sets no DialogResult of its own, so the dialog closes only from here,
                    // after a valid URL.
                    this.DialogResult = DialogResult.OK;
                    base.Hide();
                }
                catch
                {
                    errortext = "Please enter a valid Url";
                }
			}
			else
			{
				errortext = "Please enter a valid Url" ;
			}
			if( errortext != "")
			{
				MessageBox.Show( this, errortext, "Incorrect website address", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}

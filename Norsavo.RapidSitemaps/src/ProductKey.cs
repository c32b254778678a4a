/*
 * Shows a small modal prompt for a product key. The OK button, or Enter through AcceptButton,
 * passes the typed text to MainForm.Options.Registry.CheckLicense. Cancel, or Escape through
 * CancelButton, closes the dialog with DialogResult.Cancel. After the dialog closes, the caller
 * can read the typed text through ProductKeyString and the result of the last check through
 * Checked.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Norsavo.RapidSitemaps
{
	/// <summary>
	/// Asks for a product key. OK closes the dialog only when the program's licence check passes
	/// the key; any other key is refused and the dialog stays open.
	/// </summary>
	public class ProductKey : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblInstructions;
		private System.Windows.Forms.Label lblKey;
		private System.Windows.Forms.TextBox txtKey;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Holds the result of the most recent OK press and is overwritten on each press; it stays
		/// false if the dialog is cancelled before any key passes.
		/// </summary>
		private bool c_checked = false;

		public ProductKey()
		{
			InitializeComponent();
		}

		public string ProductKeyString
		{
			get { return txtKey.Text; }
		}

		public bool Checked
		{
			get { return c_checked; }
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
			this.lblKey = new System.Windows.Forms.Label();
			this.txtKey = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblInstructions
			// 
			this.lblInstructions.Location = new System.Drawing.Point(8, 8);
			this.lblInstructions.Name = "lblInstructions";
			this.lblInstructions.Size = new System.Drawing.Size(344, 16);
			this.lblInstructions.TabIndex = 0;
			this.lblInstructions.Text = "Enter the product key you received when you bought Rapid Sitemaps.";
			// 
			// lblKey
			// 
			this.lblKey.Location = new System.Drawing.Point(8, 34);
			this.lblKey.Name = "lblKey";
			this.lblKey.Size = new System.Drawing.Size(72, 16);
			this.lblKey.TabIndex = 1;
			this.lblKey.Text = "Product Key:";
			// 
			// txtKey
			// 
			this.txtKey.Location = new System.Drawing.Point(80, 32);
			this.txtKey.Name = "txtKey";
			this.txtKey.Size = new System.Drawing.Size(272, 20);
			this.txtKey.TabIndex = 2;
			this.txtKey.Text = "";
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.Location = new System.Drawing.Point(192, 64);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(272, 64);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// 
			// ProductKey
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(360, 96);
			this.Controls.Add(this.lblInstructions);
			this.Controls.Add(this.lblKey);
			this.Controls.Add(this.txtKey);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProductKey";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Enter Product Key";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// The OK button has no DialogResult of its own, so the form closes only when this
			// handler sets one.
			c_checked = MainForm.Options.Registry.CheckLicense(txtKey.Text);
			if (c_checked)
			{
				this.DialogResult = DialogResult.OK;
			}
			else
			{
				MessageBox.Show(this, "The product key you entered is not valid. Please check it and try again.", "Invalid Product Key", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}

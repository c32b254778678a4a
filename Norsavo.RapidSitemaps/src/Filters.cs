/*
 * Keeps the exclusion patterns and the dialog that edits them. Adding and removing change only the
 * list box; OK copies the list box into c_filters, and any other way of closing puts back the copy
 * taken when the dialog became visible. Opening a .rsf file replaces c_filters at once, so Cancel
 * undoes that too. ApplyFilters reads c_filters alone, so it always tests the last confirmed set.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Norsavo.RapidSitemaps
{
	/// <summary>
	/// The exclusion filters: regular expressions matched without regard to case against an
	/// address or a path. A .rsf file holds one filter a line.
	/// </summary>
	public class Filters : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblInstructions;
		private System.Windows.Forms.TextBox txtFilter;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.ListBox lstFilters;
		private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.Button btnOpen;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.OpenFileDialog dlgOpen;
		private System.Windows.Forms.SaveFileDialog dlgSave;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The confirmed patterns in the order they were added or read; ApplyFilters tries them in
		/// that order and stops at the first match.
		/// </summary>
		private ArrayList c_filters = new ArrayList();
		/// <summary>
		/// The filters as they were when the dialog opened; Cancel puts them back.
		/// </summary>
		private ArrayList c_before = new ArrayList();

		public Filters()
		{
			InitializeComponent();
		}

		/// <summary>
		/// True keeps the address or path: it matches none of the filters.
		/// </summary>
		public bool ApplyFilters(string address)
		{
			// With no filters the loop does not run and every address is kept. A pattern "\.pdf$"
			// matches "/docs/A.PDF" despite the case, so that address gets false.
			foreach (string filter in c_filters)
			{
				if (Regex.IsMatch(address, filter, RegexOptions.IgnoreCase))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Replaces the filters with those of a .rsf file; empty lines are passed over.
		/// </summary>
		public void LoadFilter(string path)
		{
			// Lines collect in a fresh list and c_filters is swapped only after the whole file is
			// read, so an error thrown part-way leaves the old filters in place.
			ArrayList filters = new ArrayList();
			StreamReader reader = new StreamReader(path);
			try
			{
				string line = reader.ReadLine();
				while (line != null)
				{
					if (line.Trim() != "")
						filters.Add(line.Trim());
					line = reader.ReadLine();
				}
			}
			finally
			{
				reader.Close();
			}
			c_filters = filters;
			ShowFilters();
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
			this.txtFilter = new System.Windows.Forms.TextBox();
			this.btnAdd = new System.Windows.Forms.Button();
			this.lstFilters = new System.Windows.Forms.ListBox();
			this.btnRemove = new System.Windows.Forms.Button();
			this.btnOpen = new System.Windows.Forms.Button();
			this.btnSave = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.dlgOpen = new System.Windows.Forms.OpenFileDialog();
			this.dlgSave = new System.Windows.Forms.SaveFileDialog();
			this.SuspendLayout();
			// 
			// lblInstructions
			// 
			this.lblInstructions.Location = new System.Drawing.Point(8, 8);
			this.lblInstructions.Name = "lblInstructions";
			this.lblInstructions.Size = new System.Drawing.Size(448, 32);
			this.lblInstructions.TabIndex = 0;
			this.lblInstructions.Text = "Addresses and files that match any of these regular expressions are left out of every import.";
			// 
			// txtFilter
			// 
			this.txtFilter.Location = new System.Drawing.Point(8, 48);
			this.txtFilter.Name = "txtFilter";
			this.txtFilter.Size = new System.Drawing.Size(360, 20);
			this.txtFilter.TabIndex = 1;
			this.txtFilter.Text = "";
			// 
			// btnAdd
			// 
			this.btnAdd.Location = new System.Drawing.Point(376, 46);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.TabIndex = 2;
			this.btnAdd.Text = "Add";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// lstFilters
			// 
			this.lstFilters.Location = new System.Drawing.Point(8, 80);
			this.lstFilters.Name = "lstFilters";
			this.lstFilters.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.lstFilters.Size = new System.Drawing.Size(360, 173);
			this.lstFilters.TabIndex = 3;
			// 
			// btnRemove
			// 
			this.btnRemove.Location = new System.Drawing.Point(376, 80);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.TabIndex = 4;
			this.btnRemove.Text = "Remove";
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// btnOpen
			// 
			this.btnOpen.Location = new System.Drawing.Point(376, 112);
			this.btnOpen.Name = "btnOpen";
			this.btnOpen.TabIndex = 5;
			this.btnOpen.Text = "Open...";
			this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
			// 
			// btnSave
			// 
			this.btnSave.Location = new System.Drawing.Point(376, 144);
			this.btnSave.Name = "btnSave";
			this.btnSave.TabIndex = 6;
			this.btnSave.Text = "Save...";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(296, 264);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 7;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(376, 264);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 8;
			this.btnCancel.Text = "Cancel";
			// 
			// dlgOpen
			// 
			this.dlgOpen.Filter = "Rapid Sitemaps Filters (*.rsf)|*.rsf";
			this.dlgOpen.Title = "Open Filters";
			// 
			// dlgSave
			// 
			this.dlgSave.DefaultExt = "rsf";
			this.dlgSave.Filter = "Rapid Sitemaps Filters (*.rsf)|*.rsf";
			this.dlgSave.Title = "Save Filters";
			// 
			// Filters
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(464, 296);
			this.Controls.Add(this.lblInstructions);
			this.Controls.Add(this.txtFilter);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.lstFilters);
			this.Controls.Add(this.btnRemove);
			this.Controls.Add(this.btnOpen);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Filters";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Filters";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Filters_Closing);
			this.VisibleChanged += new System.EventHandler(this.Filters_VisibleChanged);
			this.ResumeLayout(false);

		}
		#endregion

		private void ShowFilters()
		{
			lstFilters.Items.Clear();
			lstFilters.Items.AddRange(c_filters.ToArray());
		}

		private void Filters_VisibleChanged(object sender, System.EventArgs e)
		{
			if (Visible)
			{
				// Taken at each showing, so Cancel returns to the state at this opening, not an
				// earlier one.
				c_before = (ArrayList)c_filters.Clone();
				ShowFilters();
			}
		}

		/// <summary>
		/// A pattern that is not a valid regular expression is refused.
		/// </summary>
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			// Blank input is ignored without a message; the Regex is built only to test the
			// pattern and is then dropped.
			if (txtFilter.Text.Trim() == "")
				return;
			try
			{
				new Regex(txtFilter.Text.Trim());
			}
			catch (ArgumentException ex)
			{
				MessageBox.Show(this, "The filter is not a valid regular expression:\r\n\r\n" + ex.Message, "Invalid Filter", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			lstFilters.Items.Add(txtFilter.Text.Trim());
			txtFilter.Text = "";
		}

		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			// The selection is copied first because removing an item changes SelectedItems, and
			// changing a collection while foreach walks it throws.
			ArrayList selected = new ArrayList(lstFilters.SelectedItems);
			foreach (string filter in selected)
				lstFilters.Items.Remove(filter);
		}

		private void btnOpen_Click(object sender, System.EventArgs e)
		{
			if (dlgOpen.ShowDialog() == DialogResult.OK)
			{
				try
				{
					LoadFilter(dlgOpen.FileName);
				}
				catch (Exception ex)
				{
					MessageBox.Show(this, "The filters could not be opened. The error reported was:\r\n\r\n" + ex.Message, "Error Reported", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{
			if (dlgSave.ShowDialog() == DialogResult.OK)
			{
				try
				{
					StreamWriter writer = new StreamWriter(dlgSave.FileName);
					// The list box is written as it stands, including additions not yet confirmed
					// with OK, one pattern a line so LoadFilter can read it back.
					foreach (string filter in lstFilters.Items)
						writer.WriteLine(filter);
					writer.Close();
				}
				catch (Exception ex)
				{
					MessageBox.Show(this, "The filters could not be saved. The error reported was:\r\n\r\n" + ex.Message, "Error Reported", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			c_filters = new ArrayList(lstFilters.Items);
		}

		private void Filters_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing by the title bar or Escape leaves DialogResult as Cancel, so every way out
			// other than OK restores c_before.
			if (DialogResult != DialogResult.OK)
				c_filters = c_before;
		}
	}
}

/*
 * Shows a modal dialog for editing the priority, change frequency and last-updated date of a
 * MapFile. The constructor that takes a map copies its values into the controls; the parameterless
 * one keeps the designer defaults. The caller reads the Update* flags to learn which fields the
 * user chose to apply, and reads the matching value properties. Those properties convert the
 * control state back into model values, such as track bar steps into a fraction or radio buttons
 * into a ChangeFrequency. The Update and Cancel buttons close the dialog through their
 * DialogResult values.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
namespace Norsavo.RapidSitemaps
{
	public class MapFileDetailsDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblPriority;
		private System.Windows.Forms.TrackBar tbPriority;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnUpdate;
		private System.Windows.Forms.DateTimePicker dtpLastUpdated;
		private System.Windows.Forms.GroupBox grpPriority;
		private System.Windows.Forms.GroupBox grpLastUpdated;
		private System.Windows.Forms.GroupBox grpFrequency;
		private System.Windows.Forms.RadioButton rdbAlways;
		private System.Windows.Forms.RadioButton rdbHourly;
		private System.Windows.Forms.RadioButton rdbWeekly;
		private System.Windows.Forms.RadioButton rdbDaily;
		private System.Windows.Forms.RadioButton rdbYearly;
		private System.Windows.Forms.RadioButton rdbMonthly;
		private System.Windows.Forms.RadioButton rdbNever;
		private System.Windows.Forms.RadioButton rdbNone;
		private System.Windows.Forms.CheckBox chkFrequency;
		private System.Windows.Forms.CheckBox chkPriority;
		private System.Windows.Forms.CheckBox chkLastUpdated;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public MapFileDetailsDialog()
		{
			InitializeComponent();
			// MaxDate is set before Value, so the picker accepts no time later than the moment the
			// dialog was built.
			dtpLastUpdated.MaxDate = DateTime.Now;
			dtpLastUpdated.Value = DateTime.Today;
		}
		public MapFileDetailsDialog( MapFile map)
		{
			InitializeComponent();
			dtpLastUpdated.MaxDate = DateTime.Now;
			// DateTime.MinValue means the map has no recorded date, so the picker starts at today
			// instead.
			dtpLastUpdated.Value = (map.LastUpdated == DateTime.MinValue)?DateTime.Today:map.LastUpdated;
			// The track bar keeps its default range of 0 to 10, so priorities map to tenths, and
			// the cast truncates: 0.75 becomes 7. A priority outside 0 to 1 gives a value out of
			// that range.
			tbPriority.Value = (int)(map.Priority*10);
			// Setting Value in code does not raise Scroll, so the handler is called directly to
			// keep the label in step with the bar.
			tbPriority_Scroll(tbPriority, EventArgs.Empty);
			// A frequency that matches none of the listed values selects the "don't include"
			// button.
			if( map.ChangeFrequency == ChangeFrequency.always)
				rdbAlways.Checked = true;
			else
			if( map.ChangeFrequency == ChangeFrequency.hourly)
				rdbHourly.Checked = true;
			else
			if( map.ChangeFrequency == ChangeFrequency.daily)
				rdbDaily.Checked = true;
			else
			if( map.ChangeFrequency == ChangeFrequency.weekly)
				rdbWeekly.Checked = true;
			else
			if( map.ChangeFrequency == ChangeFrequency.monthly)
				rdbMonthly.Checked = true;
			else
			if( map.ChangeFrequency == ChangeFrequency.yearly)
				rdbYearly.Checked = true;
			else
			if( map.ChangeFrequency == ChangeFrequency.never)
				rdbNever.Checked = true;
			else
				rdbNone.Checked= true;
		}

		/// <summary>
		/// Unlike the other two Update flags, this one starts unchecked, so the date is applied
		/// only if the user opts in.
		/// </summary>
		public bool UpdateDate
		{
			get
			{
				return chkLastUpdated.Checked;
			}
		}
		public bool UpdatePriority
		{
			get
			{
				return chkPriority.Checked;
			}
		}
		public bool UpdateFrequency
		{
			get
			{
				return chkFrequency.Checked;
			}
		}
		public DateTime LastUpdated
		{
			get
			{
				// The picker's own check box can be cleared, and then MinValue is returned to mean
				// "no date".
				if( dtpLastUpdated.Checked == false)
				{
					return DateTime.MinValue;
				}
				return dtpLastUpdated.Value;
			}
		}
		public float Priority
		{
			get
			{
				// This reverses the constructor's scaling: a bar value of 7 gives 0.7.
				return tbPriority.Value/10.0F;
			}
		}
		public ChangeFrequency Frequency
		{
			get
			{
				// The buttons share one group box, so at most one is checked, and rdbNone is the
				// fallback.
				if( rdbAlways.Checked == true)
					return ChangeFrequency.always;
				else
				if( rdbHourly.Checked == true)
					return ChangeFrequency.hourly;
				else
				if( rdbDaily.Checked == true)
					return ChangeFrequency.daily;
				else
				if( rdbWeekly.Checked == true)
					return ChangeFrequency.weekly;
				else
				if( rdbMonthly.Checked == true)
					return ChangeFrequency.monthly;
				else
				if( rdbYearly.Checked == true)
					return ChangeFrequency.yearly;
				else
				if( rdbNever.Checked == true)
					return ChangeFrequency.never;
				else
					return ChangeFrequency.none;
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
			this.dtpLastUpdated = new System.Windows.Forms.DateTimePicker();
			this.grpPriority = new System.Windows.Forms.GroupBox();
			this.chkPriority = new System.Windows.Forms.CheckBox();
			this.lblPriority = new System.Windows.Forms.Label();
			this.tbPriority = new System.Windows.Forms.TrackBar();
			this.grpLastUpdated = new System.Windows.Forms.GroupBox();
			this.chkLastUpdated = new System.Windows.Forms.CheckBox();
			this.grpFrequency = new System.Windows.Forms.GroupBox();
			this.chkFrequency = new System.Windows.Forms.CheckBox();
			this.rdbNone = new System.Windows.Forms.RadioButton();
			this.rdbNever = new System.Windows.Forms.RadioButton();
			this.rdbMonthly = new System.Windows.Forms.RadioButton();
			this.rdbYearly = new System.Windows.Forms.RadioButton();
			this.rdbDaily = new System.Windows.Forms.RadioButton();
			this.rdbWeekly = new System.Windows.Forms.RadioButton();
			this.rdbHourly = new System.Windows.Forms.RadioButton();
			this.rdbAlways = new System.Windows.Forms.RadioButton();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnUpdate = new System.Windows.Forms.Button();
			this.grpPriority.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.tbPriority)).BeginInit();
			this.grpLastUpdated.SuspendLayout();
			this.grpFrequency.SuspendLayout();
			this.SuspendLayout();
			// 
			// dtpLastUpdated
			// 
			this.dtpLastUpdated.CustomFormat = "dd MMMM yyyy HH:mm:ss";
			this.dtpLastUpdated.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpLastUpdated.Location = new System.Drawing.Point(104, 22);
			this.dtpLastUpdated.MinDate = new System.DateTime(1974, 1, 1, 0, 0, 0, 0);
			this.dtpLastUpdated.Name = "dtpLastUpdated";
			this.dtpLastUpdated.ShowCheckBox = true;
			this.dtpLastUpdated.ShowUpDown = true;
			this.dtpLastUpdated.Size = new System.Drawing.Size(176, 20);
			this.dtpLastUpdated.TabIndex = 0;
			this.dtpLastUpdated.Value = new System.DateTime(2005, 1, 1, 0, 0, 0, 0);
			// 
			// grpPriority
			// 
			this.grpPriority.Controls.Add(this.chkPriority);
			this.grpPriority.Controls.Add(this.lblPriority);
			this.grpPriority.Controls.Add(this.tbPriority);
			this.grpPriority.Location = new System.Drawing.Point(8, 8);
			this.grpPriority.Name = "grpPriority";
			this.grpPriority.Size = new System.Drawing.Size(288, 80);
			this.grpPriority.TabIndex = 2;
			this.grpPriority.TabStop = false;
			this.grpPriority.Text = "Priority";
			// 
			// chkPriority
			// 
			this.chkPriority.Checked = true;
			this.chkPriority.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkPriority.Location = new System.Drawing.Point(8, 24);
			this.chkPriority.Name = "chkPriority";
			this.chkPriority.Size = new System.Drawing.Size(136, 16);
			this.chkPriority.TabIndex = 9;
			this.chkPriority.Text = "Update Priority";
			// 
			// lblPriority
			// 
			this.lblPriority.Location = new System.Drawing.Point(144, 24);
			this.lblPriority.Name = "lblPriority";
			this.lblPriority.Size = new System.Drawing.Size(128, 16);
			this.lblPriority.TabIndex = 1;
			this.lblPriority.Text = "0.5";
			this.lblPriority.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// tbPriority
			// 
			this.tbPriority.AutoSize = false;
			this.tbPriority.Location = new System.Drawing.Point(8, 40);
			this.tbPriority.Name = "tbPriority";
			this.tbPriority.Size = new System.Drawing.Size(272, 32);
			this.tbPriority.TabIndex = 2;
			this.tbPriority.Value = 5;
			this.tbPriority.Scroll += new System.EventHandler(this.tbPriority_Scroll);
			// 
			// grpLastUpdated
			// 
			this.grpLastUpdated.Controls.Add(this.chkLastUpdated);
			this.grpLastUpdated.Controls.Add(this.dtpLastUpdated);
			this.grpLastUpdated.Location = new System.Drawing.Point(8, 248);
			this.grpLastUpdated.Name = "grpLastUpdated";
			this.grpLastUpdated.Size = new System.Drawing.Size(288, 56);
			this.grpLastUpdated.TabIndex = 3;
			this.grpLastUpdated.TabStop = false;
			this.grpLastUpdated.Text = "Last Updated Date";
			// 
			// chkLastUpdated
			// 
			this.chkLastUpdated.Location = new System.Drawing.Point(8, 24);
			this.chkLastUpdated.Name = "chkLastUpdated";
			this.chkLastUpdated.Size = new System.Drawing.Size(96, 16);
			this.chkLastUpdated.TabIndex = 10;
			this.chkLastUpdated.Text = "Update Date";
			// 
			// grpFrequency
			// 
			this.grpFrequency.Controls.Add(this.chkFrequency);
			this.grpFrequency.Controls.Add(this.rdbNone);
			this.grpFrequency.Controls.Add(this.rdbNever);
			this.grpFrequency.Controls.Add(this.rdbMonthly);
			this.grpFrequency.Controls.Add(this.rdbYearly);
			this.grpFrequency.Controls.Add(this.rdbDaily);
			this.grpFrequency.Controls.Add(this.rdbWeekly);
			this.grpFrequency.Controls.Add(this.rdbHourly);
			this.grpFrequency.Controls.Add(this.rdbAlways);
			this.grpFrequency.Location = new System.Drawing.Point(8, 96);
			this.grpFrequency.Name = "grpFrequency";
			this.grpFrequency.Size = new System.Drawing.Size(288, 144);
			this.grpFrequency.TabIndex = 4;
			this.grpFrequency.TabStop = false;
			this.grpFrequency.Text = "Change Frequency";
			// 
			// chkFrequency
			// 
			this.chkFrequency.Checked = true;
			this.chkFrequency.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkFrequency.Location = new System.Drawing.Point(16, 24);
			this.chkFrequency.Name = "chkFrequency";
			this.chkFrequency.Size = new System.Drawing.Size(264, 16);
			this.chkFrequency.TabIndex = 8;
			this.chkFrequency.Text = "Update Change Frequency";
			// 
			// rdbNone
			// 
			this.rdbNone.Checked = true;
			this.rdbNone.Location = new System.Drawing.Point(152, 120);
			this.rdbNone.Name = "rdbNone";
			this.rdbNone.Size = new System.Drawing.Size(128, 16);
			this.rdbNone.TabIndex = 7;
			this.rdbNone.TabStop = true;
			this.rdbNone.Text = "don\'t include";
			// 
			// rdbNever
			// 
			this.rdbNever.Location = new System.Drawing.Point(16, 120);
			this.rdbNever.Name = "rdbNever";
			this.rdbNever.Size = new System.Drawing.Size(128, 16);
			this.rdbNever.TabIndex = 6;
			this.rdbNever.Text = "never";
			// 
			// rdbMonthly
			// 
			this.rdbMonthly.Location = new System.Drawing.Point(16, 96);
			this.rdbMonthly.Name = "rdbMonthly";
			this.rdbMonthly.Size = new System.Drawing.Size(128, 16);
			this.rdbMonthly.TabIndex = 5;
			this.rdbMonthly.Text = "monthly";
			// 
			// rdbYearly
			// 
			this.rdbYearly.Location = new System.Drawing.Point(152, 96);
			this.rdbYearly.Name = "rdbYearly";
			this.rdbYearly.Size = new System.Drawing.Size(128, 16);
			this.rdbYearly.TabIndex = 4;
			this.rdbYearly.Text = "yearly";
			// 
			// rdbDaily
			// 
			this.rdbDaily.Location = new System.Drawing.Point(16, 72);
			this.rdbDaily.Name = "rdbDaily";
			this.rdbDaily.Size = new System.Drawing.Size(128, 16);
			this.rdbDaily.TabIndex = 3;
			this.rdbDaily.Text = "daily";
			// 
			// rdbWeekly
			// 
			this.rdbWeekly.Location = new System.Drawing.Point(152, 72);
			this.rdbWeekly.Name = "rdbWeekly";
			this.rdbWeekly.Size = new System.Drawing.Size(128, 16);
			this.rdbWeekly.TabIndex = 2;
			this.rdbWeekly.Text = "weekly";
			// 
			// rdbHourly
			// 
			this.rdbHourly.Location = new System.Drawing.Point(152, 48);
			this.rdbHourly.Name = "rdbHourly";
			this.rdbHourly.Size = new System.Drawing.Size(128, 16);
			this.rdbHourly.TabIndex = 1;
			this.rdbHourly.Text = "hourly";
			// 
			// rdbAlways
			// 
			this.rdbAlways.Location = new System.Drawing.Point(16, 48);
			this.rdbAlways.Name = "rdbAlways";
			this.rdbAlways.Size = new System.Drawing.Size(128, 16);
			this.rdbAlways.TabIndex = 0;
			this.rdbAlways.Text = "always";
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(224, 312);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// btnUpdate
			// 
			this.btnUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnUpdate.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnUpdate.Location = new System.Drawing.Point(144, 312);
			this.btnUpdate.Name = "btnUpdate";
			this.btnUpdate.TabIndex = 6;
			this.btnUpdate.Text = "Update";
			// 
			// MapFileDetailsDialog
			// 
			this.AcceptButton = this.btnUpdate;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(306, 344);
			this.Controls.Add(this.btnUpdate);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.grpFrequency);
			this.Controls.Add(this.grpLastUpdated);
			this.Controls.Add(this.grpPriority);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MapFileDetailsDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Edit Details";
			this.grpPriority.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.tbPriority)).EndInit();
			this.grpLastUpdated.ResumeLayout(false);
			this.grpFrequency.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void tbPriority_Scroll(object sender, System.EventArgs e)
		{
			// The label shows one decimal place, so a value of 5 reads "0.5".
			lblPriority.Text = (tbPriority.Value/10.0F).ToString("f1");
		}
	}
}

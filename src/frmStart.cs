/*
 * Lets the user pick the optional Gantt and timesheet sheets, both checked at first, before an
 * export. The user can also open a getting-started map from the install folder or cancel. Starting
 * passes the two checkbox states to a new controller, which runs the export at once.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Mindjet.MindManager.Interop;
using Excel=Microsoft.Office.Interop.Excel;

namespace AddIn
{
	public class frmStart : System.Windows.Forms.Form
	{
		private Mindjet.MindManager.Interop.Application mmApplication;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnGettingStarted;
		private System.Windows.Forms.Label lbText;
		private System.Windows.Forms.CheckBox cbGantt;
		private System.Windows.Forms.CheckBox cbTimesheets;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnStart;
        private string InstallDir;

		public frmStart(Mindjet.MindManager.Interop.Application mmApplication, string InstallDir)
		{
			this.mmApplication = mmApplication;

            // add install dir
            this.InstallDir = InstallDir;

			InitializeComponent();
		}

		private void btnStart_Click(object sender, System.EventArgs e)
		{
            this.Close();
			// Runs inside the click handler, so ToExcel completes before ShowDialog in the caller
			// returns. The checkbox states are read after Close.
			frmController cc = new frmController(mmApplication, cbGantt.Checked, cbTimesheets.Checked);
            cc.ToExcel();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
            this.Close();
		}

        private void BtnGettingStartedClick(object sender, System.EventArgs e)
        {
            // Opens the guide map from the folder given by the caller, and this form then closes
            // without starting an export.
            mmApplication.AllDocuments.Open(InstallDir + @"\2Way XLS add-in.mmap", "", true);
            this.Close();
        }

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


		private void InitializeComponent()
		{
            this.btnStart = new System.Windows.Forms.Button();
            this.cbTimesheets = new System.Windows.Forms.CheckBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.cbGantt = new System.Windows.Forms.CheckBox();
            this.lbText = new System.Windows.Forms.Label();
            this.btnGettingStarted = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(16, 96);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(120, 23);
            this.btnStart.TabIndex = 2;
            this.btnStart.Text = "Start export";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // cbTimesheets
            // 
            this.cbTimesheets.AutoSize = true;
            this.cbTimesheets.Checked = true;
            this.cbTimesheets.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbTimesheets.Location = new System.Drawing.Point(24, 56);
            this.cbTimesheets.Name = "cbTimesheets";
            this.cbTimesheets.Size = new System.Drawing.Size(180, 17);
            this.cbTimesheets.TabIndex = 6;
            this.cbTimesheets.Text = "Generate timesheet per resource";
            this.cbTimesheets.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(144, 96);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(120, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // cbGantt
            // 
            this.cbGantt.Checked = true;
            this.cbGantt.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbGantt.Location = new System.Drawing.Point(24, 32);
            this.cbGantt.Name = "cbGantt";
            this.cbGantt.Size = new System.Drawing.Size(190, 16);
            this.cbGantt.TabIndex = 8;
            this.cbGantt.Text = "Generate Gantt chart";
            this.cbGantt.UseVisualStyleBackColor = true;
            // 
            // lbText
            // 
            this.lbText.Location = new System.Drawing.Point(8, 8);
            this.lbText.Name = "lbText";
            this.lbText.Size = new System.Drawing.Size(424, 16);
            this.lbText.TabIndex = 9;
            this.lbText.Text = "Please select which sheets you want to generate, this will speed up the export pr" +
                "ocess:";
            // 
            // btnGettingStarted
            // 
            this.btnGettingStarted.Location = new System.Drawing.Point(304, 96);
            this.btnGettingStarted.Name = "btnGettingStarted";
            this.btnGettingStarted.Size = new System.Drawing.Size(120, 24);
            this.btnGettingStarted.TabIndex = 10;
            this.btnGettingStarted.Text = "Getting started...";
            this.btnGettingStarted.UseVisualStyleBackColor = true;
            this.btnGettingStarted.Click += new System.EventHandler(this.BtnGettingStartedClick);
            // 
            // frmStart
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(431, 128);
            this.ControlBox = false;
            this.Controls.Add(this.btnGettingStarted);
            this.Controls.Add(this.lbText);
            this.Controls.Add(this.cbGantt);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.cbTimesheets);
            this.Controls.Add(this.btnStart);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "frmStart";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "2Way XLS add-in";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
	}
}

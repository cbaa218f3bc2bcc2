/*
 * Shows progress on two levels. The main bar counts whole steps set by SetMax and advanced by
 * SetStep, and the sub bar with its own label appears for a sub-task through SetSubMax and
 * SetSubStep. A new main status or step hides the sub bar, and each call repaints at once with
 * Refresh so the window updates while the caller's work runs on the same thread.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Excel=Microsoft.Office.Interop.Excel;

namespace AddIn
{
	public class frmProgress : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lbSubStatus;
		private System.Windows.Forms.ProgressBar pbSubProgress;
		private System.Windows.Forms.Label lbStatus;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ProgressBar pbProgress;

		public frmProgress()
		{
			InitializeComponent();
		}

		public void SetStatus(string message)
		{
			this.lbStatus.Text = message;
			// A new status clears the previous sub-task text and bar.
			this.lbSubStatus.Text = null;
			this.pbSubProgress.Value = 0;
			this.pbSubProgress.Visible = false;
			this.Refresh();
		}

		public void SetMax(int max)
		{
			this.pbProgress.Maximum = max;
			this.pbProgress.Value = 0;
			this.pbSubProgress.Value = 0;
			this.lbStatus.Text = null;
			this.lbSubStatus.Text = null;
			this.pbSubProgress.Visible = false;
			this.Refresh();
		}

		public void SetStep()
		{
			// PerformStep adds the Step of 1 set in InitializeComponent and stops at Maximum.
			this.pbProgress.PerformStep();
			this.pbSubProgress.Visible = false;
			this.Refresh();
		}

		public void SetSubStatus(string message)
		{
			this.lbSubStatus.Text = message;
			this.Refresh();
		}

		/// <summary>
		/// Call this once per sub-task before SetSubStep, so the bar restarts from zero with the
		/// new maximum.
		/// </summary>
		public void SetSubMax(int max)
		{
			this.pbSubProgress.Value = 0;
			this.lbSubStatus.Text = null;
			this.pbSubProgress.Maximum = max;
			this.pbSubProgress.Visible = true;
			this.Refresh();
		}

		public void SetSubStep()
		{
			this.pbSubProgress.PerformStep();
			this.pbSubProgress.Visible = true;
			this.Refresh();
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
			this.pbProgress = new System.Windows.Forms.ProgressBar();
			this.lbStatus = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.pbSubProgress = new System.Windows.Forms.ProgressBar();
			this.lbSubStatus = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// pbProgress
			// 
			this.pbProgress.Location = new System.Drawing.Point(8, 24);
			this.pbProgress.Name = "pbProgress";
			this.pbProgress.Size = new System.Drawing.Size(448, 24);
			this.pbProgress.Step = 1;
			this.pbProgress.TabIndex = 0;
			// 
			// lbStatus
			// 
			this.lbStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lbStatus.Location = new System.Drawing.Point(8, 8);
			this.lbStatus.Name = "lbStatus";
			this.lbStatus.Size = new System.Drawing.Size(448, 14);
			this.lbStatus.TabIndex = 1;
			this.lbStatus.Text = "lbStatus";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 88);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(448, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "Please do not click inside the Excel sheets, as this might interrupt the process" +
				"";
			this.label1.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			// 
			// pbSubProgress
			// 
			this.pbSubProgress.Location = new System.Drawing.Point(8, 72);
			this.pbSubProgress.Name = "pbSubProgress";
			this.pbSubProgress.Size = new System.Drawing.Size(448, 16);
			this.pbSubProgress.Step = 1;
			this.pbSubProgress.TabIndex = 3;
			// 
			// lbSubStatus
			// 
			this.lbSubStatus.Location = new System.Drawing.Point(8, 56);
			this.lbSubStatus.Name = "lbSubStatus";
			this.lbSubStatus.Size = new System.Drawing.Size(448, 16);
			this.lbSubStatus.TabIndex = 1;
			this.lbSubStatus.Text = "lbSubStatus";
			// 
			// frmProgress
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(464, 104);
			this.ControlBox = false;
			this.Controls.Add(this.pbSubProgress);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lbSubStatus);
			this.Controls.Add(this.lbStatus);
			this.Controls.Add(this.pbProgress);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "frmProgress";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "2Way XLS add-in";
			this.TopMost = true;
			this.ResumeLayout(false);

		}
	}
}

/*
 * Runs one export session between the active map and Excel from a small always-on-top toolbar.
 * ToExcel runs the project sheet export first and copies its workbook, sheet, date range, row
 * count and resources. The optional Gantt and timesheet steps then reuse those values, and the
 * update buttons reuse the same exporter objects, so ToExcel must have succeeded before
 * UpdateExcel or UpdateMM is used. The thread culture is en-US from construction until
 * CleanAndQuit restores it, and any failing step shows the error and ends the session.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Mindjet.MindManager.Interop;
using Excel=Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Threading;
using System.Reflection;

namespace AddIn
{
	
	public class frmController : System.Windows.Forms.Form
	{
	
		private Mindjet.MindManager.Interop.Application mmApplication;
		private Excel.Application xlApplication;
		private Mindjet.MindManager.Interop.Document mmDocument;
		private Excel.Workbook xlWorkbook;
        /// <summary>
        /// Culture in force before the constructor switched it. Only CleanAndQuit puts it back.
        /// </summary>
        private CultureInfo oldCI;
		private bool GenerateGantt;
		private bool GenerateTimesheets;
		private frmProgress ProgressForm;
		private System.DateTime MinDate;
		private System.DateTime MaxDate;
		private Excel.Worksheet xlProjectsheet;
		private int TotalRows;
		private	Hashtable Resources;
		private ToProjectsheet ToProjectsheetStart;
		private ToGantt ToGanttStart;
		private ToTimesheets ToTimesheetsStart;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnCloseProject;
		private System.Windows.Forms.Button btnUpdateSheet;
		private System.Windows.Forms.Button btnUpdateMap;

		public frmController(Mindjet.MindManager.Interop.Application mmApplication, bool GenerateGantt, bool GenerateTimesheets)
		{
			this.mmApplication = mmApplication;
			this.mmDocument = mmApplication.ActiveDocument;
			this.GenerateGantt = GenerateGantt;
			this.GenerateTimesheets = GenerateTimesheets;

			this.ProgressForm = new frmProgress();
			
			// Get the current culture
			this.oldCI = Thread.CurrentThread.CurrentCulture;

			// Set Addin Culture to english US
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

			InitializeComponent();
		}
		
		// Calculate the number of steps in showing the progressbar
		private int CalculateSteps()
		{
			// Three base steps, plus three for Gantt and two for timesheets: both options give 8
			// and neither gives 3. This is the progress maximum for ToExcel and UpdateExcel.
			int nSteps = 3;
			if (GenerateGantt == true)
			{
				nSteps = nSteps + 3;
			}
			if (GenerateTimesheets == true)
			{
				nSteps = nSteps + 2;
			}
			return nSteps;
		}

		// Export project info to Excel
		public void ToExcel()
		{
			int nSteps = CalculateSteps();
			this.ProgressForm.SetMax(nSteps);
			// The toolbar is hidden while progress shows and is shown again only on success.
			this.Hide();
			this.ProgressForm.Show();
			
			try
			{
			
				ToProjectsheetStart = new ToProjectsheet(mmDocument, ProgressForm);
				ToProjectsheetStart.Export();
				// These values are read only after Export has produced them, because the Gantt and
				// timesheet steps and every later update depend on them.
				xlApplication = ToProjectsheetStart.xlApplication;
				xlWorkbook = ToProjectsheetStart.xlWorkbook;
				xlProjectsheet = ToProjectsheetStart.xlProjectsheet;
				MinDate = ToProjectsheetStart.minDate;
				MaxDate = ToProjectsheetStart.maxDate;
				TotalRows = ToProjectsheetStart.TotalRows;
				Resources = ToProjectsheetStart.Resources;

				// The Gantt sheet is built only when the user asked for it and the project sheet
				// export allowed it.
				if (this.GenerateGantt == true && ToProjectsheetStart.AllowGantt == true)
				{
					ToGanttStart = new ToGantt(xlWorkbook, xlProjectsheet, ProgressForm);
					ToGanttStart.Export(MinDate, MaxDate, TotalRows);
				}

				if (this.GenerateTimesheets == true)
				{
					ToTimesheetsStart = new ToTimesheets(xlWorkbook, xlProjectsheet, ProgressForm);
					ToTimesheetsStart.Export(TotalRows, MinDate, MaxDate, Resources);
				}

				// Brings the project sheet back to the front after the other sheets were made.
				xlProjectsheet.Select(Type.Missing);

				this.ProgressForm.Hide();

				this.Show();
			}
			catch (Exception ex)
			{
				this.ProgressForm.TopMost=false;
				System.Windows.Forms.MessageBox.Show("An error occured: \r\n" + ex.Message + "\r\n" + ex.StackTrace + "\r\n\r\nThe export process is canceled." ,"2Way XLS add-in");
				this.ProgressForm.Close();
				// Failure ends the session: the Excel references are released and this toolbar
				// closes, so no update button stays available.
				this.CleanAndQuit();
			}
		}

		// Update Excel with the data from Mindmanager
		public void UpdateExcel()
		{
			int nSteps = CalculateSteps();
			this.ProgressForm.SetMax(nSteps);
			this.Hide();
			this.ProgressForm.Show();
			
			try
			{
				// Reuses the exporters made by ToExcel and refreshes the cached range, row count
				// and resources before the dependent sheets are updated.
				ToProjectsheetStart.Update();
				MinDate = ToProjectsheetStart.minDate;
				MaxDate = ToProjectsheetStart.maxDate;
				TotalRows = ToProjectsheetStart.TotalRows;
				Resources = ToProjectsheetStart.Resources;

				if (this.GenerateGantt == true && ToProjectsheetStart.AllowGantt ==true )
				{
					ToGanttStart.Update(MinDate, MaxDate, TotalRows);
				}

				if (this.GenerateTimesheets == true)
				{
					ToTimesheetsStart.Update(TotalRows, MinDate, MaxDate, Resources);
				}

				this.ProgressForm.Hide();

				this.Show();
			}
			catch (Exception ex)
			{
				this.ProgressForm.TopMost=false;
				System.Windows.Forms.MessageBox.Show("An error occured: \r\n" + ex.Message + "\r\n" + ex.StackTrace + "\r\n\r\nThe update sheets process is canceled." ,"2Way XLS add-in");
				this.ProgressForm.Close();
				this.CleanAndQuit();
			}
		}

		// Update Mindmanager with the data from Excel
		public void UpdateMM()
		{
			try
			{
                // bulletproofing
                if (this.mmDocument.IsReadOnly)
                {
                    System.Windows.Forms.MessageBox.Show("The map seems to be read only, add-in cannot update this map", "2Way XLS add-in");
                    return;
                }
                    
				// Progress here counts rows, using TotalRows from the last export or sheet update,
				// not the step count.
				this.ProgressForm.SetMax(TotalRows);
				this.Hide();
				this.ProgressForm.Show();
				// The created object is not kept, so everything happens in this constructor call.
				new UpdateMM(mmDocument, xlProjectsheet, TotalRows, ProgressForm);
				this.ProgressForm.Hide();
				this.Show();
			}
			catch (Exception ex)
			{
				this.ProgressForm.TopMost=false;
				System.Windows.Forms.MessageBox.Show("An error occured: \r\n" + ex.Message + "\r\n" + ex.StackTrace + "\r\n\r\nThe update map process is canceled." ,"2Way XLS add-in");
				this.ProgressForm.Close();
				this.CleanAndQuit();
			}
		}

		private void btnUpdateMap_Click(object sender, System.EventArgs e)
		{
			this.UpdateMM();
		}

		private void btnUpdateSheet_Click(object sender, System.EventArgs e)
		{
			UpdateExcel();
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Saves changes while closing. Any error is swallowed so that cleanup still runs.
				this.xlWorkbook.Close(true,System.Reflection.Missing.Value, System.Reflection.Missing.Value);
			}
			catch
			{
				//do nothing
			}
			this.CleanAndQuit();
		}

		/// <summary>
		/// Releases the workbook and Excel COM references if they are set, closes this form and
		/// then restores the saved culture. It is also the error path of ToExcel, UpdateExcel and
		/// UpdateMM.
		/// </summary>
		private void CleanAndQuit()
		{
			if (this.xlWorkbook != null)
			{
				Marshal.ReleaseComObject(xlWorkbook);
			}
			if (this.xlApplication != null)
			{
				Marshal.ReleaseComObject(xlApplication);
			}
			xlWorkbook = null;
			xlApplication = null;
			this.Close();
            Thread.CurrentThread.CurrentCulture = this.oldCI;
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmController));
			this.btnUpdateMap = new System.Windows.Forms.Button();
			this.btnUpdateSheet = new System.Windows.Forms.Button();
			this.btnCloseProject = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnUpdateMap
			// 
			this.btnUpdateMap.Location = new System.Drawing.Point(8, 8);
			this.btnUpdateMap.Name = "btnUpdateMap";
			this.btnUpdateMap.Size = new System.Drawing.Size(129, 25);
			this.btnUpdateMap.TabIndex = 1;
			this.btnUpdateMap.Text = "Update map";
			this.btnUpdateMap.UseVisualStyleBackColor = true;
			this.btnUpdateMap.Click += new System.EventHandler(this.btnUpdateMap_Click);
			// 
			// btnUpdateSheet
			// 
			this.btnUpdateSheet.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnUpdateSheet.Location = new System.Drawing.Point(144, 8);
			this.btnUpdateSheet.Name = "btnUpdateSheet";
			this.btnUpdateSheet.Size = new System.Drawing.Size(129, 24);
			this.btnUpdateSheet.TabIndex = 2;
			this.btnUpdateSheet.Text = "Update sheets";
			this.btnUpdateSheet.UseVisualStyleBackColor = true;
			this.btnUpdateSheet.Click += new System.EventHandler(this.btnUpdateSheet_Click);
			// 
			// btnCloseProject
			// 
			this.btnCloseProject.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnCloseProject.Location = new System.Drawing.Point(280, 8);
			this.btnCloseProject.Name = "btnCloseProject";
			this.btnCloseProject.Size = new System.Drawing.Size(128, 24);
			this.btnCloseProject.TabIndex = 4;
			this.btnCloseProject.Text = "Close project";
			this.btnCloseProject.UseVisualStyleBackColor = true;
			this.btnCloseProject.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// frmController
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(417, 44);
			this.ControlBox = false;
			this.Controls.Add(this.btnCloseProject);
			this.Controls.Add(this.btnUpdateSheet);
			this.Controls.Add(this.btnUpdateMap);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Location = new System.Drawing.Point(350, 550);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmController";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "2Way XLS add-in";
			this.TopMost = true;
			this.ResumeLayout(false);

		}
	}
}

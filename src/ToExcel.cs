/*
 * Exports a MindManager map's topics into a new, visible Excel workbook as an indented task table,
 * with one row for each unfiltered topic. The constructor does all the work. It switches the
 * thread to en-US, builds a single 'Project' sheet with a title row and a header on row 3, then
 * calls GenerateTopics on the central topic. GenerateTopics walks the topic tree depth first,
 * writes each topic's task data from row 4 down, and groups each parent's child rows into outline
 * levels. It returns the last row number used, which the constructor uses to border and
 * date-format the table before it releases the Excel objects and restores the culture.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections;
using System.Globalization;
using System.Threading;
using Mindjet.MindManager.Interop;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddIn
{
	public class ToExcel
	{
		/// <summary>
		/// The one sheet that every row is written to; it is set in the constructor before
		/// GenerateTopics runs, and GenerateTopics relies on it.
		/// </summary>
		Excel.Worksheet xlProjectsheet;
		Document mmDocument;
		/// <summary>
		/// Maps each task's first resource name to the colour index it was given, so a resource
		/// keeps one colour across the whole sheet and across all recursive calls.
		/// </summary>
		Hashtable Resources;
		/// <summary>
		/// Stepped once per level-1 topic and once more at the end, matching the maximum set in the
		/// constructor.
		/// </summary>
		frmProgress ProgressForm;

		public ToExcel(Document mmDocument)
		{
			this.Resources = new Hashtable();
			this.mmDocument = mmDocument;

			//Save the regional settings and switch to en-US
			CultureInfo Localization = Thread.CurrentThread.CurrentCulture;
			// en-US makes DateTime.ToString and float.ToString in GenerateTopics produce the exact
			// strings its comparisons expect; the caller's culture is put back after the try
			// block, even after an error.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
			
			//New instance of the progress form
			ProgressForm = new frmProgress();
			ProgressForm.Show();

			ProgressForm.SetStatus("Initializing...");

			Object oMissing = System.Reflection.Missing.Value;
			String projectName;
            Excel.Application xlApp = null;
            Excel.Workbook xlWorkBook = null;
			int RowNumber = 0;

			try
			{
				xlApp = new Excel.Application();
				xlApp.Visible = true;
				xlWorkBook = xlApp.Workbooks.Add(oMissing);
				ProgressForm.SetStatus("Formatting...");
                this.xlProjectsheet = (Excel.Worksheet)xlWorkBook.Sheets[1];
                this.xlProjectsheet.Name = "Project";

				//Remove unwanted sheets
				int NewSheetsCount = xlWorkBook.Sheets.Count;
				if (NewSheetsCount > 1)
				{
					// Each pass deletes the sheet that is now at index 2, because deleting shifts
					// the later sheets down; with three sheets, sheet 2 is deleted twice.
					for(int k=2;k<=NewSheetsCount;k++)
                        ((Excel.Worksheet)xlWorkBook.Sheets[2]).Delete();
                }

				//Base formatting
				this.xlProjectsheet.Cells.Font.Name = "Verdana";
				this.xlProjectsheet.Cells.Font.Size = 8;
                this.xlProjectsheet.Tab.ColorIndex = 2;
				
				//Sheet headers formatting
				this.xlProjectsheet.Cells[3, "A"].Value2 = "Task";
				this.xlProjectsheet.Cells[3, "A"].ColumnWidth = "32.29";
				this.xlProjectsheet.Cells[3, "A"].Interior.ColorIndex = 11;
				this.xlProjectsheet.Cells[3, "A"].Cells.Borders.LineStyle = 1;
				this.xlProjectsheet.Cells[3, "A"].Font.Bold = true;
				this.xlProjectsheet.Cells[3, "A"].Font.ColorIndex = 2;

				this.xlProjectsheet.Cells[3, "B"].Value2 = "Start Date";
				this.xlProjectsheet.Cells[3, "B"].ColumnWidth = "17";
				this.xlProjectsheet.Cells[3, "B"].Interior.ColorIndex = 11;
				this.xlProjectsheet.Cells[3, "B"].Cells.Borders.LineStyle = 1;
				this.xlProjectsheet.Cells[3, "B"].Font.Bold = true;
				this.xlProjectsheet.Cells[3, "B"].Font.ColorIndex = 2;

				this.xlProjectsheet.Cells[3, "C"].Value2 = "Due Date";
				this.xlProjectsheet.Cells[3, "C"].ColumnWidth = "17";
				this.xlProjectsheet.Cells[3, "C"].Interior.ColorIndex = 11;
				this.xlProjectsheet.Cells[3, "C"].Cells.Borders.LineStyle = 1;
				this.xlProjectsheet.Cells[3, "C"].Font.Bold = true;
				this.xlProjectsheet.Cells[3, "C"].Font.ColorIndex = 2;

				this.xlProjectsheet.Cells[3, "D"].Value2 = "%";
				this.xlProjectsheet.Cells[3, "D"].ColumnWidth = "4.86";
				this.xlProjectsheet.Cells[3, "D"].Interior.ColorIndex = 11;
				this.xlProjectsheet.Cells[3, "D"].Cells.Borders.LineStyle = 1;
				this.xlProjectsheet.Cells[3, "D"].Font.Bold = true;
				this.xlProjectsheet.Cells[3, "D"].Font.ColorIndex = 2;

				this.xlProjectsheet.Cells[3, "E"].Value2 = "Priority";
				this.xlProjectsheet.Cells[3, "E"].ColumnWidth = "6.86";
				this.xlProjectsheet.Cells[3, "E"].Interior.ColorIndex = 11;
				this.xlProjectsheet.Cells[3, "E"].Cells.Borders.LineStyle = 1;
				this.xlProjectsheet.Cells[3, "E"].Font.Bold = true;
				this.xlProjectsheet.Cells[3, "E"].Font.ColorIndex = 2;

				this.xlProjectsheet.Cells[3, "F"].Value2 = "Hours";
				this.xlProjectsheet.Cells[3, "F"].ColumnWidth = "6.86";
				this.xlProjectsheet.Cells[3, "F"].Interior.ColorIndex = 11;
				this.xlProjectsheet.Cells[3, "F"].Cells.Borders.LineStyle = 1;
				this.xlProjectsheet.Cells[3, "F"].Font.Bold = true;
				this.xlProjectsheet.Cells[3, "F"].Font.ColorIndex = 2;

				this.xlProjectsheet.Cells[3, "G"].Value2 = "Resources";
				this.xlProjectsheet.Cells[3, "G"].ColumnWidth = "45.43";
				this.xlProjectsheet.Cells[3, "G"].Interior.ColorIndex = 11;
				this.xlProjectsheet.Cells[3, "G"].Cells.Borders.LineStyle = 1;
				this.xlProjectsheet.Cells[3, "G"].Font.Bold = true;
				this.xlProjectsheet.Cells[3, "G"].Font.ColorIndex = 2;

				//Base layout and format settings
                this.xlProjectsheet.Outline.SummaryRow = Excel.XlSummaryRow.xlSummaryAbove;
                // The summary-above setting just made lets each group formed in GenerateTopics
                // fold into the parent topic row directly above it.
                this.xlProjectsheet.Outline.AutomaticStyles = false;
                projectName = this.mmDocument.CentralTopic.Text;
				this.xlProjectsheet.Cells[1, 1].Value2 = projectName;
				this.xlProjectsheet.Cells[1, 1].Font.Bold = true;
				this.xlProjectsheet.Cells[1, 6].Value2 = "Date:";
                // TODAY() is a formula, so the cell shows the date on which the workbook is
                // recalculated, not a value fixed at export.
                this.xlProjectsheet.Cells[1, 7].Formula = "=TODAY()";
                this.xlProjectsheet.Cells[1, 7].NumberFormat = "dd-mmm-yyyy";
                this.xlProjectsheet.Cells[1, 7].Font.Bold = true;
				this.xlProjectsheet.Cells[1, 6].HorizontalAlignment = Excel.Constants.xlRight;
				this.xlProjectsheet.Cells[1, 7].HorizontalAlignment = Excel.Constants.xlLeft;

				//Start recursively iterating through all the topics
				int TotalTopicsCount = this.mmDocument.CentralTopic.AllSubTopics.Count;
				// With no subtopics, RowNumber starts at 1, so the border and date formatting
				// below still cover one empty row, row 4; otherwise it starts at 0 and the first
				// topic lands on row 4.
				if (TotalTopicsCount == 0)
				{
					RowNumber = 1;
				}

				//Set the max value of the progress bar
				ProgressForm.SetMax(TotalTopicsCount + 1);

				//Generate the topics...
				RowNumber = GenerateTopics(this.mmDocument.CentralTopic, 1, RowNumber);
		
				// Final step of the SetMax(count + 1) range; GenerateTopics made one step for each
				// level-1 topic.
				ProgressForm.SetStep();

				ProgressForm.SetStatus("Formatting...");

				//Set border around the table
                string XLTableRange = "A" + (RowNumber + 3);
                // Data rows run from 4 to RowNumber + 3; for example, five written topics give
                // RowNumber 5 and a table ending on row 8.
                this.xlProjectsheet.get_Range("A4", XLTableRange).Cells.Interior.ColorIndex = 36;
                this.xlProjectsheet.get_Range("A4", XLTableRange).Cells.Borders.LineStyle = 1;
                this.xlProjectsheet.get_Range("B4", XLTableRange).Cells.Borders.LineStyle = 1;
                this.xlProjectsheet.get_Range("C4", XLTableRange).Cells.Borders.LineStyle = 1;
                this.xlProjectsheet.get_Range("D4", XLTableRange).Cells.Borders.LineStyle = 1;
                this.xlProjectsheet.get_Range("E4", XLTableRange).Cells.Borders.LineStyle = 1;
                this.xlProjectsheet.get_Range("F4", XLTableRange).Cells.Borders.LineStyle = 1;
                this.xlProjectsheet.get_Range("G4", XLTableRange).Cells.Borders.LineStyle = 1;

				//Format dates
				string xlStartDateRange = "B" + (RowNumber + 3);
				string xlDueDateRange = "C" + (RowNumber + 3);
                this.xlProjectsheet.get_Range("B4", xlStartDateRange).NumberFormat = "dd-mmm-yyyy";
                this.xlProjectsheet.get_Range("C4", xlDueDateRange).NumberFormat = "dd-mmm-yyyy";

				ProgressForm.SetStatus("Done!");
			}
			catch(Exception E)
			{
				// Dropping TopMost lets the message box show above the progress form. The export
				// stops here, but the cleanup below still runs.
				ProgressForm.TopMost = false;
				MessageBox.Show("An error occured: \r\n" + E.Message + "\r\n" + E.StackTrace + "\r\n\r\nThe export process is canceled.", "aHa!1Way XLS add-in");
			}

			// Only the workbook and application wrappers are released; Quit is never called, so
			// Excel stays open and visible with the result.
			if (xlWorkBook != null)
				Marshal.ReleaseComObject(xlWorkBook);
			if (xlApp != null)
				Marshal.ReleaseComObject(xlApp);
			xlWorkBook = null;
			xlApp = null;
			
			//restore regional settings
			Thread.CurrentThread.CurrentCulture = Localization;

			//close the progress form
			ProgressForm.Close();
		}

		//Generates a single topic
		//We are using recursion magic here, since mindmanager has
		//no method to list subtopics in a flat form.
		private int GenerateTopics(Topic mmParentTopic, int TopicLevel, int RowNumber)
		{
			// Returns the running row count: RowNumber grows by one for each written topic, here
			// and in every recursive call, and the sheet row is always RowNumber + 3 because the
			// header sits on row 3.
			string Start, Due;
			int Hours;
			int ItemResources;
			string TrimmedResource;
			const int ResourcesOffset = 5;

			float Complete;
			DateTime StartDate, DueDate;
			
			MmTaskPriority Priority;
			string TaskResources;
        
			//Get subtopics count for the current level
			int TopicsCount = mmParentTopic.AllSubTopics.Count;
			// RowStart is the parent's own row count, so the rows this call and its descendants
			// add are RowStart + 1 through RowNumber, and those are grouped at the end.
			int RowStart = RowNumber;

			//Iterate through the topics
			for (int i = 1; i <= TopicsCount; i++)
			{
				//Increment the status bar
				if (TopicLevel == 1)
				{
					ProgressForm.SetStep();
				}

				//Get the current topic
				Topic CurrentTopic = mmParentTopic.AllSubTopics[i];

				//Check if the topic is filtered
				if(!(CurrentTopic.Filtered))
				{
					// A filtered topic gets no row, but the recursion below still runs for it, so
					// its unfiltered subtopics are still written.
					RowNumber++;

					//Topic Name
					string Title = CurrentTopic.Text;

					//Task properties
					StartDate = CurrentTopic.Task.StartDate;
					DueDate = CurrentTopic.Task.DueDate;
					TaskResources = CurrentTopic.Task.Resources;
					Complete = CurrentTopic.Task.Complete;
					Priority = CurrentTopic.Task.Priority;
					Hours = CurrentTopic.Task.DurationInHours;
					string Description = CurrentTopic.Notes.Text;
					ProgressForm.SetStatus("Adding '" + CurrentTopic.Text + "'");

					//Set the data on the sheet
					//task title
					this.xlProjectsheet.Cells[RowNumber + 3, 1].Value2 = Title;
					// Level-1 titles get font colour index 5, and titles on levels 1 and 2 are
					// bold.
					if (TopicLevel == 1)
					{
						this.xlProjectsheet.Cells[RowNumber + 3, 1].Font.ColorIndex = 5;
					}
					if (TopicLevel < 3)
					{
                        this.xlProjectsheet.Cells[RowNumber + 3, 1].Font.Bold = true;
					}
					//task start date
					Start = StartDate.ToString();
					// Under the en-US culture set in the constructor, this string is the OLE
					// Automation zero date; a topic with that value gets '-' instead of a date.
					if (Start != "12/30/1899 12:00:00 AM")
					{
						this.xlProjectsheet.Cells[RowNumber + 3, 2].Value2 = StartDate;
					}
					else
					{
						this.xlProjectsheet.Cells[RowNumber + 3, 2].Value2 = "-";
					}
					
					//task due date
					Due = DueDate.ToString();
					// Same zero-date test as for the start date.
					if (Due != "12/30/1899 12:00:00 AM")
					{
						this.xlProjectsheet.Cells[RowNumber + 3, 3].Value2 = DueDate;
					}
					else
					{
						this.xlProjectsheet.Cells[RowNumber + 3, 3].Value2 = "-";
					}

					//task's complete ratio
					if (Complete.ToString() != "-1")
					{
						this.xlProjectsheet.Cells[RowNumber + 3, 4].Value2 = Complete;
					}
					else
					{
						// A completion of -1 is written as 0, so the column always holds a number.
						this.xlProjectsheet.Cells[RowNumber + 3, 4].Value2 = 0;
					}

					//task priority
					this.xlProjectsheet.Cells[RowNumber + 3, 5].Value2 = Priority;

					//task's estimated completion time
					this.xlProjectsheet.Cells[RowNumber + 3, 6].Value2 = Hours;

					//task description
					Description = Description.Replace('\r', ' ');
					if (Description != "")
					{
                        // Carriage returns were turned into spaces just above, so a CRLF line
                        // break becomes a space plus a line feed in the cell comment; AutoSize
                        // then fits the comment box to the text.
                        this.xlProjectsheet.Cells[RowNumber + 3, 1].AddComment(Description);
                        this.xlProjectsheet.Cells[RowNumber + 3, 1].Comment.Shape.TextFrame.AutoSize = true;
					}

					//Resource names and tinting
                    if (TaskResources != "")
					{
						// Only the text before the first comma picks the colour; a comma at index
						// 0 fails the > 0 test, so the whole string becomes the key. For example,
						// 'A, B' keys on 'A', while the cell still shows 'A, B'.
						int Comma = TaskResources.IndexOf(',');
						if (Comma > 0)
						{
							TrimmedResource = TaskResources.Substring(0, Comma);
						}
						else
						{
							TrimmedResource = TaskResources;
						}
						
						if (this.Resources.ContainsKey(TrimmedResource))
						{
							 // A first resource seen earlier anywhere on the sheet reuses its
							 // stored index.
							 ItemResources = Convert.ToInt32(this.Resources[TrimmedResource]);
						}
						else
						{
							// Colour indexes start at 5 and go up by one for each new first
							// resource, for example 5, 6, 7 for the first three; after 56, the
							// palette's last, they start at 5 again.
							ItemResources = this.Resources.Count % 52 + ResourcesOffset;
							this.Resources.Add(TrimmedResource, ItemResources);
						}

						this.xlProjectsheet.Cells[RowNumber + 3, 7].Interior.ColorIndex = ItemResources;
						this.xlProjectsheet.Cells[RowNumber + 3, 7].Value2 = TaskResources;
					}
					else
					{
						this.xlProjectsheet.Cells[RowNumber + 3, 7].Value2 = "-";
					}
				}

				//Start a new recursion iteration
				if (TopicLevel <= 8)
				{
					// Recursion goes down to level 9: a call at level 8 still descends, but one at
					// level 9 does not, so topics deeper than level 9 are left out.
					RowNumber = GenerateTopics(CurrentTopic, TopicLevel+1, RowNumber);
				}
			}

			//No more subtopics: group the rows of the current level
			if(RowNumber > RowStart && TopicLevel > 1)
 			{
                Excel.Range formatRange;
                // Groups the sheet rows of this call's descendants. For example, a level-2 call
                // with RowStart 1 (parent on row 4) that writes two rows ends at RowNumber 3 and
                // groups rows '5:6'. Nested calls group again, building deeper outline levels;
                // level-1 rows are never grouped.
                formatRange = this.xlProjectsheet.get_Range(RowStart +4 +":"+ (RowNumber+3), System.Type.Missing);
                formatRange.Group(System.Type.Missing,
                    System.Type.Missing, System.Type.Missing, System.Type.Missing);
            }
        	
			//Return an updated RowNumber value...	
			return RowNumber;
		}
	}
}

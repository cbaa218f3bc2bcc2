using System;
using Microsoft.Office.Interop.Excel;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;

namespace AddIn
{
    /// <summary>
    /// Builds one worksheet per resource named in column G of the Project sheet, keyed by the
    /// cleaned resource name so repeat exports reuse the same sheets.
    /// </summary>
    public class ToTimesheets
    {
        // Keyed without regard to case, as Excel compares sheet names.
        Hashtable Timesheets = new Hashtable(StringComparer.OrdinalIgnoreCase);
        Workbook xlWorkbook;
        Worksheet xlProjectSheet;
        int TotalRows;
        DateTime MinDate;
        DateTime MaxDate;
        frmProgress ProgressForm;
        Hashtable Resources;
        Hashtable OldTimesheets;
        int MonthCount;

        /// <summary>
        /// Constructor method
        /// </summary>
        /// <param name="xlWorkbook">Reference to the excelWorkbook</param>
        /// <param name="xlProjectSheet">Reference to the Project worksheet</param>
        /// <param name="ProgressForm">Reference to the progress window</param>
        public ToTimesheets(Workbook xlWorkbook, Worksheet xlProjectSheet, frmProgress ProgressForm)
        {
            this.xlWorkbook = xlWorkbook;
            this.xlProjectSheet = xlProjectSheet;
            this.ProgressForm = ProgressForm;
        }

        /// <summary>
        /// Create and format the timesheets.
        /// </summary>
        /// <param name="TotalRows">The total number of tasks in the project.</param>
        /// <param name="MinDate">The minimun date from the project.</param>
        /// <param name="MaxDate">The maximum date from the project</param>
        /// <param name="Resources">The hash table of resources with colours.</param>
        public void Export(int TotalRows, DateTime MinDate, DateTime MaxDate, Hashtable Resources)
        {
            this.TotalRows = TotalRows;
            this.MinDate = MinDate;
            this.MaxDate = MaxDate;
            this.Resources = Resources;
            Create();
            Format();
            // Keeps the map from this export so Update can find and delete sheets that end up
            // empty.
            OldTimesheets = Timesheets;
        }

        /// <summary>
        /// Updates the timesheets
        /// </summary>
        /// <param name="TotalRows">The total number of tasks in the project.</param>
        /// <param name="MinDate">The minimun date from the project.</param>
        /// <param name="MaxDate">The maximum date from the project</param>
        /// <param name="Resources">The hash table of resources with colours.</param>
        public void Update(int TotalRows, DateTime MinDate, DateTime MaxDate, Hashtable Resources)
        {
            this.TotalRows = TotalRows;
            this.MinDate = MinDate;
            this.MaxDate = MaxDate;
            this.Resources = Resources;
            // Clear must run before Create so each row count restarts at zero, and
            // DeleteOldTimesheets must run after Create so only sheets that got no task this time
            // have a row count of zero.
            Clear();
            Create();
            DeleteOldTimesheets();
            Format();
            
        }

        #region Create Methods
        /// <summary>
        /// Creates the timesheets from the project data
        /// </summary>
        private void Create()
        {
            ProgressForm.SetStep();
            ProgressForm.SetStatus("Creating timesheets");
            ProgressForm.SetSubMax(TotalRows);

            // The span in calendar months, e.g. 31 January to 30 April gives 3, which yields four
            // month columns because the header loop is inclusive.
            MonthCount = (MaxDate.Year - MinDate.Year) * 12 + MaxDate.Month - MinDate.Month;
            // An unset date or a span within one month still gets one month count, so the column
            // layout never collapses.
            if (MonthCount < 1 || MinDate == DateTime.MinValue || MaxDate == DateTime.MinValue)
            {
                MonthCount = 1;
            }

            string ResourceString; //Resource
            Range CurrentCell; //Current cell
	        
             //Running through the list of tasks should reveal Resources of each task
            for (int i = 0; i <= TotalRows - 1; i++)
            {
                ProgressForm.SetSubStep();
                CurrentCell = xlProjectSheet.get_Range("G" + (i + 4).ToString(),
                                                "G" + (i + 4).ToString());
                ResourceString = Convert.ToString(CurrentCell.Value2);
		
                // A cell may list several resources separated by commas, and a "-" entry means no
                // one is assigned; an empty entry, from a doubled or trailing comma, names no one.
                if (ResourceString != "")
                {
                    foreach (string ResourceName in ResourceString.Split(','))
                    {
                        string ResourceNameString = ResourceName.Trim();
                        if (ResourceNameString != "-" && ResourceNameString != "")
                        {
                            AddTaskToTimesheet(ResourceNameString, i);
                        }
                    }		
                }
            }
        }

        /// <summary>
        /// Creates an Excel worksheet and assigns header information to it for a resource.
        /// </summary>
        /// <param name="ResourceNameString">The name of the Resource the timesheet is for.</param>
        /// <returns>The Timesheet associated with the new worksheet.</returns>
        private Timesheet CreateTimesheet(string ResourceNameString)
        {
            Worksheet CurrentTimesheetWorsheet, LastWorksheet;
            Timesheet CurrentTimesheet = new Timesheet();

            ProgressForm.SetSubStatus("Creating timesheet template for " + ResourceNameString);
		
            // New sheets are appended after the last sheet so the Project sheet order is kept.
            LastWorksheet = (Worksheet)xlWorkbook.Sheets[xlWorkbook.Sheets.Count];
            CurrentTimesheetWorsheet = (Worksheet) xlWorkbook.Worksheets.Add(Missing.Value, LastWorksheet, Missing.Value,
                                                                             Missing.Value);
            // The tab colour is looked up with the raw name, before cleaning, because that is how
            // the Resources table is keyed.
            CurrentTimesheetWorsheet.Tab.Color = Resources[ResourceNameString];
    
            // Excel sheet names cannot hold some characters or exceed 31 characters, so the
            // cleaned name is used both as the sheet name and as the map key.
            ResourceNameString = CleanResourceName(ResourceNameString);
            CurrentTimesheetWorsheet.Name = ResourceNameString;
            Range FirstCell  = (Range) CurrentTimesheetWorsheet.Cells[1, 1];
            FirstCell.Formula = "=Project!A1";
            FirstCell.ColumnWidth = "32.29";
            Range SecondCell = (Range)CurrentTimesheetWorsheet.Cells[1, 2];
            SecondCell.Value2 = ResourceNameString;
            SecondCell.ColumnWidth = "11.57";
            CurrentTimesheetWorsheet.Cells.Font.Name = "Verdana";
            CurrentTimesheetWorsheet.Cells.Font.Size = 8;
            ((Range)CurrentTimesheetWorsheet.Rows[1, Missing.Value]).Interior.ColorIndex = 36;
            ((Range)CurrentTimesheetWorsheet.Rows[1, Missing.Value]).Font.Bold = true; 						

            ((Range)CurrentTimesheetWorsheet.Rows[2, Missing.Value]).Interior.ColorIndex = 36;
            ((Range)CurrentTimesheetWorsheet.Rows[2, Missing.Value]).Font.Bold = true; 				
            ((Range)CurrentTimesheetWorsheet.Rows[2, Missing.Value]).RowHeight = 20;
            ((Range)CurrentTimesheetWorsheet.Cells[2, 1]).Value2 = "Task";

            CurrentTimesheet.xlWorksheet = CurrentTimesheetWorsheet;
            // The key must match the one AddTaskToTimesheet checks, which is why both sides clean
            // the name the same way.
            Timesheets.Add(ResourceNameString, CurrentTimesheet);
            return CurrentTimesheet;	
        }

        /// <summary>
        /// Adds a task to a resource's timesheet
        /// </summary>
        /// <param name="Resource">The resource assigned to the task.</param>
        /// <param name="CurrentRow">The current row of the project workbook being examined.</param>
        private void AddTaskToTimesheet(string Resource, int CurrentRow)
        {
            Worksheet CurrentTimesheetWorsheet;
            Timesheet CurrentTimesheet;
            int RowCount;

            // The name is cleaned here so that names differing only in stripped characters share
            // one sheet.
            String ResourceNameString= CleanResourceName(Resource);			                                                            

            if (Timesheets.ContainsKey(ResourceNameString))
            {
                CurrentTimesheet = (Timesheet)Timesheets[ResourceNameString];
                RowCount = CurrentTimesheet.RowCount;
            }
            else
            {
                CurrentTimesheet = CreateTimesheet(Resource);
                // A new sheet writes its first task on row 3, just below the two header rows.
                RowCount = 0;
            }
	
            CurrentTimesheetWorsheet = CurrentTimesheet.xlWorksheet;
	
            Range TaskName = xlProjectSheet.get_Range("A" + (CurrentRow + 4).ToString(),
                                               "A" + (CurrentRow + 4).ToString()); 
            string TaskNameString = Convert.ToString(TaskName.Value2);
            ProgressForm.SetSubStatus("Adding '" + TaskNameString + "' for " + Resource);
            // The cells are formulas pointing back to the Project row, so edits to task names,
            // budgets or dates flow through without a re-export.
            string Formula = "=Project!A" + (CurrentRow + 4).ToString();
            ((Range)CurrentTimesheetWorsheet.Cells[RowCount + 3, 1]).Formula = Formula;
            ((Range)CurrentTimesheetWorsheet.Cells[RowCount + 3, 2]).Value2 = " ";
            
            ((Range)CurrentTimesheetWorsheet.Cells[RowCount + 3, MonthCount + 4]).Formula =
                "=SUM(C" + (RowCount + 3).ToString() + ":" +
                SpreadsheetHelpers.ColumnLetter((MonthCount + 2)) + (RowCount + 3).ToString() + ")";

            string BudgetFormula = "=Project!F" + (CurrentRow + 4).ToString();
            ((Range)CurrentTimesheetWorsheet.Cells[RowCount + 3, MonthCount + 5]).Formula = BudgetFormula; 
            
            string DueDateFormula = "=Project!C" + (CurrentRow + 4).ToString();
            ((Range)CurrentTimesheetWorsheet.Cells[RowCount + 3, MonthCount + 6]).Formula = DueDateFormula;
            ((Range)CurrentTimesheetWorsheet.Cells[RowCount + 3, MonthCount + 6]).NumberFormat = "dd-mmm-yyyy;-;-;@";
            
            // The row count is the next free row offset and also the emptiness test used when old
            // sheets are deleted.
            CurrentTimesheet.RowCount++;	
        }

        /// <summary>
        /// Format the timesheet.
        /// </summary>
        /// <param name="CurrentTimesheet">The timesheet to format</param>
        private void FinalizeTimesheet(Timesheet CurrentTimesheet)
        {
            Worksheet CurrentTimesheetWorsheet = CurrentTimesheet.xlWorksheet;
            int RowCount = CurrentTimesheet.RowCount;

            // Month headers fill columns C onward, one per month from MinDate; with MonthCount 3
            // they fill C to F. They are written here, after the tasks, so that an Update gives
            // the sheets that already exist the new layout too.
            for (int DateProgress = 0; DateProgress <= MonthCount; DateProgress++)
            {
                DateTime Month = MinDate.AddMonths(DateProgress);
                string CurrentMonth = Month.ToString("MMM");
                ((Range)CurrentTimesheetWorsheet.Cells[2, DateProgress + 3]).Value2 = CurrentMonth;
                ((Range)CurrentTimesheetWorsheet.Cells[2, DateProgress + 3]).ColumnWidth = "3.00";
            }

            ((Range) CurrentTimesheetWorsheet.Cells[2, MonthCount + 4]).Value2 = "Total"; 
            ((Range)CurrentTimesheetWorsheet.Cells[1, MonthCount + 4]).ColumnWidth = "5.50";

            ((Range) CurrentTimesheetWorsheet.Cells[2, MonthCount + 5]).Value2 = "Budget"; 
            ((Range)CurrentTimesheetWorsheet.Cells[1, MonthCount + 5]).ColumnWidth = "5.50";

            ((Range) CurrentTimesheetWorsheet.Cells[2, MonthCount + 6]).Value2 = "Due date";
            ((Range)CurrentTimesheetWorsheet.Cells[1, MonthCount + 6]).ColumnWidth = "10.00";
	
            ((Range)CurrentTimesheetWorsheet.Cells[RowCount + 3, 1]).Value2 = "Total";
            ((Range)CurrentTimesheetWorsheet.Rows[RowCount + 3, Missing.Value]).Interior.ColorIndex = 36;
            ((Range)CurrentTimesheetWorsheet.Rows[RowCount + 3, Missing.Value]).Font.Bold = true; 

            ((Range)CurrentTimesheetWorsheet.Cells[RowCount + 3, MonthCount + 4]).Formula = "=SUM(" + SpreadsheetHelpers.ColumnLetter(MonthCount + 3) +
                                                   "3:" + SpreadsheetHelpers.ColumnLetter(MonthCount + 3) +
                                                   (RowCount + 2).ToString() + ")";	
            ((Range)CurrentTimesheetWorsheet.Cells[RowCount + 3, MonthCount + 5]).Formula = "=SUM(" + SpreadsheetHelpers.ColumnLetter(MonthCount + 4) +
                                                   "3:" + SpreadsheetHelpers.ColumnLetter(MonthCount + 4) +
                                                   (RowCount + 2).ToString() + ")";	

            ((Range)CurrentTimesheet.xlWorksheet.Cells[RowCount + 4, 1]).Value2 = "Present date";
            ((Range)CurrentTimesheetWorsheet.Rows[RowCount + 4, Missing.Value]).Interior.ColorIndex = 36;
            ((Range)CurrentTimesheetWorsheet.Rows[RowCount + 4, Missing.Value]).Font.Bold = true; 
            
            ((Range)CurrentTimesheetWorsheet.Cells[RowCount + 4, 2]).Formula = "=TODAY()";	

            // ColumnLetter counts from zero, so the border runs to the Due date column.
            CurrentTimesheetWorsheet.get_Range("A2", SpreadsheetHelpers.ColumnLetter((MonthCount + 5)) +
                                                  (RowCount + 3).ToString()).Cells.Borders.LineStyle = 1;	
        }

        private void ClearTimesheet(Timesheet CurrentTimesheet)
        {
            Worksheet CurrentTimesheetWorsheet = CurrentTimesheet.xlWorksheet;
            int RowCount = CurrentTimesheet.RowCount;
            // The cleared block ends at the Due date column of the layout being replaced, and
            // RowCount + 4 takes in the Total and Present date rows written by FinalizeTimesheet.
            Range RangeToClean = CurrentTimesheetWorsheet.get_Range("A3", SpreadsheetHelpers.ColumnLetter(MonthCount + 5) + (RowCount + 4));
            RangeToClean.Rows.Delete(XlDirection.xlUp);
            // Its month and total headers go too; FinalizeTimesheet writes the new ones.
            CurrentTimesheetWorsheet.get_Range("C2", SpreadsheetHelpers.ColumnLetter(MonthCount + 5) + "2").ClearContents();
            // Resetting to zero lets DeleteOldTimesheets spot sheets that receive no task on the
            // next Create.
            CurrentTimesheet.RowCount = 0;
        }

        /// <summary>
        /// Clear the data from all timesheets
        /// </summary>
        private void Clear()
        {
            foreach (DictionaryEntry CurrentEntry in Timesheets)
            {
                Timesheet CurrentTimesheet = (Timesheet) CurrentEntry.Value;
                ClearTimesheet(CurrentTimesheet);
            }		
        }

        /// <summary>
        /// A new table is built instead of removing entries inside the loop, because a Hashtable
        /// cannot be changed while it is being enumerated.
        /// </summary>
        private void DeleteOldTimesheets()
        {
            Hashtable NewTimesheets = new Hashtable(StringComparer.OrdinalIgnoreCase);

            //Checks old timesheets, if empty then delete.  If not add it to the new timesheets
            foreach (DictionaryEntry CurrentEntry in Timesheets)
            {
                Timesheet CurrentTimesheet = (Timesheet) CurrentEntry.Value;
                if (CurrentTimesheet.RowCount == 0)
                {
                    CurrentTimesheet.xlWorksheet.Delete();
                }
                else
                {
                    NewTimesheets.Add(CurrentEntry.Key, CurrentEntry.Value);
                }
            }				
            Timesheets = NewTimesheets;
        }

        /// <summary>
        /// Format timesheets after creation.
        /// </summary>
        private void Format()
        {
            // Formatting runs after every task has been added, so each total row lands just below
            // that sheet's final task row.
            ProgressForm.SetStep();
            ProgressForm.SetStatus("Formatting timesheets");
            ProgressForm.SetSubMax(Timesheets.Count);
	
            foreach (DictionaryEntry CurrentEntry in Timesheets)
            {           
                ProgressForm.SetSubStep();
                ProgressForm.SetSubStatus(CurrentEntry.Key.ToString());
		
                Timesheet CurrentTimesheet = (Timesheet)CurrentEntry.Value;
                FinalizeTimesheet(CurrentTimesheet);
            }
        }
		
        #endregion

        /// <summary>
        /// Cleans a resource name of invalid characters.
        /// </summary>
        /// <param name="ResourceName">The resource name to sanitise.</param>
        /// <returns>The sanitised resource name.</returns>
        private string CleanResourceName(string ResourceName)
        {
            ResourceName = ResourceName.Replace(":", "");
            ResourceName = ResourceName.Replace("\\", "");
            ResourceName = ResourceName.Replace("/", "");
            ResourceName = ResourceName.Replace("?", "");
            ResourceName = ResourceName.Replace("*", "");
            ResourceName = ResourceName.Replace("[", "");
            ResourceName = ResourceName.Replace("]", "");
            ResourceName = ResourceName.Replace("'", "");
            if (ResourceName.Length > 31)
            {
                // 31 characters is Excel's limit for a worksheet name; longer names are cut, so
                // two long names sharing their first 31 characters map to the same sheet.
                ResourceName = ResourceName.Remove(31, ResourceName.Length - 31);
            }
            return ResourceName;
        }

    }
}

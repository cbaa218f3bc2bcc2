/*
 * Copies edits from the Project sheet back into the MindManager map, doing all of its work in the
 * constructor. It sets the central topic's text from cell A1. For each data row from sheet row 4
 * to TotalRows + 3, it finds the topic whose Guid is in column H. It then compares the title,
 * dates, completion, priority, hours and resources with that topic and writes only the values that
 * differ. Rows whose Guid matches no topic are skipped, and the columns and the "-" and 0
 * placeholders are read as ToProjectsheet writes them.
 */
using System;
using EXCEL = Microsoft.Office.Interop.Excel;
using MINDJET = Mindjet.MindManager.Interop;

namespace AddIn
{
    //"Update MindManager" button
    public class UpdateMM
    {
        /// <summary>
        /// TotalRows must be the count from the Fill that built the sheet; rows below that range
        /// are not read.
        /// </summary>
        public UpdateMM(MINDJET.Document mmDocument, EXCEL.Worksheet xlProjectsheet, int TotalRows, frmProgress ProgressForm)
        {
            string Guid;
            MINDJET.Topic mmUpdateTopic;
            string Title;
            DateTime StartDate;
            DateTime DueDate;
            int Complete;
            int Priority;
            int durationInHours;
            string Resources;
            EXCEL.Range Range;
            
            ProgressForm.SetStatus("Updating map...");
            //doc edits
            MINDJET.Topic mmActiveTopic = mmDocument.CentralTopic;
            string MTopicTitle = xlProjectsheet.Cells[1, 1].Value2.ToString();
            mmActiveTopic.Text = MTopicTitle;
            
            for (int i = 4; i < (TotalRows + 4); i++)
            {
                ProgressForm.SetStep();
                // get Guid for each row
                Guid = xlProjectsheet.Cells[i, 8].Value2.ToString();
                // get Topic, if exists, with specified Guid, return object if exists or null if not
                mmUpdateTopic = (MINDJET.Topic)mmDocument.Range(MINDJET.MmRange.mmRangeAllTopics, true).FindByGuid(Guid);            
                if (mmUpdateTopic != null) //process existing topics
                {
                    Title = xlProjectsheet.Cells[i, 1].Value2.ToString();
                    if (mmUpdateTopic.Text != Title)
                    {
                        mmUpdateTopic.Text = Title;
                    }
                    ProgressForm.SetSubStatus("Processing topic '" + Title + "'");
                    Range = (EXCEL.Range)xlProjectsheet.Cells[i, 2];
                    // Convert.ToInt64 rounds the serial date to a whole day, so a time of day in
                    // the cell is dropped; 0 or blank is not above SpreadsheetHelpers.MinimumDate and
                    // leaves the topic's date as it was.
                    StartDate = DateTime.FromOADate(Convert.ToInt64(Range.Value2));
                    if ((StartDate > SpreadsheetHelpers.MinimumDate) && (StartDate != mmUpdateTopic.Task.StartDate))
                    {
                        mmUpdateTopic.Task.StartDate = StartDate;
                    }
                    Range = (EXCEL.Range)xlProjectsheet.Cells[i, 3];
                    DueDate = DateTime.FromOADate(Convert.ToInt64(Range.Value2));
                    if ((DueDate > SpreadsheetHelpers.MinimumDate) && (DueDate != mmUpdateTopic.Task.DueDate))
                    {
                        mmUpdateTopic.Task.DueDate = DueDate;
                    }
                    Range = (EXCEL.Range)xlProjectsheet.Cells[i, 4];
                    Complete = Convert.ToInt32(Range.Value2);
                    // Completion follows three cases. A 0 is written unless the topic holds -1,
                    // which ToProjectsheet showed as 0, so an unset value stays unset; any
                    // positive value is written; a negative cell value is ignored. Example: a
                    // topic holding -1 with a cell of 0 is left unchanged, while a topic holding
                    // 40 with a cell of 0 is set to 0.
                    if (Complete != mmUpdateTopic.Task.Complete)
                    {
                        if ((Complete == 0) && (mmUpdateTopic.Task.Complete != -1))
                        {
                            mmUpdateTopic.Task.Complete = Complete;
                        }
                        else
                            if (Complete > 0)
                            {
                                mmUpdateTopic.Task.Complete = Complete;
                            }
                    }
                    Range = (EXCEL.Range)xlProjectsheet.Cells[i, 5];
                    Priority = Convert.ToInt32(Range.Value2);
                    // Cell values 1 to 9 map to priorities P1 to P9; any other value, including a
                    // blank cell converted to 0, becomes no priority.
                    switch (Priority)
                    {
                        case 1: Priority = (int)MINDJET.MmTaskPriority.mmTaskPriority_P1;
                            break;
                        case 2: Priority = (int)MINDJET.MmTaskPriority.mmTaskPriority_P2;
                            break;
                        case 3: Priority = (int)MINDJET.MmTaskPriority.mmTaskPriority_P3;
                            break;
                        case 4: Priority = (int)MINDJET.MmTaskPriority.mmTaskPriority_P4;
                            break;
                        case 5: Priority = (int)MINDJET.MmTaskPriority.mmTaskPriority_P5;
                            break;
                        case 6: Priority = (int)MINDJET.MmTaskPriority.mmTaskPriority_P6;
                            break;
                        case 7: Priority = (int)MINDJET.MmTaskPriority.mmTaskPriority_P7;
                            break;
                        case 8: Priority = (int)MINDJET.MmTaskPriority.mmTaskPriority_P8;
                            break;
                        case 9: Priority = (int)MINDJET.MmTaskPriority.mmTaskPriority_P9;
                            break;
                        default: Priority = (int)MINDJET.MmTaskPriority.mmTaskPriority_None;
                            break;
                    }
                    if (Priority != (int)mmUpdateTopic.Task.Priority)
                    {//Priority isn't matching, so update MindManager
                        mmUpdateTopic.Task.Priority = (MINDJET.MmTaskPriority)Priority;
                    }
                    Range = (EXCEL.Range)xlProjectsheet.Cells[i, 6];
                    // A blank cell converts to 0 hours and is compared as such.
                    durationInHours = Convert.ToInt32(Range.Value2);
                    if (durationInHours != mmUpdateTopic.Task.DurationInHours)
                    { //durationInHours isn't matching, so update MindManager
                        mmUpdateTopic.Task.DurationInHours = durationInHours;
                    }
                    Range = (EXCEL.Range)xlProjectsheet.Cells[i, 7];
                    Resources = Convert.ToString(Range.Value2);
                    // Convert.ToString gives an empty string for a blank cell; the cell is then
                    // refilled with "-" on white, as ToProjectsheet shows it, while the value
                    // compared stays empty.
                    if (Resources == "")
                    {
                        Range.Value2 = "-";
                        Range.Cells.Interior.ColorIndex = 2;
                    }
                    
                    // "-" is the sheet's marker for no resources, so it is compared with the topic
                    // as an empty string.
                    if (Resources == "-")
                    {
                        Resources = "";
                    }
                    if (Resources != mmUpdateTopic.Task.Resources)
                    { //Resources isn't matching, so update MindManager
                        mmUpdateTopic.Task.Resources = Resources;
                    }
                }
            }
        }
    }
}

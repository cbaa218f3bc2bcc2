using System;
using System.Linq;
using Mindjet.MindManager.Interop;
using Application = Mindjet.MindManager.Interop.Application;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddIn.Tests
{
    /// <summary>
    /// The rules and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests : FormsTest
    {
        [Theory]
        [InlineData(25, "Z")]
        [InlineData(27, "AB")]
        public void ColumnLetterTakesAZeroBasedIndex(int column, string letters)
        {
            Assert.Equal(letters, SpreadsheetHelpers.ColumnLetter(column));
        }

        [Theory]
        [InlineData("Ann, Bob", "Ann")]
        [InlineData(",Ann", ",Ann")]
        public void ResourceTaskManagerIsTheTextBeforeTheFirstComma(string resources, string manager)
        {
            Assert.Equal(manager, SpreadsheetHelpers.GetResourceTaskManager(resources));
        }

        [Fact]
        public void TimesheetNamesLoseTheCharactersExcelRefusesAndStopAt31()
        {
            Ui.Export(Map.Open(Map.Topic("Plan", "", Map.Topic("Test", "Resources=Q/A: [Team]*?, " + new string('x', 40)))), false, true);
            Excel.Workbook workbook = Ui.Workbook();

            Assert.Equal(new[] { "Project", "QA Team", new string('x', 31) },
                Enumerable.Range(1, workbook.Sheets.Count).Select(i => workbook.Sheets[i].Name));
        }

        [Fact]
        public void UpdateMapMapsPrioritiesAndKeepsAnUnsetPercentUnderZero()
        {
            Application application = Map.Open(Map.Topic("Plan", "",
                Map.Topic("Unset", ""), Map.Topic("Started", "TaskPercentage=40;TaskPriority=urn:mindjet:Prio1")));
            Ui.Export(application, false, false);
            Excel.Worksheet project = Ui.Workbook().Sheets[1];
            project.Cells[4, 5].Value2 = 9;
            project.Cells[5, 4].Value2 = 0;
            project.Cells[5, 5].Value2 = 10;

            Ui.Click(Ui.Controller(), "btnUpdateMap_Click");

            Task unset = application.ActiveDocument.CentralTopic.AllSubTopics[1].Task;
            Task started = application.ActiveDocument.CentralTopic.AllSubTopics[2].Task;
            Assert.Equal(-1, unset.Complete);
            Assert.Equal(MmTaskPriority.mmTaskPriority_P9, unset.Priority);
            Assert.Equal(0, started.Complete);
            Assert.Equal(MmTaskPriority.mmTaskPriority_None, started.Priority);
        }

        [Fact]
        public void AFailedExportShowsItsMessageAndEndsTheSession()
        {
            // A timesheet cannot take the Project sheet's name, whatever its case.
            Application application = Map.Open(Map.Topic("Plan", "", Map.Topic("Test", "Resources=project")));
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;

            string message = Ui.Dialogs(() => Ui.Export(application, false, true)).Single();

            Assert.StartsWith("2Way XLS add-in: An error occured: ", message);
            Assert.EndsWith("The export process is canceled.", message);
            Assert.Null(Ui.Controller());
            Assert.Equal(culture, System.Threading.Thread.CurrentThread.CurrentCulture);
        }
    }
}

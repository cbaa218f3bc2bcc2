using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Mindjet.MindManager.Interop;
using Application = Mindjet.MindManager.Interop.Application;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddIn.Tests
{
    /// <summary>
    /// Builds maps as .mmap files and opens them in the host stand-in.
    /// </summary>
    static class Map
    {
        static readonly XNamespace ap = "http://schemas.mindjet.com/MindManager/Application/2003";

        /// <summary>
        /// A topic whose Guid is its text; task is "Attribute=value;..." of the map's ap:Task.
        /// </summary>
        public static XElement Topic(string text, string task, params XElement[] subTopics)
        {
            XElement topic = new XElement(ap + "Topic", new XAttribute("OId", text),
                new XElement(ap + "Text", new XAttribute("PlainText", text)));
            if (task != "")
            {
                topic.Add(new XElement(ap + "Task", task.Split(';').Select(pair => new XAttribute(pair.Split('=')[0], pair.Split('=')[1]))));
            }
            if (subTopics.Length > 0)
            {
                topic.Add(new XElement(ap + "SubTopics", subTopics));
            }
            return topic;
        }

        public static Application Open(XElement centralTopic, bool readOnly = false)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mmap");
            using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Create))
            using (Stream entry = zip.CreateEntry("Document.xml").Open())
            {
                new XDocument(new XElement(ap + "Map", new XAttribute(XNamespace.Xmlns + "ap", ap.NamespaceName),
                    new XElement(ap + "OneTopic", centralTopic))).Save(entry);
            }
            if (readOnly)
            {
                File.SetAttributes(file, FileAttributes.ReadOnly);
            }
            Application application = new Application();
            application.AllDocuments.Open(file, "", true);
            return application;
        }

        /// <summary>
        /// Plan: Design (Ann, Bob) with Mockups (Bob) and Review below it, then Build (Bob, Cy).
        /// </summary>
        public static Application Plan()
        {
            return Open(Topic("Plan", "",
                Topic("Design", "StartDate=2026-01-05T00:00:00;DueDate=2026-01-16T00:00:00;TaskPercentage=50;TaskPriority=urn:mindjet:Prio2;DurationMinutes=480;Resources=Ann, Bob",
                    Topic("Mockups", "StartDate=2026-01-05T00:00:00;DueDate=2026-01-09T00:00:00;Resources=Bob"),
                    Topic("Review", "")),
                Topic("Build", "Resources=Bob, Cy")));
        }
    }

    /// <summary>
    /// Closes the forms that a test leaves open.
    /// </summary>
    public abstract class FormsTest : IDisposable
    {
        public void Dispose()
        {
            foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
            {
                form.Dispose();
            }
        }
    }

    /// <summary>
    /// Drives the add-in's forms through their own private handlers.
    /// </summary>
    static class Ui
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        public static void Click(Form form, string handler)
        {
            form.GetType().GetMethod(handler, Private).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, Private).GetValue(target);
        }

        public static frmController Controller()
        {
            return System.Windows.Forms.Application.OpenForms.OfType<frmController>().SingleOrDefault();
        }

        public static string InstallDir(Application application)
        {
            Connect connect = new Connect();
            Array custom = new object[0];
            connect.OnConnection(application, Extensibility.ext_ConnectMode.ext_cm_Startup, connect, ref custom);
            return Field<string>(connect, "InstallDir");
        }

        /// <summary>
        /// "Start export" in the start dialog, with the two options as given.
        /// </summary>
        public static void Export(Application application, bool gantt, bool timesheets)
        {
            frmStart start = new frmStart(application, InstallDir(application));
            Field<CheckBox>(start, "cbGantt").Checked = gantt;
            Field<CheckBox>(start, "cbTimesheets").Checked = timesheets;
            Click(start, "btnStart_Click");
        }

        public static Excel.Workbook Workbook()
        {
            return Field<Excel.Workbook>(Controller(), "xlWorkbook");
        }

        /// <summary>
        /// Runs the action and closes each dialog it opens, giving their texts.
        /// </summary>
        public static List<string> Dialogs(Action action)
        {
            List<string> texts = new List<string>();
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form dialog in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList())
                {
                    FieldInfo message = dialog.GetType().GetField("msgbox_text", Private);
                    texts.Add(dialog.Text + ": " + (message == null ? "" : message.GetValue(dialog)));
                    dialog.Close();
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
            return texts;
        }
    }
}

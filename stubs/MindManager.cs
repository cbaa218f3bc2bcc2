// Stand-in for MindManager's interop assembly (Mindjet.MindManager.Interop). The host program
// cannot run on this machine; this keeps maps in memory, read from .mmap files (a zip archive
// holding Document.xml), with only the members that the add-in calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;

namespace Mindjet.MindManager.Interop
{
    public enum MmTaskPriority
    {
        mmTaskPriority_None, mmTaskPriority_P1, mmTaskPriority_P2, mmTaskPriority_P3, mmTaskPriority_P4,
        mmTaskPriority_P5, mmTaskPriority_P6, mmTaskPriority_P7, mmTaskPriority_P8, mmTaskPriority_P9
    }

    public enum MmRange { mmRangeAllTopics }

    public delegate void ICommandEvents_ClickEventHandler();
    public delegate void ICommandEvents_UpdateStateEventHandler(ref bool pEnabled, ref bool pChecked);

    public class Application
    {
        public Document ActiveDocument;
        public Documents AllDocuments;
        public Commands Commands = new Commands();

        public Application()
        {
            AllDocuments = new Documents(this);
        }
    }

    public class Documents : List<Document>
    {
        static readonly XNamespace ap = "http://schemas.mindjet.com/MindManager/Application/2003";
        private Application application;

        public Documents(Application application)
        {
            this.application = application;
        }

        public Document Open(string FileName, string Password, bool Visible)
        {
            using (ZipArchive zip = ZipFile.OpenRead(FileName))
            using (Stream xml = zip.GetEntry("Document.xml").Open())
            {
                bool readOnly = (File.GetAttributes(FileName) & FileAttributes.ReadOnly) != 0;
                return AddDocument(XDocument.Load(xml), readOnly);
            }
        }

        public Document AddExternalFromXmlString(string Xml, bool Visible, bool Activate)
        {
            // Visible and Activate are ignored: the new map always becomes ActiveDocument, where
            // MindManager activates it only when Activate is true.
            return AddDocument(XDocument.Parse(Xml), false);
        }

        private Document AddDocument(XDocument xml, bool readOnly)
        {
            Document document = new Document();
            document.IsReadOnly = readOnly;
            document.CentralTopic = ReadTopic(xml.Root.Element(ap + "OneTopic").Element(ap + "Topic"));
            Add(document);
            application.ActiveDocument = document;
            return document;
        }

        private static Topic ReadTopic(XElement element)
        {
            Topic topic = new Topic();
            topic.Guid = (string)element.Attribute("OId") ?? topic.Guid;
            topic.Text = (string)element.Element(ap + "Text")?.Attribute("PlainText") ?? "";
            topic.Notes.Text = (string)element.Element(ap + "NotesGroup")?.Element(ap + "NotesXhtmlData")?.Attribute("PreviewPlainText") ?? "";
            XElement task = element.Element(ap + "Task");
            if (task != null)
            {
                topic.Task.StartDate = (DateTime?)task.Attribute("StartDate") ?? topic.Task.StartDate;
                topic.Task.DueDate = (DateTime?)task.Attribute("DueDate") ?? topic.Task.DueDate;
                topic.Task.Complete = (int?)task.Attribute("TaskPercentage") ?? -1;
                topic.Task.DurationInHours = ((int?)task.Attribute("DurationMinutes") ?? 0) / 60;
                topic.Task.Resources = (string)task.Attribute("Resources") ?? "";
                string priority = (string)task.Attribute("TaskPriority");
                if (priority != null)
                {
                    topic.Task.Priority = (MmTaskPriority)int.Parse(priority.Substring("urn:mindjet:Prio".Length));
                }
            }
            XElement subTopics = element.Element(ap + "SubTopics");
            if (subTopics != null)
            {
                foreach (XElement child in subTopics.Elements(ap + "Topic"))
                {
                    topic.AllSubTopics.Add(ReadTopic(child));
                }
            }
            return topic;
        }
    }

    public class Document
    {
        public Topic CentralTopic;
        public bool IsReadOnly;

        public Range Range(MmRange RangeType, bool IncludeCentralTopic)
        {
            // RangeType and IncludeCentralTopic are ignored, so FindByGuid searches the whole map,
            // central topic included, even when false asks MindManager to leave it out.
            return new Range(this);
        }
    }

    public class Range
    {
        private Document document;

        public Range(Document document)
        {
            this.document = document;
        }

        /// <summary>
        /// The topic with that Guid anywhere in the map, or null.
        /// </summary>
        public Topic FindByGuid(string Guid)
        {
            return Find(document.CentralTopic, Guid);
        }

        private static Topic Find(Topic topic, string guid)
        {
            if (topic.Guid == guid)
            {
                return topic;
            }
            for (int i = 1; i <= topic.AllSubTopics.Count; i++)
            {
                Topic found = Find(topic.AllSubTopics[i], guid);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class Topic
    {
        public string Text = "";
        public string Guid = System.Guid.NewGuid().ToString();
        public bool Filtered;
        public Topics AllSubTopics = new Topics();
        public Task Task = new Task();
        public Notes Notes = new Notes();
    }

    /// <summary>
    /// Subtopics in order, indexed from 1.
    /// </summary>
    public class Topics
    {
        private List<Topic> topics = new List<Topic>();

        public int Count { get { return topics.Count; } }
        public Topic this[int Index] { get { return topics[Index - 1]; } }

        public void Add(Topic topic)
        {
            topics.Add(topic);
        }
    }

    /// <summary>
    /// Unset values read as the host hands them over: dates as the OLE zero date, Complete as -1.
    /// </summary>
    public class Task
    {
        public DateTime StartDate = DateTime.FromOADate(0);
        public DateTime DueDate = DateTime.FromOADate(0);
        public string Resources = "";
        public int Complete = -1;
        public MmTaskPriority Priority = MmTaskPriority.mmTaskPriority_None;
        public int DurationInHours;
    }

    public class Notes
    {
        public string Text = "";
    }

    public class Commands : List<Command>
    {
        public Command Add(string ProgId, string Name)
        {
            Command command = new Command();
            Add(command);
            return command;
        }
    }

    public class Command
    {
        public string Caption;
        public string ToolTip;
        public event ICommandEvents_ClickEventHandler Click;
        public event ICommandEvents_UpdateStateEventHandler UpdateState;

        /// <summary>
        /// What the host does before it shows the command: asks the add-in for its state.
        /// </summary>
        public void RaiseUpdateState(ref bool pEnabled, ref bool pChecked)
        {
            if (UpdateState != null)
            {
                UpdateState(ref pEnabled, ref pChecked);
            }
        }

        /// <summary>
        /// What the host does when a user clicks the command.
        /// </summary>
        public void RaiseClick()
        {
            if (Click != null)
            {
                Click();
            }
        }
    }
}

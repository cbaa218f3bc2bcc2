// Does MindManager's part for the add-in and no more: opens a map, loads the add-in as the host
// does, clicks its command as a user would and unloads it.
using System;
using System.IO;
using Extensibility;
using Mindjet.MindManager.Interop;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Application application = new Application();
            string map = args.Length > 0 ? args[0]
                : Path.Combine(Path.GetDirectoryName(typeof(AddIn.Connect).Assembly.Location), "2Way XLS add-in.mmap");
            application.AllDocuments.Open(map, "", true);
            Console.WriteLine("Opened map '" + application.ActiveDocument.CentralTopic.Text + "' from " + map);

            AddIn.Connect addIn = new AddIn.Connect();
            Array custom = new object[0];
            addIn.OnConnection(application, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
            foreach (Command command in application.Commands)
            {
                bool enabled = false, isChecked = false;
                command.RaiseUpdateState(ref enabled, ref isChecked);
                Console.WriteLine("Command '" + command.Caption + "': " + (enabled ? "enabled" : "disabled") + ", clicking it");
                if (enabled)
                {
                    command.RaiseClick();
                }
            }
            addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            Console.WriteLine("Add-in unloaded");
        }
    }
}

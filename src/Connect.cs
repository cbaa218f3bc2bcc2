/*
 * Registers this add-in with the host: on connection it stores the host application, works out the
 * folder of this assembly and adds one command. Clicking the command runs a licence check and
 * shows the start dialog modally only when that check returns zero. The install folder found at
 * connection is used for the licence file path, the register image path and the start form, so
 * OnConnection must run before any click. Disconnection drops the stored references, and the other
 * lifecycle callbacks do nothing.
 */
using System;
using System.Windows.Forms;
using Extensibility;
using System.Runtime.InteropServices;
using Mindjet.MindManager.Interop;
using Excel=Microsoft.Office.Interop.Excel;
using LicenceProtector;

namespace AddIn
{
	[ProgId("Examplesoft.2WayXLS.MM9.AddIn"), Guid("81784BA6-FA5C-446A-9868-D90453091F77")]
	public partial class Connect : IDTExtensibility2
	{
		
        /// <summary>
        /// Ends with a directory separator, so file names are appended to it directly.
        /// </summary>
        private string InstallDir = null;
		private Mindjet.MindManager.Interop.Application mmApplication;
		private Object addInInstance;
		private Mindjet.MindManager.Interop.Command mmCommand;

		public Connect()
		{
			
		}
	    /// <summary>
	    /// Keeps the host and registers the add-in's one command with its state and click handlers.
	    /// </summary>
	    public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            mmApplication = (Mindjet.MindManager.Interop.Application)application;
            addInInstance = addInInst;
            // GetDirectoryName returns the folder without a trailing separator, so one is appended
            // here to keep the rule stated on the field.
            InstallDir = System.IO.Path.GetDirectoryName(typeof(Connect).Assembly.Location) + System.IO.Path.DirectorySeparatorChar;
            mmCommand = mmApplication.Commands.Add("Examplesoft.2WayXLS.MM9.AddIn", "Export");
            mmCommand.Caption = "2Way XLS";
            mmCommand.ToolTip = "Export the map to Excel and keep both in step";
            // Both handlers hang off the command object kept in mmCommand for as long as the
            // add-in is connected.
            mmCommand.UpdateState += new ICommandEvents_UpdateStateEventHandler(mmCommand_UpdateState);
            mmCommand.Click += new ICommandEvents_ClickEventHandler(mmCommand_Click);
        }
	    public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref Array custom)
        {
            mmApplication = null;
            addInInstance = null;
            mmCommand = null;
        }

        public void OnAddInsUpdate(ref Array custom) {}
        public void OnStartupComplete(ref Array custom) {}
        public void OnBeginShutdown(ref Array custom) {}

        private void mmCommand_UpdateState(ref bool pEnabled, ref bool pChecked)
        {
            //set initial state, enabled and unchecked
            pEnabled = true;
            // Every state query reports the command as enabled and unchecked, whatever map is
            // open.
            pChecked = false;
        }

        private void mmCommand_Click()
        {
            //access licence code
            string LicErrorMessage = null;
            // A new checker is built on each click, so the licence is checked again every time the
            // command is used.
            LicenceProtector.LicProtectorEasyGo241Class lpro = new LicProtectorEasyGo241Class();

            lpro.SetLanguage(20000);

            // Set the security level
            lpro.SecurityLevel = 1;

            // Check if local computer sysdate has changed
            lpro.CheckSysdateChanged = true;

            // Set register information
            lpro.SetRegisterSettings(InstallDir + @"XLSbox.jpg", true, true,
                "Examplesoft", "2Way XLS add-in", false, false, "", false, "", false, "",
                "",
            0, "", "", "", "");

            // Check if user is registered
            if (lpro.PrepareAndCheck(InstallDir + @"2Way XLS add-in.lic",
                "<LICENCE_PROTECTOR_KEY>",
                "AHA001",
                "", false, false, ref LicErrorMessage) == 0)
            {
                // Reached only when PrepareAndCheck returns zero. Any other result ends the click
                // without a form, and LicErrorMessage is not shown here.
                frmStart frmS = new frmStart(mmApplication, InstallDir);
                frmS.ShowDialog();
            }
        }
	}
}

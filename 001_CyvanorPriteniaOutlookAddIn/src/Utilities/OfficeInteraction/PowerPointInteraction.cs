/*
 * Opens a file in PowerPoint and brings it to the foreground. It attaches to a running PowerPoint
 * instance when there is one and starts a new one otherwise.
 */
using System;
using Office = Microsoft.Office.Core;
using PPT = Microsoft.Office.Interop.PowerPoint;
using System.Runtime.InteropServices;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities.OfficeInteraction
{
    class PowerPointInteraction
    {
        /// <summary>
        /// FinalReleaseComObject drops every reference the runtime wrapper holds on the COM object;
        /// any exception is swallowed.
        /// </summary>
        private void ReleaseComObject(object o)
        {
            if (o == null) return;
            try
            {
                Marshal.FinalReleaseComObject(o);
            }
            catch
            {
                // Do not do anything.
            }
            finally
            {
                o = null;
            }
        }

        internal void OpenPowerPointFile(string fileName)
        {
            PPT.Application ppApp = GetActiveApplication();

            ppApp.Visible = Office.MsoTriState.msoTrue;
            // The arguments open the file editable (ReadOnly false), under its own name (Untitled
            // false) and in a visible window (WithWindow true).
            ppApp.Presentations.Open(fileName, Office.MsoTriState.msoFalse, Office.MsoTriState.msoFalse, Office.MsoTriState.msoTrue);
            // Minimizing and then maximizing leaves the window maximized whatever its earlier
            // state, before ComUtils.BringAppToFront is called with "powerpnt".
            ppApp.WindowState = PPT.PpWindowState.ppWindowMinimized;
            ppApp.WindowState = PPT.PpWindowState.ppWindowMaximized;

            ComUtils.BringAppToFront("powerpnt");
        }

        /// <summary>
        /// GetActiveObject throws when no PowerPoint instance is registered as running; the catch
        /// then starts a new instance from the ProgID.
        /// </summary>
        private PPT.Application GetActiveApplication()
        {
            object application = null;

            try
            {
                application = Marshal.GetActiveObject("PowerPoint.Application");
            }
            catch (Exception x)
            {
                application = Activator.CreateInstance(Type.GetTypeFromProgID("PowerPoint.Application"));
            }

            return (PPT.Application)application;
        }
    }
}

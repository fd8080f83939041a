/*
 * Wraps two native calls, and the two methods are independent and keep no state. One raises the
 * main window of processes matching a name. The other guesses a file's MIME type from its first
 * bytes through urlmon's FindMimeFromData.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;


namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities
{
    public static class ComUtils
    {


        [DllImport("User32.dll")]
        static extern bool SetForegroundWindow(IntPtr hwnd);

        [DllImport(@"urlmon.dll", CharSet = CharSet.Auto)]
        static extern UInt32 FindMimeFromData(
            IntPtr pBC,
            [MarshalAs(UnmanagedType.LPStr)] String pwzUrl,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeParamIndex = 3)]
        byte[] pBuffer,
            UInt32 cbSize,
            [MarshalAs(UnmanagedType.LPStr)] String pwzMimeProposed,
            UInt32 dwMimeFlags,
            out IntPtr ppwzMimeOut,
            UInt32 dwReserverd
        );

        /// <summary>
        /// Each process name is lowercased before the compare, so an argument with any uppercase
        /// letter never matches. Processes with no main window (handle 0) are skipped, and every
        /// other match is brought forward in turn.
        /// </summary>
        public static void BringAppToFront(string processName)
        {


            var proc = from p in Process.GetProcesses()
                       where p.ProcessName.ToLower() == processName
                       select p;

            foreach (Process p in proc)
            {
                if ((int)p.MainWindowHandle != 0)
                {
                    SetForegroundWindow(p.MainWindowHandle);
                }


            }
        }

        public static string getMimeFromFile(string filename)
        {

           
                if (!File.Exists(filename))
                    throw new FileNotFoundException(filename + " not found");

                // At most 256 bytes are read. For a shorter file the rest of the buffer stays
                // zero, yet the full 256 is still passed as the size.
                byte[] buffer = new byte[256];
                using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    if (fs.Length >= 256)
                        fs.Read(buffer, 0, 256);
                    else
                        fs.Read(buffer, 0, (int)fs.Length);


                // Only the native call and the string conversion are guarded; a missing or
                // unreadable file throws before this point.
                try
                {
                    IntPtr mimetype;
                    FindMimeFromData(IntPtr.Zero, null, buffer, 256, null, 0, out mimetype, 0);
                    System.IntPtr mimeTypePtr = mimetype;
                    string mime = Marshal.PtrToStringUni(mimeTypePtr);
                    // The out string must be released with FreeCoTaskMem after it has been copied
                    // into a managed string.
                    Marshal.FreeCoTaskMem(mimeTypePtr);

                    return mime;

                }
                catch
                {
                    return "unknown/unknown";
                }



          
        }
    }
}

/*
 * Shows a modal message box listing a .NET class and method alongside a NAV web service codeunit
 * name, number and method, and keeps one lazily created UserSetupHandler.
 */
using Cyvanor.Pritenia.Shared.Data.User;
using System;
using System.Windows.Forms;

namespace Cyvanor.Pritenia.Outlook.Service
{
    static class NAVDebug
    {
        private static UserSetupHandler _userSetupHandler;

        private static UserSetupHandler UserSetupHandler
        {
            // Creates the handler on first read and returns the cached instance afterwards.
            get { return _userSetupHandler ?? (_userSetupHandler = new UserSetupHandler()); } 
        }
        
        internal static void showDebugInformation(string NETClass, string NETMethod, string NAVObjectWSName, string NAVObjectNo, string NAVMethod)
        {
            // Blocks until OK is pressed; the last line prints NAVMethod then NAVObjectNo, so
            // "Post" and "50000" show as "Post 50000".
            MessageBox.Show(
                ".NET Class: " + NETClass + Environment.NewLine +
                ".NET Method: " + NETMethod + Environment.NewLine +
                "NAV WS Codeunit Name: " + NAVObjectWSName + Environment.NewLine +
                "NAV Codeunit No: " + NAVObjectNo + Environment.NewLine +
                "NAV Method/ Page No " + NAVMethod + " " + NAVObjectNo,
                "Debug Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}

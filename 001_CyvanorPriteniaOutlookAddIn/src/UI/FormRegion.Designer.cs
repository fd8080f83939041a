namespace Cyvanor.Pritenia.Outlook.AddIn.UI
{
    partial class FormRegion
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        internal FormRegionParts.FormRegionMain formRegionMain1;

        public partial class FormRegionFactory
        {
            private Microsoft.Office.Tools.Outlook.FormRegionManifest _Manifest;
        }
    }
}

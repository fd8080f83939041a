/*
 * Wraps three WPF controls, the main panel, a splash and an error view, in full-size ElementHosts
 * inside a WinForms UserControl. When Main raises Loaded, the main host is hidden and a background
 * worker runs Main.InitVars. On completion, Main.AddInLoadSucces decides the result. On success
 * the main host is shown and Main is stored in MainObjectHub. On failure the error text is filled
 * in and the error host is shown. Either way, the unused host, the splash host and the worker are
 * then disposed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI
{
    public class WpfHost : UserControl
    {
        private delegate void SimpleDelegate();

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private System.Windows.Forms.Integration.ElementHost elementHost2;
        private System.Windows.Forms.Integration.ElementHost elementHost3;
        private Main main1;
        private System.ComponentModel.BackgroundWorker bgw;
        private Splash splash;
        private Error error;

        /// <summary>
        /// RegisterHandlers must run after InitializeComponent, because bgw is created there.
        /// </summary>
        public WpfHost()
        {
            InitializeComponent();
            RegisterHandlers();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.bgw = new System.ComponentModel.BackgroundWorker();
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.main1 = new Cyvanor.Pritenia.Outlook.AddIn.UI.Main();
            this.elementHost2 = new System.Windows.Forms.Integration.ElementHost();
            this.splash = new Cyvanor.Pritenia.Outlook.AddIn.UI.Splash();
            this.elementHost3 = new System.Windows.Forms.Integration.ElementHost();
            this.error = new Cyvanor.Pritenia.Outlook.AddIn.UI.Error();
            this.SuspendLayout();
            // 
            // bgw
            // 
            this.bgw.WorkerSupportsCancellation = true;
            // 
            // elementHost1
            // 
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(300, 500);
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Visible = true;
            this.elementHost1.Child = this.main1;
            // 
            // elementHost2
            // 
            this.elementHost2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost2.Location = new System.Drawing.Point(0, 0);
            this.elementHost2.Name = "elementHost2";
            this.elementHost2.Size = new System.Drawing.Size(300, 500);
            this.elementHost2.TabIndex = 0;
            this.elementHost2.Text = "elementHost2";
            this.elementHost2.Visible = true;
            this.elementHost2.Child = this.splash;
            this.elementHost2.BringToFront();
            // 
            // elementHost3
            // 
            this.elementHost3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost3.Location = new System.Drawing.Point(0, 0);
            this.elementHost3.Name = "elementHost3";
            this.elementHost3.Size = new System.Drawing.Size(300, 500);
            this.elementHost3.TabIndex = 0;
            this.elementHost3.Text = "elementHost3";
            this.elementHost3.Visible = false;
            this.elementHost3.Child = this.error;
            this.elementHost3.BringToFront();
            // 
            // WpfHost
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.elementHost1);
            this.Controls.Add(this.elementHost2);
            this.Controls.Add(this.elementHost3);
            this.Name = "WpfHost";
            this.Size = new System.Drawing.Size(300, 500);
            this.ResumeLayout(false);
            this.main1.Loaded += new System.Windows.RoutedEventHandler(this.main1_Loaded);
        }
        #region ** Event Handling **
        private void RegisterHandlers()
        {
            bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
            bgw.DoWork += new DoWorkEventHandler(bgw_DoWork);
            bgw.ProgressChanged += new ProgressChangedEventHandler(bgw_ProgressChanged);
        }
        private void bgw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Success is judged only by this flag; the completion arguments, including any
                // error raised in DoWork, are not read.
                if (main1.AddInLoadSucces)
                {
                    elementHost1.Visible = true;
                    MainObjectHub.Main = main1;
                    Controls.Remove(elementHost3);
                    elementHost3.Dispose();
                }
                else
                {
                    UpdateErrorMsg();
                    elementHost3.Visible = true;
                    Controls.Remove(elementHost1);
                    elementHost1.Dispose();
                }

            }
            catch(Exception ex)
            {
                DataHelpers.TrackEvent("Error 149", ex.Message);

                System.Windows.MessageBox.Show("Fejl: " + ex.Message, "Message ID:149");
            }
            finally
            {
                // This runs even when the branch above throws, so the splash host and the worker
                // are still removed after a failure.
                Controls.Remove(elementHost2);
                elementHost2.Dispose();
                bgw.Dispose();
            }
        }

        private void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            main1.InitVars();
        }
        /// <summary>
        /// Hiding the main host leaves the splash as the visible view until the worker completes.
        /// </summary>
        private void main1_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            elementHost1.Visible = false;
            bgw.RunWorkerAsync();
        }
        private void UpdateErrorMsg()
        {

            // If this is called off the error control's thread, the call re-posts itself to that
            // control's dispatcher and returns, so the text is only set on the owning thread.
            if (!error.Dispatcher.CheckAccess())
            {
                error.Dispatcher.BeginInvoke(new SimpleDelegate(UpdateErrorMsg), null);
                return;
            }

            error.cntErrorMsg.Text = Main.AddInLoadErrorMsg;

        }
        #endregion 
    }
}

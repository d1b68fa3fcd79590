using System;
using System.Windows.Forms;
using System.Threading;

namespace DwarfManager.Util
{
    public partial class MemoryLocatorForm : Form
    {
        private Thread worker;

        public MemoryLocatorForm()
        {
            InitializeComponent();

            this.labelIntroText.Text = MemoryLocatorConfiguration.Instance.ExpandedIntroText.Trim();
        }

        private void buttonRun_Click(object sender, EventArgs e)
        {
            // Only one search runs at a time. The thread clears this field when GuessAll ends.
            if (this.worker == null)
            {
                this.progressBar.Minimum = 0;
                // monitor_ProgressChanged scales to Maximum, so a progress of 0.25 shows as 250.
                this.progressBar.Maximum = 1000;
                this.progressBar.Value = 0;

                this.worker = new Thread(delegate()
                {
                    ProgressMonitor monitor = new ProgressMonitor();
                    monitor.TaskChanged += monitor_TaskChanged;
                    monitor.ProgressChanged += monitor_ProgressChanged;

                    GuessMemoryLayout guess = new GuessMemoryLayout(monitor);
                    guess.ValueIdentified += guess_ValueIdentified;
                    try
                    {
                        guess.GuessAll();
                    }
                    catch (Exception error)
                    {
                        // Without a game the search stops at once and the task label says why.
                        // A closed window ends the search at its next report, whose Invoke throws.
                        if (!this.IsDisposed) { this.monitor_TaskChanged(error.Message); }
                    }

                    this.worker = null;
                });

                worker.Start();
            }
        }

        private void guess_ValueIdentified(string type, string key, int value, int correctedValue)
        {
            // These events fire on the worker thread. Invoke runs the update on the UI thread,
            // because WinForms controls may only be touched there.
            this.Invoke(new Action(delegate()
            {
                // Logs the raw value followed by the corrected value, both in hex.
                this.textBoxLog.AppendText(String.Format("{0} {1}: 0x{2:x} (0x{3:x})\r\n", type, key, value, correctedValue));
            }));
        }

        private void monitor_TaskChanged(string task)
        {
            this.Invoke(new Action(delegate()
            {
                this.labelTask.Text = task;
            }));
        }

        private void monitor_ProgressChanged(float progress)
        {
            this.Invoke(new Action(delegate()
            {
                this.progressBar.Value = (int)(progress * this.progressBar.Maximum);
            }));
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Dispose();
        }
    }
}

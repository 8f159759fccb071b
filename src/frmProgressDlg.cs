using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace Talmevik.MultiThreadProgressDialog
{
    public delegate void TaskMethod();

    /// <summary>
    /// One step of the work: its name, its share of the progress bar out of 100, and its method.
    /// </summary>
    public class BaseTask
    {
        public BaseTask(string name, int weight, TaskMethod method)
        {
            Name = name;
            // Weights add to the bar and are capped at 100. A total above 100 just fills the bar
            // early.
            Weight = weight;
            Method = method;
        }

        public string Name;
        public int Weight;
        public TaskMethod Method;
    }

    /// <summary>
    /// Once shown, runs the added tasks in order on a worker thread and closes with OK when all
    /// are done. A task that throws is reported, and the dialog closes with Abort.
    /// </summary>
    public class frmProgressDlg : Form
    {
        private readonly List<BaseTask> tasks = new List<BaseTask>();
        private System.Windows.Forms.Label lblTask;
        private System.Windows.Forms.ProgressBar progressBar;

        public frmProgressDlg()
        {
            InitializeComponent();
        }

        public void AddTask(BaseTask task)
        {
            tasks.Add(task);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The worker is started from OnShown, so the window handle already exists when the
            // first Invoke runs. IsBackground keeps a running task from holding the process open.
            Thread worker = new Thread(RunTasks);
            worker.IsBackground = true;
            worker.Start();
        }

        private void RunTasks()
        {
            try
            {
                // Add every task before the dialog is shown, because adding one during the run
                // changes the list being enumerated.
                foreach (BaseTask task in tasks)
                {
                    Invoke((MethodInvoker)delegate { lblTask.Text = task.Name; });
                    // This runs on the worker thread, so a task must not touch controls directly.
                    task.Method();
                    // Setting Value above Maximum (100 by default) throws, hence the Math.Min.
                    Invoke((MethodInvoker)delegate { progressBar.Value = Math.Min(100, progressBar.Value + task.Weight); });
                }
                Invoke((MethodInvoker)delegate { DialogResult = DialogResult.OK; });
            }
            catch (Exception ex)
            {
                // The first exception ends the loop, so later tasks never run.
                Invoke((MethodInvoker)delegate
                {
                    MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    DialogResult = DialogResult.Abort;
                });
            }
        }

        private void InitializeComponent()
        {
            this.lblTask = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            this.lblTask.Location = new System.Drawing.Point(12, 12);
            this.lblTask.Size = new System.Drawing.Size(360, 20);
            this.progressBar.Location = new System.Drawing.Point(12, 40);
            this.progressBar.Size = new System.Drawing.Size(360, 23);
            this.ClientSize = new System.Drawing.Size(384, 78);
            this.Controls.Add(this.lblTask);
            this.Controls.Add(this.progressBar);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Please wait";
            this.ResumeLayout(false);
        }
    }
}

/*
 * Shows a small tool window with a label, a progress bar and one button, and runs the parser's
 * work on a background thread so the window stays responsive. The first button click starts the
 * worker, which calls the parser with this dialog. The parser posts bar and label updates back
 * through BeginInvoke. Any later click closes the form, and closing aborts the worker if it is
 * still running.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.ComponentModel;

namespace XMLBuilder
{
    public class ProgressDialog : Form
    {
        private ProgressBar progressBar;
        private Thread thread;
        /// <summary>
        /// Public so the parser can relabel the button to "OK" when the work is done.
        /// </summary>
        public Button cancel;
        private Label label;
        private ValnorexParser parser;       

        public ProgressDialog(ValnorexParser parser)
        {
            this.parser = parser;
            this.Text = "Processing Data";
            label = new Label();
            label.AutoSize = true;
            label.Text = "Click Start to Process Data";
            label.Font = new Font(FontFamily.GenericSansSerif, 12);
            label.Location = new Point(25, 25);
            this.Controls.Add(label);

            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.ShowInTaskbar = false;
            this.Width = 300;
            this.Height = 150;                                      

            progressBar = new ProgressBar();
            progressBar.Width = 250;
            this.Controls.Add(progressBar);
            progressBar.Location = new Point(25, 50);

            cancel = new Button();
            cancel.Text = "Start";
            cancel.Click += new EventHandler(cancel_Click);
            cancel.Location = new Point(200, 100);
            this.Controls.Add(cancel);
            cancel.Show();                      
        }

        /// <summary>
        /// The setter repaints right away (Invalidate, then Update) instead of waiting for the next
        /// paint message. It touches the control, so callers on the worker thread go through
        /// BeginInvoke.
        /// </summary>
        public string LabelText
        {
            get { return label.Text; }
            set
            {
                label.Text = value;
                label.Invalidate();
                label.Update();
            }
        }

        public ProgressBar ProgressBar{
            get { return progressBar; }
        }

        /// <summary>
        /// Runs on the worker thread started in cancel_Click.
        /// </summary>
        public void process()
        {
            parser.process(this);

        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Only a thread in the Running state is aborted. A thread that is sleeping, waiting or
            // already finished is left alone, but it is a background thread, so it does not keep
            // the process alive.
            if (thread != null && thread.ThreadState == ThreadState.Running)
            {
                try
                {
                    thread.Abort();
                }
                catch (ThreadAbortException){}
            }
            base.OnClosing(e);
        }

        private void cancel_Click(object sender, EventArgs e)
        {
            // A null thread means the first click, so the button turns into "Cancel". The thread
            // is never reset, so every later click closes the form, including the click on "OK"
            // after completion.
            if(thread == null){
                label.Text = "Processing...";
                cancel.Text = "Cancel";
                thread = new Thread(new ThreadStart(process));               
                thread.IsBackground = true;
                thread.Start();
            }else
                this.Close();
        }
    }
}

/*
 * Runs the package's start-up tests behind a small progress window. The constructor lists the test
 * names, Load starts the tests and the timer, and each tick updates the dots, the elapsed time and
 * each test's status. When all tests pass, or the user presses Skip, the tests stop, a MainWindow
 * gets the same pipe filename and package, and this form hides. Closing this form stops the tests
 * and exits the whole application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using IxsaDex;
using IxsaDex.Packages;
using SyriRel;

namespace TALVORIA
{
    public partial class CheckListForm : Form
    {
        /// <summary>
        /// Static, so it holds the value from the most recent constructor call. It is handed on to
        /// MainWindow unchanged.
        /// </summary>
        private static String communicationFilename = null;
        private IPackage package = null;

        public CheckListForm(String communicationFilename, IPackage package)
        {
            InitializeComponent();
            CheckListForm.communicationFilename = communicationFilename;
            this.package = package;
            testList.Items.Clear();
            // The rows start as bare test names. Each tick later overwrites them by index, so
            // getTestNames must keep returning the same number of names.
            testList.Items.AddRange(this.package.getTestNames().ToArray<Object>());
        }

        private int count = 0;
        private DateTime started;
        /// <summary>
        /// The tests start before the timer is enabled, so the first tick already polls a running
        /// package. started is the base for the elapsed time shown on each tick.
        /// </summary>
        private void CheckListForm_Load(object sender, EventArgs e)
        {
            package.startTests();
            this.threadChecker.Enabled = true;
            statusLabel.Text = "Starting Tests" + new String('.',count);
            started = DateTime.Now;
            startedLabel.Text = started.ToShortTimeString();
            takenLabel.Text = "0 Seconds";
        }

        protected String processPipe()
        {
            Pipe pipe = new Pipe(communicationFilename);
            String data = pipe.read();
            Debug.writeLine("Pipe Message received '" + data + "'", ErrorLevel.Information);

            return data;
        }

        private void checkCommunicationPipe()
        {
            String mutexName = Config.getFileNameWithoutExtension() + ".mutex";
            if (System.IO.File.Exists(mutexName))
            {
                System.IO.File.Delete(mutexName);
                this.WindowState = FormWindowState.Normal;
                this.Focus();
            }
            if (communicationFilename != null)
            {
                String line = processPipe();

                switch (line)
                {
                    case "start":
                        break;

                    case "patch":
                        break;

                    case "kill":
                        Debug.writeLine("Received Kill command.", ErrorLevel.Warning);
                        //Just exit
                        package.stopTests();
                        System.Windows.Forms.Application.Exit();
                        break;
                }
            }
        }

        private void threadChecker_Tick(object sender, EventArgs e)
        {
            checkCommunicationPipe();
            if (package.allTestsPassed())        
            {
                continueButton.Text = "Launching";
                statusLabel.Text = "Tests Completed";
                // The handler ignores its arguments, so nulls are fine here. Disabling the timer
                // afterwards means no later tick reaches this branch.
                continueButton_Click(null, null);
                this.threadChecker.Enabled = false;
            }
            else
            {
                // count goes 0, 1, … 6 and then back to 0, so the status shows between zero and
                // six dots.
                if (count > 5)
                {
                    count = 0;
                }
                else
                {
                    count++;
                }
                statusLabel.Text = "Starting Tests" + new String('.', count);
                // Elapsed time is rounded to whole seconds; for example, 12.6 s shows as "13
                // Seconds".
                takenLabel.Text = Math.Round(DateTime.Now.Subtract(started).TotalSeconds, 0).ToString() + " Seconds";

                //update the test progress display
                List<String> names = package.getTestNames();
                List<String> status = package.getTestStatus();
                for (int i = 0; i < names.Count; i++)
                {
                    // getTestStatus must return one entry per name, in the same order as the
                    // names.
                    testList.Items[i] = names[i] + ": " + status[i];
                }
            }
        }

        private delegate void pushButton(Object sender, EventArgs e);
        private void continueButton_Click(Object sender, EventArgs e)
        {
            // This flag lets the switch to the main window happen once, even when both the tick
            // and a button click call this method.
            if (switchedForm) return;
            switchedForm = true;

            if (this.InvokeRequired)
            {
                pushButton uiThread = new pushButton(continueButton_Click);
                this.Invoke(uiThread);
            }
            else
            {
                package.stopTests();
                //Now create the Form to show
                MainWindow mw = new MainWindow(communicationFilename, package);
                mw.Show();

                // Hiding rather than closing keeps FormClosing from firing, which would stop the
                // tests and end the program.
                this.Hide();
            }
        }

        private bool switchedForm = false;

        /// <summary>
        /// Closing this window by any means ends the whole program, not just this form.
        /// </summary>
        private void CheckListForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            package.stopTests();
            // Application.Exit closes this form too, which must not exit once more.
            if (e.CloseReason != CloseReason.ApplicationExitCall) Application.Exit();
        }
    }
}

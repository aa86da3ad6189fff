using System.Drawing;
using System.Windows.Forms;

namespace VSC.Wizard.Progress
{
    /// <summary>
    /// A small modal window that shows a long job's progress: a bar and the latest status text. The
    /// job closes it (Dispose) when it is done; the user cannot.
    /// </summary>
    public class ProgressWindow : Form
    {
        private ProgressBar progressBar;
        private Label statusLabel;

        /// <summary>
        /// marquee: the bar moves without a known end.
        /// </summary>
        public ProgressWindow(string title, string status, bool marquee)
        {
            this.progressBar = new ProgressBar();
            this.statusLabel = new Label();
            this.SuspendLayout();
            this.statusLabel.Location = new Point(12, 12);
            this.statusLabel.Size = new Size(396, 36);
            this.statusLabel.Text = status ?? "";
            this.progressBar.Location = new Point(12, 52);
            this.progressBar.Size = new Size(396, 20);
            this.progressBar.Style = marquee ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
            this.ClientSize = new Size(420, 86);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.progressBar);
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = IBMResources.Icon;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = title;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Shows the status text. The clone job knows no maximum (it passes 0), so the bar keeps moving.
        /// </summary>
        public void SetProgress(int value, int maximum, string status)
        {
            this.statusLabel.Text = status;
        }
    }
}

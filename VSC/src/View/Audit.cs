/*
 * Shows the audit log in a read-only window and keeps it current while the window is open. On load
 * it works out the logs folder under the user's application data folder and creates a folder
 * watcher. On show it does the first read and only then turns the watcher on. Every read goes
 * through AttemptReload, which retries with a growing pause and replaces the text box contents
 * while keeping the selection. The toolbar buttons open the folder or the file in the shell,
 * export support logs through LogZipper, or truncate the audit file after the user confirms.
 */
namespace VSC.View
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;

    using log4net;

    public class Audit : Form
    {
        // UI
        private FileSystemWatcher fileWatcher;

        /// <summary>
        /// Both paths are null until Audit_Load sets them, and the toolbar handlers use them as
        /// they stand.
        /// </summary>
        private string logsFolder;
        private string auditFilename;

        /// <summary>
        /// InitializeComponent never assigns this, so it stays null and Dispose checks for that.
        /// </summary>
        private IContainer components;
        private TextBox textBox1;
        private Label banner;
        private Panel bannerPanel;
        private Label label1;
        private ToolStrip toolStrip1;
        private ToolStripButton toolOpenLogsFolder;
        private ToolStripButton toolOpenAuditLog;
        private ToolStripButton toolExportSupportLogs;
        private ToolStripButton toolClearAuditLog;

        private static ILog log = LogManager.GetLogger(typeof(Audit));

        public Audit()
        {
            this.InitializeComponent();

            // Controls
            this.Icon = IBMResources.Icon;
            // Images are set after InitializeComponent, so they replace what the designer code
            // set. label1 carries the narrow banner inside bannerPanel.
            this.label1.Image = IBMResources.NarrowBanner;

            // Toolbar
            this.toolOpenLogsFolder.Image = IBMResources.FolderOpen;
            this.toolOpenAuditLog.Image = IBMResources.Edit;
            this.toolExportSupportLogs.Image = IBMResources.Save;
            this.toolClearAuditLog.Image = IBMResources.Delete;

            // InitializeComponent creates the four buttons but does not place them on the strip.
            // These Add calls place them, and their order is the left-to-right order on the
            // toolbar.
            this.toolStrip1.Items.Add(this.toolOpenLogsFolder);
            this.toolStrip1.Items.Add(this.toolOpenAuditLog);
            this.toolStrip1.Items.Add(this.toolExportSupportLogs);
            this.toolStrip1.Items.Add(this.toolClearAuditLog);
        }

        /// <summary>
        /// Sets up the watcher for the audit log folder
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Audit_Load(object sender, EventArgs e)
        {
            // Get the AppData folder
            this.logsFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                "IBM/Virtual Storage Console for Citrix XenServer/Logs");
            this.auditFilename = Path.Combine(this.logsFolder, "Quatero_Audit.log");

            // Watch this folder
            this.fileWatcher = new FileSystemWatcher(this.logsFolder);
            this.fileWatcher.Changed += this.fileWatcher_Changed;

            log.Debug("Logs folder: " + this.logsFolder);
            log.Debug("Audit filename: " + this.auditFilename);
        }

        /// <summary>
        /// Sets up the list and begins watching for changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Audit_Shown(object sender, EventArgs e)
        {
            this.AttemptReload();
            // Turned on only after the first read, so no change handler runs during the initial
            // load.
            this.fileWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Attempts to open the audit log for reading a number of times, with increasing backoff delay.
        /// If successful, replaces the list content with the new file contents.
        /// </summary>
        private void AttemptReload()
        {
            Cursor.Current = Cursors.WaitCursor;

            // Give it a few goes in case we are still writing it
            int count = 0;
            while (true)
            {
                try
                {
                    // Read the audit log
                    if (File.Exists(this.auditFilename))
                    {
                        List<string> newlines = new List<string>();

                        // FileShare.ReadWrite allows the open while another process still holds
                        // the file open for writing. A narrower share mode would fail until that
                        // writer closed it.
                        using (var stream = File.Open(this.auditFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var sr = new StreamReader(stream))
                        {
                            string line;
                            while ((line = sr.ReadLine()) != null)
                            {
                                newlines.Add(line);
                            }
                        }

                        // Replace the lines in the text box
                        this.textBox1.Invoke(new MethodInvoker(delegate()
                        {
                            // The selection is recorded before the text is replaced and applied
                            // again afterwards. ReadLine drops line terminators, so the lines are
                            // joined again with CRLF, which a multiline TextBox needs to break
                            // lines; the last line gets no trailing break.
                            int sstart = this.textBox1.SelectionStart;
                            int slength = this.textBox1.SelectionLength;
                            this.textBox1.Text = "";
                            this.textBox1.AppendText(string.Join("\r\n", newlines.ToArray()));
                            this.textBox1.Select(sstart, slength);
                        }));
                    }

                    // Reached on success and also when the file does not exist, in which case the
                    // text box keeps what it already showed.
                    break;
                }
                catch (Exception)
                {
                    // After failures 1 to 5, count becomes 1 to 5 and the pause is count*count*5
                    // ms: 5, 20, 45, 80 and 125 ms, 275 ms in all. The sixth failure finds count
                    // at 5 and gives up, so the file is tried six times.
                    if (count >= 5)
                    {
                        // A reload for a change runs on the watcher's thread, so the message and
                        // the close go through the window's own thread.
                        this.Invoke(new MethodInvoker(delegate()
                        {
                            MessageBox.Show("Could not read audit log file.");
                            this.Close();
                        }));
                        break;
                    }
                    else
                    {
                        count++;
                        Thread.Sleep(count * count * 5);
                    }
                }
            }

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Something happened in the log folder, reload if it's the audit log
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void fileWatcher_Changed(object source, FileSystemEventArgs e)
        {
            // An exact, case-sensitive match on the name relative to the watched folder; changes
            // to any other file there are ignored.
            if (e.Name == "Quatero_Audit.log")
            {
                this.AttemptReload();
            }
        }

        /// <summary>
        /// Open the logs folder in explorer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolOpenLogsFolder_Click(object sender, EventArgs e)
        {
            // Process.Start with a folder or file path hands it to the shell, which opens it with
            // its associated program.
            Process.Start(this.logsFolder);
        }

        /// <summary>
        /// Open the audit log in a text editor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolOpenAuditLog_Click(object sender, EventArgs e)
        {
            Process.Start(this.auditFilename);
        }

        /// <summary>
        /// Generate a zip of support logs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolExportSupportLogs_Click(object sender, EventArgs e)
        {
            LogZipper.ZipTheLogs();
        }

        /// <summary>
        /// Clear the audit log
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolClearAuditLog_Click(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show(
                "This will clear the audit log file; are you sure?\nThe support logs will not be deleted.",
                "Clear Audit Log",
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Exclamation,
                MessageBoxDefaultButton.Button1);
            if (result == DialogResult.OK)
            {
                try
                {
                    // FileMode.Truncate empties the existing file without deleting it and throws
                    // if the file is missing. Any failure is swallowed, so the user sees no
                    // message.
                    File.Open(this.auditFilename, FileMode.Truncate).Close();
                }
                catch (Exception)
                {
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            // A closed window stops watching the log; a reload into it would fail and say so.
            if (disposing && this.fileWatcher != null)
            {
                this.fileWatcher.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The text box fills the area to the right of the banner panel and below the tool strip.
        /// It is read-only with both scrollbars and no word wrap, so long log lines scroll
        /// sideways.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Audit));
            this.textBox1 = new TextBox();
            this.banner = new Label();
            this.bannerPanel = new Panel();
            this.label1 = new Label();
            this.toolStrip1 = new ToolStrip();
            this.toolOpenLogsFolder = new ToolStripButton();
            this.toolOpenAuditLog = new ToolStripButton();
            this.toolExportSupportLogs = new ToolStripButton();
            this.toolClearAuditLog = new ToolStripButton();
            this.bannerPanel.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.textBox1.BackColor = Color.White;
            this.textBox1.BorderStyle = BorderStyle.FixedSingle;
            this.textBox1.CausesValidation = false;
            this.textBox1.Location = new Point(65, 26);
            this.textBox1.MaxLength = 16777215;
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = ScrollBars.Both;
            this.textBox1.Size = new Size(620, 435);
            this.textBox1.TabIndex = 0;
            this.textBox1.TabStop = false;
            this.textBox1.WordWrap = false;
            // 
            // banner
            // 
            this.banner.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.banner.Location = new Point(-3, 223);
            this.banner.Name = "banner";
            this.banner.Size = new Size(70, 240);
            this.banner.TabIndex = 1;
            // 
            // bannerPanel
            // 
            this.bannerPanel.BackColor = Color.White;
            this.bannerPanel.BorderStyle = BorderStyle.FixedSingle;
            this.bannerPanel.Controls.Add(this.label1);
            this.bannerPanel.Dock = DockStyle.Left;
            this.bannerPanel.Location = new Point(0, 0);
            this.bannerPanel.Name = "bannerPanel";
            this.bannerPanel.Size = new Size(66, 462);
            this.bannerPanel.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.label1.Location = new Point(-3, 220);
            this.label1.Name = "label1";
            this.label1.Size = new Size(70, 240);
            this.label1.TabIndex = 0;
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripMargin = new Padding(4);
            this.toolStrip1.Location = new Point(66, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(618, 25);
            this.toolStrip1.TabIndex = 6;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolOpenLogsFolder
            // 
            this.toolOpenLogsFolder.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolOpenLogsFolder.ImageTransparentColor = Color.Magenta;
            this.toolOpenLogsFolder.Name = "toolOpenLogsFolder";
            this.toolOpenLogsFolder.Size = new Size(23, 22);
            this.toolOpenLogsFolder.Text = "Open Logs folder";
            this.toolOpenLogsFolder.Click += new EventHandler(this.toolOpenLogsFolder_Click);
            // 
            // toolOpenAuditLog
            // 
            this.toolOpenAuditLog.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolOpenAuditLog.ImageTransparentColor = Color.Magenta;
            this.toolOpenAuditLog.Name = "toolOpenAuditLog";
            this.toolOpenAuditLog.Size = new Size(23, 22);
            this.toolOpenAuditLog.Text = "Open audit log in text editor";
            this.toolOpenAuditLog.Click += new EventHandler(this.toolOpenAuditLog_Click);
            // 
            // toolExportSupportLogs
            // 
            this.toolExportSupportLogs.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolExportSupportLogs.ImageTransparentColor = Color.Magenta;
            this.toolExportSupportLogs.Name = "toolExportSupportLogs";
            this.toolExportSupportLogs.Size = new Size(23, 22);
            this.toolExportSupportLogs.Text = "Export support logs";
            this.toolExportSupportLogs.Click += new EventHandler(this.toolExportSupportLogs_Click);
            // 
            // toolClearAuditLog
            // 
            this.toolClearAuditLog.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolClearAuditLog.ImageTransparentColor = Color.Magenta;
            this.toolClearAuditLog.Name = "toolClearAuditLog";
            this.toolClearAuditLog.Size = new Size(23, 22);
            this.toolClearAuditLog.Text = "Clear audit log";
            this.toolClearAuditLog.Click += new EventHandler(this.toolClearAuditLog_Click);
            // 
            // Audit
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(684, 462);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.bannerPanel);
            this.Controls.Add(this.banner);
            this.Controls.Add(this.textBox1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "Audit";
            this.Text = "Audit Log";
            this.Load += new EventHandler(this.Audit_Load);
            this.Shown += new EventHandler(this.Audit_Shown);
            this.bannerPanel.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

/*
 * Applies one username and password pair to a list of hosts. The constructor stops the parent from
 * refreshing hosts, and validate enables Test and Save only while both fields are non-empty. Test
 * checks every host over SSH and records whether it ran and whether all hosts passed; editing
 * either field clears both flags. Save asks for confirmation when the credentials are untested or
 * failed, then writes them to every host. If they were untested, it marks the SelectedHosts rows
 * with a warning image; if they were tested, it lets the parent refresh instead.
 */
namespace VSC.View
{
    using Chronophasia;
    using Chronophasia.data;
    using AlbeZo;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using Size = System.Drawing.Size;
    using System.Text;
    using System.Windows.Forms;
    using VSC.Properties;

    public class HostCredentialsWindow : Form
    {
        /// <summary>
        /// Set by the caller. It is read only when saving untested credentials and must be non-null
        /// then.
        /// </summary>
        public DataGridViewSelectedRowCollection SelectedHosts { private get; set; }

        private ControllerManager controllerManager = Program.CONTROLLER_MANAGER;

        private static ILog log = LogManager.GetLogger(typeof(HostCredentialsWindow));
        private List<XenHost> hosts;
        /// <summary>
        /// True once Test has run for the current field values; any edit resets it.
        /// </summary>
        private bool tested = false;
        /// <summary>
        /// True only when every host passed the most recent test.
        /// </summary>
        private bool allValid = false;
        
        private Image CheckImage;
        private Image CrossImage;
        /// <summary>
        /// Shown in the grid for hosts saved with untested credentials.
        /// </summary>
        private Image TriangleImage;

        private StorageControllers parent;

        private IContainer components;
        private TextBox hostUsername;
        private Label label1;
        private Label label2;
        private TextBox hostPasswordTextBox;
        private Button cancelButton;
        private Button saveButton;
        private Button testButton;
        private ErrorProvider errorProvider;

        public HostCredentialsWindow(List<XenHost> hosts, StorageControllers parent)
        {
            this.Icon = IBMResources.Icon;
            CheckImage = IBMResources.Check;
            CrossImage = IBMResources.Delete;
            TriangleImage = IBMResources.Warning;

            InitializeComponent();

            this.hosts = hosts;
            this.parent = parent;
            // Stays false while the dialog is open; only a save after a test sets it to true.
            this.parent.DoRefreshHosts = false;
            // Runs after InitializeComponent because it needs the controls. With both fields
            // empty, Test and Save start disabled.
            validate();
        }

        private void testButton_Click(object sender, EventArgs e)
        {
            // The SSH checks run one after another on this thread, so the wait cursor covers all
            // of them.
            Application.UseWaitCursor = true;

            tested = true;
            allValid = true;
            bool thisValid = false;
            var invalidHosts = new StringBuilder();
            // Two leading line breaks set the list of failed host names apart from the surrounding
            // message.
            invalidHosts.Append(Environment.NewLine).Append(Environment.NewLine);

            foreach (XenHost host in hosts)
            {
                thisValid = HostCredentialsUtil.ValidateCredentials(host.Address, hostUsername.Text, hostPasswordTextBox.Text);
                // Once false, allValid stays false. For hosts passing, failing, passing it goes
                // true, false, false. Every host is still tested, so all failures are listed. With
                // no hosts, it stays true and reports success.
                allValid = allValid ? thisValid : false;

                // Failed.  Store the host's name for reporting
                if (!thisValid)
                {
                    invalidHosts.Append(host.Name).Append(Environment.NewLine);
                }
            }

            if (allValid)
            {
                /* Success.  Let user know that all validations were successful */
                MessageBox.Show(Resources.Validation_Successful, Resources.Success, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                String failedHosts = invalidHosts.ToString();
                String message = String.Format(Resources.Validation_Unsuccessful, failedHosts);
                MessageBox.Show(message, Resources.Invalid_Credentials, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            Application.UseWaitCursor = false;
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            parent.DoRefreshHosts = false;
            // Closed, which ends ShowDialog; Mono leaves the owner disabled when a modal form is disposed.
            this.Close();
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            //These if-statements are to verify user's intention to save the credentials even if unsuccessfully tested/validated credentials
            if (!tested)
            {
                // Untested credentials prompt here; tested but failing ones prompt below;
                // credentials that all passed save without a prompt.
                if (!MessageBox.Show(Resources.Save_Host_With_Untested_Credentials_Question, Resources.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Question).Equals(DialogResult.Yes))
                    return;
            }
            else if (!allValid)
            {
                if (!MessageBox.Show(Resources.Save_Host_With_Invalid_Credentials_Question, Resources.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Question).Equals(DialogResult.Yes))
                    return;
            }

            // Save the new credentials
            foreach (XenHost host in hosts)
            {
                // The same credentials go to every host, and each host is persisted through
                // HostUtil.UpdateHost.
                host.Username = hostUsername.Text;
                host.Password = hostPasswordTextBox.Text;
                HostUtil.UpdateHost(host);
            }

            if (!tested)
            {
                for (int i = 0; i < SelectedHosts.Count; i++)
                {
                    // tested is false in this branch, so each row is marked as not authenticated.
                    SelectedHosts[i].Cells["xenAuthenticated"].Value = tested;
                    SelectedHosts[i].Cells["xenAuthenticatedImage"].Value = TriangleImage;
                }
            }
            else
            {
                // After a test, whether it passed or the user confirmed a failure, the parent
                // refreshes to show the real state.
                parent.DoRefreshHosts = true;
            }

            this.Close();
        }

        #region Control Events

        private void hostUsername_TextChanged(object sender, EventArgs e)
        {
            // An edit invalidates the earlier test, so Save prompts again until Test runs.
            tested = false;
            allValid = false;
            validate();
        }

        private void hostPasswordTextBox_TextChanged(object sender, EventArgs e)
        {
            tested = false;
            allValid = false;
            validate();
        }

        #endregion Control Events

        #region Validation

        /// <summary>
        /// Enable or disable buttons based on whether required fields are filled in
        /// </summary>
        public virtual void validate()
        {
            // Both buttons use the same check: enabled only while both fields are non-empty.
            testButton.Enabled = isValid();
            saveButton.Enabled = isValid();
        }

        /// <summary>
        /// Check the validity of the credentials
        /// </summary>
        private Boolean isValid()
        {
            // Clearing first removes the icon from a field that has been filled in. Both fields
            // are checked, so both errors can show at once.
            errorProvider.Clear();
            Boolean errors = false;
            if (String.IsNullOrEmpty(hostUsername.Text))
            {
                errorProvider.SetError(hostUsername, Resources.Validation_Enter_Username);
                errors = true;
            }
            if (String.IsNullOrEmpty(hostPasswordTextBox.Text))
            {
                errorProvider.SetError(hostPasswordTextBox, Resources.Validation_Enter_Password);
                errors = true;
            }

            return !errors;
        }

        #endregion Validation

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                // components holds the ErrorProvider created in InitializeComponent.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.hostUsername = new TextBox();
            this.label1 = new Label();
            this.label2 = new Label();
            this.hostPasswordTextBox = new TextBox();
            this.cancelButton = new Button();
            this.saveButton = new Button();
            this.testButton = new Button();
            this.errorProvider = new ErrorProvider(this.components);
            ((ISupportInitialize)this.errorProvider).BeginInit();
            this.SuspendLayout();
            // 
            // hostUsername
            // 
            this.hostUsername.Location = new Point(97, 24);
            this.hostUsername.Name = "hostUsername";
            this.hostUsername.Size = new Size(131, 21);
            this.hostUsername.TabIndex = 0;
            this.hostUsername.TextChanged += new EventHandler(this.hostUsername_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(25, 24);
            this.label1.Name = "label1";
            this.label1.Size = new Size(66, 18);
            this.label1.TabIndex = 1;
            this.label1.Text = "Username:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(28, 59);
            this.label2.Name = "label2";
            this.label2.Size = new Size(63, 18);
            this.label2.TabIndex = 3;
            this.label2.Text = "Password:";
            // 
            // hostPasswordTextBox
            // 
            this.hostPasswordTextBox.Location = new Point(97, 59);
            this.hostPasswordTextBox.Name = "hostPasswordTextBox";
            this.hostPasswordTextBox.PasswordChar = '*';
            this.hostPasswordTextBox.Size = new Size(131, 21);
            this.hostPasswordTextBox.TabIndex = 1;
            this.hostPasswordTextBox.TextChanged += new EventHandler(this.hostPasswordTextBox_TextChanged);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = AnchorStyles.Right;
            this.cancelButton.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cancelButton.Location = new Point(169, 100);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(72, 24);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // saveButton
            // 
            this.saveButton.Anchor = AnchorStyles.Right;
            this.saveButton.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.saveButton.Location = new Point(91, 100);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new Size(72, 24);
            this.saveButton.TabIndex = 3;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new EventHandler(this.saveButton_Click);
            // 
            // testButton
            // 
            this.testButton.Anchor = AnchorStyles.Right;
            this.testButton.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.testButton.Location = new Point(13, 100);
            this.testButton.Name = "testButton";
            this.testButton.Size = new Size(72, 24);
            this.testButton.TabIndex = 2;
            this.testButton.Text = "Test";
            this.testButton.UseVisualStyleBackColor = true;
            this.testButton.Click += new EventHandler(this.testButton_Click);
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // HostCredentialsWindow
            // 
            this.AutoScaleDimensions = new SizeF(6F, 16F);
            // Not scaled: Mono's substitute font would shrink the buttons below their text.
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(254, 139);
            this.Controls.Add(this.testButton);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.hostPasswordTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.hostUsername);
            this.Font = new Font("Trebuchet MS", 8.5F);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HostCredentialsWindow";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "XenServer Credentials";
            ((ISupportInitialize)this.errorProvider).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

namespace VSC.Wizard.Controller
{
    partial class ControllerDetailsPanel
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label controllerDescriptionLabel;
        private System.Windows.Forms.GroupBox credentialsGroupBox;
        private System.Windows.Forms.ComboBox protocolComboBox;
        private System.Windows.Forms.TextBox portTextBox;
        private System.Windows.Forms.Label portLabel;
        private System.Windows.Forms.Label sslLabel;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.Label usernameLabel;
        private System.Windows.Forms.TextBox usernameTextBox;
        private System.Windows.Forms.GroupBox addressGroupBox;
        private System.Windows.Forms.Label maskLabel;
        private System.Windows.Forms.TextBox maskTextBox;
        private System.Windows.Forms.Label maskStartAddressLabel;
        private System.Windows.Forms.TextBox maskStartAddressTextBox;
        private System.Windows.Forms.RadioButton maskRadioButton;
        private System.Windows.Forms.Label endAddressLabel;
        private System.Windows.Forms.TextBox endAddressTextBox;
        private System.Windows.Forms.Label startAddressLabel;
        private System.Windows.Forms.Label hostNameLabel;
        private System.Windows.Forms.TextBox startAddressTextBox;
        private System.Windows.Forms.RadioButton discoveryRadioButton;
        private System.Windows.Forms.TextBox hostAddressTextBox;
        private System.Windows.Forms.RadioButton singleControllerRadioButton;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControllerDetailsPanel));
            this.addressGroupBox = new System.Windows.Forms.GroupBox();
            this.maskLabel = new System.Windows.Forms.Label();
            this.maskTextBox = new System.Windows.Forms.TextBox();
            this.maskStartAddressLabel = new System.Windows.Forms.Label();
            this.maskStartAddressTextBox = new System.Windows.Forms.TextBox();
            this.maskRadioButton = new System.Windows.Forms.RadioButton();
            this.endAddressLabel = new System.Windows.Forms.Label();
            this.endAddressTextBox = new System.Windows.Forms.TextBox();
            this.startAddressLabel = new System.Windows.Forms.Label();
            this.hostNameLabel = new System.Windows.Forms.Label();
            this.startAddressTextBox = new System.Windows.Forms.TextBox();
            this.discoveryRadioButton = new System.Windows.Forms.RadioButton();
            this.hostAddressTextBox = new System.Windows.Forms.TextBox();
            this.singleControllerRadioButton = new System.Windows.Forms.RadioButton();
            this.credentialsGroupBox = new System.Windows.Forms.GroupBox();
            this.protocolComboBox = new System.Windows.Forms.ComboBox();
            this.portTextBox = new System.Windows.Forms.TextBox();
            this.portLabel = new System.Windows.Forms.Label();
            this.sslLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.usernameLabel = new System.Windows.Forms.Label();
            this.usernameTextBox = new System.Windows.Forms.TextBox();
            this.controllerDescriptionLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).BeginInit();
            this.addressGroupBox.SuspendLayout();
            this.credentialsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // addressGroupBox
            // 
            this.addressGroupBox.Controls.Add(this.maskLabel);
            this.addressGroupBox.Controls.Add(this.maskTextBox);
            this.addressGroupBox.Controls.Add(this.maskStartAddressLabel);
            this.addressGroupBox.Controls.Add(this.maskStartAddressTextBox);
            this.addressGroupBox.Controls.Add(this.maskRadioButton);
            this.addressGroupBox.Controls.Add(this.endAddressLabel);
            this.addressGroupBox.Controls.Add(this.endAddressTextBox);
            this.addressGroupBox.Controls.Add(this.startAddressLabel);
            this.addressGroupBox.Controls.Add(this.hostNameLabel);
            this.addressGroupBox.Controls.Add(this.startAddressTextBox);
            this.addressGroupBox.Controls.Add(this.discoveryRadioButton);
            this.addressGroupBox.Controls.Add(this.hostAddressTextBox);
            this.addressGroupBox.Controls.Add(this.singleControllerRadioButton);
            this.addressGroupBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.addressGroupBox.Location = new System.Drawing.Point(23, 103);
            this.addressGroupBox.Name = "addressGroupBox";
            this.addressGroupBox.Size = new System.Drawing.Size(357, 314);
            this.addressGroupBox.TabIndex = 52;
            this.addressGroupBox.TabStop = false;
            this.addressGroupBox.Text = "Connection Information";
            // 
            // maskLabel
            // 
            this.maskLabel.AutoSize = true;
            this.maskLabel.Enabled = false;
            this.maskLabel.Location = new System.Drawing.Point(137, 269);
            this.maskLabel.Name = "maskLabel";
            this.maskLabel.Size = new System.Drawing.Size(39, 18);
            this.maskLabel.TabIndex = 77;
            this.maskLabel.Text = "Mask:";
            // 
            // maskTextBox
            // 
            this.maskTextBox.Enabled = false;
            this.maskTextBox.Location = new System.Drawing.Point(182, 269);
            this.maskTextBox.Name = "maskTextBox";
            this.maskTextBox.Size = new System.Drawing.Size(150, 21);
            this.maskTextBox.TabIndex = 7;
            this.maskTextBox.TextChanged += new System.EventHandler(this.maskTextBox_TextChanged);
            // 
            // maskStartAddressLabel
            // 
            this.maskStartAddressLabel.AutoSize = true;
            this.maskStartAddressLabel.Enabled = false;
            this.maskStartAddressLabel.Location = new System.Drawing.Point(121, 235);
            this.maskStartAddressLabel.Name = "maskStartAddressLabel";
            this.maskStartAddressLabel.Size = new System.Drawing.Size(55, 18);
            this.maskStartAddressLabel.TabIndex = 75;
            this.maskStartAddressLabel.Text = "Address:";
            // 
            // maskStartAddressTextBox
            // 
            this.maskStartAddressTextBox.Enabled = false;
            this.maskStartAddressTextBox.Location = new System.Drawing.Point(182, 235);
            this.maskStartAddressTextBox.Name = "maskStartAddressTextBox";
            this.maskStartAddressTextBox.Size = new System.Drawing.Size(150, 21);
            this.maskStartAddressTextBox.TabIndex = 6;
            this.maskStartAddressTextBox.TextChanged += new System.EventHandler(this.maskStartAddressTextBox_TextChanged);
            // 
            // maskRadioButton
            // 
            this.maskRadioButton.AutoSize = true;
            this.maskRadioButton.Location = new System.Drawing.Point(18, 207);
            this.maskRadioButton.Name = "maskRadioButton";
            this.maskRadioButton.Size = new System.Drawing.Size(178, 17);
            this.maskRadioButton.TabIndex = 5;
            this.maskRadioButton.Text = "Discover controllers by net mask";
            this.maskRadioButton.UseVisualStyleBackColor = true;
            this.maskRadioButton.CheckedChanged += new System.EventHandler(this.maskRadioButton_CheckedChanged);
            // 
            // endAddressLabel
            // 
            this.endAddressLabel.AutoSize = true;
            this.endAddressLabel.Enabled = false;
            this.endAddressLabel.Location = new System.Drawing.Point(97, 160);
            this.endAddressLabel.Name = "endAddressLabel";
            this.endAddressLabel.Size = new System.Drawing.Size(79, 18);
            this.endAddressLabel.TabIndex = 72;
            this.endAddressLabel.Text = "End Address:";
            // 
            // endAddressTextBox
            // 
            this.endAddressTextBox.Enabled = false;
            this.endAddressTextBox.Location = new System.Drawing.Point(182, 160);
            this.endAddressTextBox.Name = "endAddressTextBox";
            this.endAddressTextBox.Size = new System.Drawing.Size(150, 21);
            this.endAddressTextBox.TabIndex = 4;
            this.endAddressTextBox.TextChanged += new System.EventHandler(this.endAddressTextBox_TextChanged);
            // 
            // startAddressLabel
            // 
            this.startAddressLabel.AutoSize = true;
            this.startAddressLabel.Enabled = false;
            this.startAddressLabel.Location = new System.Drawing.Point(90, 126);
            this.startAddressLabel.Name = "startAddressLabel";
            this.startAddressLabel.Size = new System.Drawing.Size(86, 18);
            this.startAddressLabel.TabIndex = 70;
            this.startAddressLabel.Text = "Start Address:";
            // 
            // hostNameLabel
            // 
            this.hostNameLabel.AutoSize = true;
            this.hostNameLabel.Location = new System.Drawing.Point(42, 50);
            this.hostNameLabel.Name = "hostNameLabel";
            this.hostNameLabel.Size = new System.Drawing.Size(134, 18);
            this.hostNameLabel.TabIndex = 69;
            this.hostNameLabel.Text = "Address or Host Name:";
            // 
            // startAddressTextBox
            // 
            this.startAddressTextBox.Enabled = false;
            this.startAddressTextBox.Location = new System.Drawing.Point(182, 126);
            this.startAddressTextBox.Name = "startAddressTextBox";
            this.startAddressTextBox.Size = new System.Drawing.Size(150, 21);
            this.startAddressTextBox.TabIndex = 3;
            this.startAddressTextBox.TextChanged += new System.EventHandler(this.startAddressTextBox_TextChanged);
            // 
            // discoveryRadioButton
            // 
            this.discoveryRadioButton.AutoSize = true;
            this.discoveryRadioButton.Location = new System.Drawing.Point(18, 98);
            this.discoveryRadioButton.Name = "discoveryRadioButton";
            this.discoveryRadioButton.Size = new System.Drawing.Size(175, 17);
            this.discoveryRadioButton.TabIndex = 2;
            this.discoveryRadioButton.Text = "Discover controllers by IP range";
            this.discoveryRadioButton.UseVisualStyleBackColor = true;
            this.discoveryRadioButton.CheckedChanged += new System.EventHandler(this.discoveryRadioButton_CheckedChanged);
            // 
            // hostAddressTextBox
            // 
            this.hostAddressTextBox.Location = new System.Drawing.Point(182, 50);
            this.hostAddressTextBox.Name = "hostAddressTextBox";
            this.hostAddressTextBox.Size = new System.Drawing.Size(150, 21);
            this.hostAddressTextBox.TabIndex = 1;
            this.hostAddressTextBox.TextChanged += new System.EventHandler(this.hostAddressTextBox_TextChanged);
            // 
            // singleControllerRadioButton
            // 
            this.singleControllerRadioButton.AutoSize = true;
            this.singleControllerRadioButton.Checked = true;
            this.singleControllerRadioButton.Location = new System.Drawing.Point(18, 22);
            this.singleControllerRadioButton.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.singleControllerRadioButton.Name = "singleControllerRadioButton";
            this.singleControllerRadioButton.Size = new System.Drawing.Size(152, 22);
            this.singleControllerRadioButton.TabIndex = 0;
            this.singleControllerRadioButton.TabStop = true;
            this.singleControllerRadioButton.Text = "Add a single controller";
            this.singleControllerRadioButton.UseVisualStyleBackColor = true;
            this.singleControllerRadioButton.CheckedChanged += new System.EventHandler(this.singleControllerRadioButton_CheckedChanged);
            // 
            // credentialsGroupBox
            // 
            this.credentialsGroupBox.Controls.Add(this.protocolComboBox);
            this.credentialsGroupBox.Controls.Add(this.portTextBox);
            this.credentialsGroupBox.Controls.Add(this.portLabel);
            this.credentialsGroupBox.Controls.Add(this.sslLabel);
            this.credentialsGroupBox.Controls.Add(this.passwordTextBox);
            this.credentialsGroupBox.Controls.Add(this.passwordLabel);
            this.credentialsGroupBox.Controls.Add(this.usernameLabel);
            this.credentialsGroupBox.Controls.Add(this.usernameTextBox);
            this.credentialsGroupBox.Dock = System.Windows.Forms.DockStyle.Right;
            this.credentialsGroupBox.Location = new System.Drawing.Point(398, 103);
            this.credentialsGroupBox.Name = "credentialsGroupBox";
            this.credentialsGroupBox.Size = new System.Drawing.Size(255, 314);
            this.credentialsGroupBox.TabIndex = 53;
            this.credentialsGroupBox.TabStop = false;
            this.credentialsGroupBox.Text = "Credentials";
            // 
            // protocolComboBox
            // 
            this.protocolComboBox.DisplayMember = "Auto";
            this.protocolComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.protocolComboBox.FormattingEnabled = true;
            this.protocolComboBox.Location = new System.Drawing.Point(78, 142);
            this.protocolComboBox.Name = "protocolComboBox";
            this.protocolComboBox.Size = new System.Drawing.Size(150, 26);
            this.protocolComboBox.TabIndex = 11;
            this.protocolComboBox.SelectedIndexChanged += new System.EventHandler(this.protocolComboBox_SelectedIndexChanged);
            // 
            // portTextBox
            // 
            this.portTextBox.Location = new System.Drawing.Point(78, 114);
            this.portTextBox.Name = "portTextBox";
            this.portTextBox.Size = new System.Drawing.Size(150, 21);
            this.portTextBox.TabIndex = 10;
            this.portTextBox.TextChanged += new System.EventHandler(this.portTextBox_TextChanged);
            // 
            // portLabel
            // 
            this.portLabel.AutoSize = true;
            this.portLabel.Location = new System.Drawing.Point(36, 114);
            this.portLabel.Name = "portLabel";
            this.portLabel.Size = new System.Drawing.Size(36, 18);
            this.portLabel.TabIndex = 34;
            this.portLabel.Text = "Port:";
            // 
            // sslLabel
            // 
            this.sslLabel.AutoSize = true;
            this.sslLabel.Location = new System.Drawing.Point(12, 145);
            this.sslLabel.Name = "sslLabel";
            this.sslLabel.Size = new System.Drawing.Size(60, 18);
            this.sslLabel.TabIndex = 33;
            this.sslLabel.Text = "Protocol:";
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Location = new System.Drawing.Point(78, 81);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.PasswordChar = '*';
            this.passwordTextBox.Size = new System.Drawing.Size(150, 21);
            this.passwordTextBox.TabIndex = 9;
            this.passwordTextBox.TextChanged += new System.EventHandler(this.passwordTextBox_TextChanged);
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new System.Drawing.Point(9, 81);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(63, 18);
            this.passwordLabel.TabIndex = 30;
            this.passwordLabel.Text = "Password:";
            // 
            // usernameLabel
            // 
            this.usernameLabel.AutoSize = true;
            this.usernameLabel.Location = new System.Drawing.Point(6, 47);
            this.usernameLabel.Name = "usernameLabel";
            this.usernameLabel.Size = new System.Drawing.Size(66, 18);
            this.usernameLabel.TabIndex = 29;
            this.usernameLabel.Text = "Username:";
            // 
            // usernameTextBox
            // 
            this.usernameTextBox.Location = new System.Drawing.Point(78, 47);
            this.usernameTextBox.Name = "usernameTextBox";
            this.usernameTextBox.Size = new System.Drawing.Size(150, 21);
            this.usernameTextBox.TabIndex = 8;
            this.usernameTextBox.TextChanged += new System.EventHandler(this.usernameTextBox_TextChanged);
            // 
            // controllerDescriptionLabel
            // 
            this.controllerDescriptionLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.controllerDescriptionLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.5F);
            this.controllerDescriptionLabel.Location = new System.Drawing.Point(23, 28);
            this.controllerDescriptionLabel.Name = "controllerDescriptionLabel";
            this.controllerDescriptionLabel.Size = new System.Drawing.Size(630, 75);
            this.controllerDescriptionLabel.TabIndex = 9;
            this.controllerDescriptionLabel.Text = resources.GetString("controllerDescriptionLabel.Text");
            // 
            // ControllerDetailsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
            // Not scaled: with Mono's substitute font the two docked group boxes would overlap.
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.Controls.Add(this.addressGroupBox);
            this.Controls.Add(this.credentialsGroupBox);
            this.Controls.Add(this.controllerDescriptionLabel);
            this.Font = new System.Drawing.Font("Trebuchet MS", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "ControllerDetailsPanel";
            this.Padding = new System.Windows.Forms.Padding(23, 28, 23, 28);
            this.Size = new System.Drawing.Size(676, 445);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).EndInit();
            this.addressGroupBox.ResumeLayout(false);
            this.addressGroupBox.PerformLayout();
            this.credentialsGroupBox.ResumeLayout(false);
            this.credentialsGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}

/*
 * Collects how many clones to make, their base name and whether to power them on, and writes these
 * back to the shared clone model. render fills the boxes from the model only once; each keystroke
 * in either text box triggers validation, and isValid checks the count against MaxClones and that
 * the base name is not empty. saveState turns the count and base name into the full list of clone
 * names. int.Parse throws on text that is not a whole number, so saveState depends on only running
 * after isValid has accepted the count.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VSC.Wizard.Common;
using VSC.Properties;

namespace VSC.Wizard.Clone
{
    /// <summary>
    /// Wizard panel for the number of clones, their base name and whether they are started. One clone
    /// takes the base name itself; several take the base name with a number, padded to the width of
    /// the count (labvm_clone01 to labvm_clone12).
    /// </summary>
    public class CloneDetailsPanel : WizardPanel
    {
        /// <summary>
        /// Upper limit of the count, shown in the error message. It also caps the name padding at
        /// four digits: 1000 has four digits, so names run from base0001 to base1000.
        /// </summary>
        private const int MaxClones = 1000;

        /// <summary>
        /// Set by setModel, which must run before render or saveState uses it.
        /// </summary>
        private CloneWizardModel wizardModel;

        private Label descriptionLabel;
        private Label numberOfClonesLabel;
        private TextBox numberOfClonesTextBox;
        private Label baseNameLabel;
        private TextBox baseNameTextBox;
        private Label powerOnLabel;
        private CheckBox powerOnCheckBox;

        public CloneDetailsPanel()
        {
            InitializeComponent();
            this.PanelTitle = Resources.Clone_Details_Panel_Title;
            this.PanelHeader = Resources.Clone_Details_Panel_Header;
            descriptionLabel.Text = Resources.Clone_Details_Panel_Description;
            // The label text comes from resources with a colon appended, unlike the designer-set
            // label texts.
            powerOnLabel.Text = Resources.Power_On + ":";
        }

        public override void setModel(WizardModel model)
        {
            this.wizardModel = (CloneWizardModel)model;
        }

        public override void render()
        {
            // Filled from the model only on the first render, so coming back keeps the user's edits.
            if (!Rendered)
            {
                numberOfClonesTextBox.Text = wizardModel.cloneNames.Count.ToString();
                // Throws if cloneNames is empty; the clone wizard starts the model with one
                // default name, which becomes the base name.
                baseNameTextBox.Text = wizardModel.cloneNames[0];
                powerOnCheckBox.Checked = wizardModel.powerOn;
                base.render();
            }
        }

        public override void saveState()
        {
            int count = int.Parse(numberOfClonesTextBox.Text.Trim());
            string baseName = baseNameTextBox.Text.Trim();
            List<string> names = new List<string>();
            for (int i = 1; i <= count; i++)
            {
                // Numbers are zero-padded to the digit count of the total. For a count of 12 the
                // width is 2, so i = 3 gives base03. A count of 1 gives the bare base name.
                names.Add(count == 1 ? baseName : baseName + i.ToString().PadLeft(count.ToString().Length, '0'));
            }
            // Replaces the whole list, so going back and lowering the count drops the extra names.
            wizardModel.cloneNames = names;
            wizardModel.powerOn = powerOnCheckBox.Checked;
        }

        public override bool isValid()
        {
            // Clears old error markers first, so a field that has been corrected loses its marker.
            errorProvider.Clear();
            bool isValid = true;
            // Both checks always run, so each invalid box gets its own marker in the same pass.
            if (!Validators.IsIntInRange(numberOfClonesTextBox.Text.Trim(), 1, MaxClones))
            {
                errorProvider.SetError(numberOfClonesTextBox, String.Format(Resources.Validation_Enter_Number_Between, 1, MaxClones));
                isValid = false;
            }
            if (Validators.IsNullOrEmpty(baseNameTextBox.Text))
            {
                errorProvider.SetError(baseNameTextBox, Resources.Validation_Enter_Base_Clone_Name);
                isValid = false;
            }
            return isValid;
        }

        private void textBox_TextChanged(object sender, EventArgs e)
        {
            validate();
        }

        private void InitializeComponent()
        {
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.numberOfClonesLabel = new System.Windows.Forms.Label();
            this.numberOfClonesTextBox = new System.Windows.Forms.TextBox();
            this.baseNameLabel = new System.Windows.Forms.Label();
            this.baseNameTextBox = new System.Windows.Forms.TextBox();
            this.powerOnLabel = new System.Windows.Forms.Label();
            this.powerOnCheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.descriptionLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.5F);
            this.descriptionLabel.Location = new System.Drawing.Point(20, 20);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(591, 36);
            this.descriptionLabel.TabIndex = 0;
            // 
            // numberOfClonesLabel
            // 
            this.numberOfClonesLabel.AutoSize = true;
            this.numberOfClonesLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.5F);
            this.numberOfClonesLabel.Location = new System.Drawing.Point(44, 88);
            this.numberOfClonesLabel.Name = "numberOfClonesLabel";
            this.numberOfClonesLabel.Size = new System.Drawing.Size(112, 18);
            this.numberOfClonesLabel.TabIndex = 1;
            this.numberOfClonesLabel.Text = "Number of clones:";
            // 
            // numberOfClonesTextBox
            // 
            this.numberOfClonesTextBox.Location = new System.Drawing.Point(192, 86);
            this.numberOfClonesTextBox.Name = "numberOfClonesTextBox";
            this.numberOfClonesTextBox.Size = new System.Drawing.Size(111, 20);
            this.numberOfClonesTextBox.TabIndex = 2;
            this.numberOfClonesTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numberOfClonesTextBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // baseNameLabel
            // 
            this.baseNameLabel.AutoSize = true;
            this.baseNameLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.5F);
            this.baseNameLabel.Location = new System.Drawing.Point(44, 116);
            this.baseNameLabel.Name = "baseNameLabel";
            this.baseNameLabel.Size = new System.Drawing.Size(72, 18);
            this.baseNameLabel.TabIndex = 3;
            this.baseNameLabel.Text = "Base name:";
            // 
            // baseNameTextBox
            // 
            this.baseNameTextBox.Location = new System.Drawing.Point(192, 114);
            this.baseNameTextBox.Name = "baseNameTextBox";
            this.baseNameTextBox.Size = new System.Drawing.Size(250, 20);
            this.baseNameTextBox.TabIndex = 4;
            this.baseNameTextBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // powerOnLabel
            // 
            this.powerOnLabel.AutoSize = true;
            this.powerOnLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.5F);
            this.powerOnLabel.Location = new System.Drawing.Point(44, 144);
            this.powerOnLabel.Name = "powerOnLabel";
            this.powerOnLabel.Size = new System.Drawing.Size(64, 18);
            this.powerOnLabel.TabIndex = 5;
            // 
            // powerOnCheckBox
            // 
            this.powerOnCheckBox.AutoSize = true;
            this.powerOnCheckBox.Location = new System.Drawing.Point(192, 145);
            this.powerOnCheckBox.Name = "powerOnCheckBox";
            this.powerOnCheckBox.Size = new System.Drawing.Size(15, 14);
            this.powerOnCheckBox.TabIndex = 6;
            this.powerOnCheckBox.UseVisualStyleBackColor = true;
            // 
            // CloneDetailsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.powerOnCheckBox);
            this.Controls.Add(this.powerOnLabel);
            this.Controls.Add(this.baseNameTextBox);
            this.Controls.Add(this.baseNameLabel);
            this.Controls.Add(this.numberOfClonesTextBox);
            this.Controls.Add(this.numberOfClonesLabel);
            this.Controls.Add(this.descriptionLabel);
            this.Name = "CloneDetailsPanel";
            this.Size = new System.Drawing.Size(631, 409);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace VSC.Wizard
{
    /// <summary>
    /// The window every wizard runs in: a header with the current panel's title and header text, the
    /// steps on the left, the current panel, and Previous, Next, Finish and Cancel. Each panel gets the
    /// window and its model (setParent) before the first is shown. Showing a panel renders it and then
    /// validates it; Next asks isNextAllowed, then saves the panel's state and shows the next one;
    /// Finish runs the current panel's finish and closes the window when it returns true; Cancel (or
    /// closing the window) cancels the current panel. The panel's validate turns Next on or off; on
    /// the last panel, where there is no Next, that turns Finish on or off.
    /// </summary>
    public class WizardWindow : Form
    {
        public WizardModel model;
        public Panel wizardHeaderPanel;
        public Panel wizardStepsPanel;

        /// <summary>
        /// Raised after the current panel finished the wizard.
        /// </summary>
        public event EventHandler OnFinish;

        /// <summary>
        /// Raised when the wizard is closed without finishing.
        /// </summary>
        public event EventHandler OnCancel;

        /// <summary>
        /// A panel clears this (and disposes the window) when it cannot be shown; ShowDialog then
        /// returns at once.
        /// </summary>
        public bool Showable { get; set; }

        private readonly List<WizardPanel> panels;
        private readonly List<Label> stepLabels = new List<Label>();
        private int current = -1;
        private bool finished;

        private PictureBox wizardIcon;
        private Label titleLabel;
        private Label headerLabel;
        private Panel contentPanel;
        private Button previousButton;
        private Button nextButton;
        private Button finishButton;
        private Button cancelButton;

        public WizardWindow(WizardModel model, List<WizardPanel> panels)
        {
            this.model = model;
            this.panels = panels;
            this.Showable = true;
            InitializeComponent();

            foreach (WizardPanel panel in panels)
            {
                panel.setParent(this);
                Label step = new Label();
                step.Text = panel.PanelTitle;
                step.AutoSize = false;
                step.Dock = DockStyle.Top;
                step.Height = 24;
                step.Padding = new Padding(12, 4, 4, 0);
                stepLabels.Add(step);
                wizardStepsPanel.Controls.Add(step);
                // Docked controls stack from the last added, so each new step goes to the back.
                step.BringToFront();
            }
            showPanel(0);
        }

        public PictureBox getWizardIcon()
        {
            return wizardIcon;
        }

        public void enableNext()
        {
            setNextEnabled(true);
        }

        public void disableNext()
        {
            setNextEnabled(false);
        }

        public void enableFinish()
        {
            finishButton.Enabled = true;
        }

        public void disableFinish()
        {
            finishButton.Enabled = false;
        }

        /// <summary>
        /// Shows the window modally, unless a panel found it cannot be shown.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            if (!Showable || IsDisposed)
            {
                return DialogResult.Cancel;
            }
            return base.ShowDialog();
        }

        private void setNextEnabled(bool enabled)
        {
            if (current == panels.Count - 1)
            {
                finishButton.Enabled = enabled;
            }
            else
            {
                nextButton.Enabled = enabled;
            }
        }

        private void showPanel(int index)
        {
            if (current >= 0)
            {
                contentPanel.Controls.Remove(panels[current]);
                stepLabels[current].Font = Font;
            }
            current = index;
            WizardPanel panel = panels[index];
            titleLabel.Text = panel.PanelTitle;
            headerLabel.Text = panel.PanelHeader;
            stepLabels[index].Font = new Font(Font, FontStyle.Bold);
            previousButton.Enabled = index > 0;
            nextButton.Enabled = index < panels.Count - 1;
            finishButton.Enabled = index == panels.Count - 1;

            // Rendered before it is shown: a grid filled while shown raises its selection events
            // (under Mono) before the new rows hold their values.
            panel.render();
            if (Showable && !IsDisposed)
            {
                panel.Dock = DockStyle.Fill;
                contentPanel.Controls.Add(panel);
                panel.validate();
            }
        }

        private void previousButton_Click(object sender, EventArgs e)
        {
            panels[current].previous();
            showPanel(current - 1);
        }

        private void nextButton_Click(object sender, EventArgs e)
        {
            WizardPanel panel = panels[current];
            if (panel.isNextAllowed())
            {
                panel.saveState();
                showPanel(current + 1);
            }
        }

        private void finishButton_Click(object sender, EventArgs e)
        {
            if (panels[current].finish())
            {
                finished = true;
                if (OnFinish != null)
                {
                    OnFinish(this, EventArgs.Empty);
                }
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (!finished && !e.Cancel)
            {
                finished = true;
                panels[current].cancel();
                if (OnCancel != null)
                {
                    OnCancel(this, EventArgs.Empty);
                }
            }
        }

        private void InitializeComponent()
        {
            this.wizardHeaderPanel = new Panel();
            this.wizardStepsPanel = new Panel();
            this.wizardIcon = new PictureBox();
            this.titleLabel = new Label();
            this.headerLabel = new Label();
            this.contentPanel = new Panel();
            this.previousButton = new Button();
            this.nextButton = new Button();
            this.finishButton = new Button();
            this.cancelButton = new Button();
            Panel buttonPanel = new Panel();
            this.SuspendLayout();
            // 
            // wizardHeaderPanel
            // 
            this.wizardHeaderPanel.BackColor = SystemColors.Window;
            // Sized to the window first, so that its right-anchored icon keeps its place.
            this.wizardHeaderPanel.Size = new Size(903, 64);
            this.wizardHeaderPanel.Dock = DockStyle.Top;
            this.wizardHeaderPanel.Controls.Add(this.headerLabel);
            this.wizardHeaderPanel.Controls.Add(this.titleLabel);
            this.wizardHeaderPanel.Controls.Add(this.wizardIcon);
            this.titleLabel.Font = new Font(this.Font, FontStyle.Bold);
            this.titleLabel.Location = new Point(16, 12);
            this.titleLabel.Size = new Size(780, 18);
            this.headerLabel.Location = new Point(32, 34);
            this.headerLabel.Size = new Size(764, 18);
            this.wizardIcon.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.wizardIcon.Location = new Point(847, 8);
            this.wizardIcon.Size = new Size(48, 48);
            this.wizardIcon.SizeMode = PictureBoxSizeMode.CenterImage;
            // 
            // wizardStepsPanel
            // 
            this.wizardStepsPanel.Dock = DockStyle.Left;
            this.wizardStepsPanel.Width = 200;
            this.wizardStepsPanel.Padding = new Padding(0, 12, 0, 0);
            // 
            // buttons
            // 
            buttonPanel.Size = new Size(903, 48);
            buttonPanel.Dock = DockStyle.Bottom;
            Button[] buttons = { this.previousButton, this.nextButton, this.finishButton, this.cancelButton };
            string[] texts = { "< Previous", "Next >", "Finish", "Cancel" };
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].Text = texts[i];
                buttons[i].Size = new Size(88, 26);
                buttons[i].Location = new Point(523 + i * 94, 11);
                buttons[i].Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                buttonPanel.Controls.Add(buttons[i]);
            }
            this.previousButton.Click += new EventHandler(this.previousButton_Click);
            this.nextButton.Click += new EventHandler(this.nextButton_Click);
            this.finishButton.Click += new EventHandler(this.finishButton_Click);
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // contentPanel
            // 
            this.contentPanel.Dock = DockStyle.Fill;
            // 
            // WizardWindow: the steps beside the largest panel (703 x 462)
            // 
            this.ClientSize = new Size(903, 574);
            this.Controls.Add(this.contentPanel);
            this.Controls.Add(this.wizardStepsPanel);
            this.Controls.Add(buttonPanel);
            this.Controls.Add(this.wizardHeaderPanel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = IBMResources.Icon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Name = "WizardWindow";
            this.ResumeLayout(false);
        }
    }
}

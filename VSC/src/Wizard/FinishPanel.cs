using System.Windows.Forms;
using VSC.Properties;

namespace VSC.Wizard
{
    /// <summary>
    /// The last panel of a wizard: a summary grid of what the wizard will do. Subclasses fill the grid
    /// with {label, value} rows in render and do the work in finish.
    /// </summary>
    public class FinishPanel : WizardPanel
    {
        private Label descriptionLabel;
        private DataGridView propertiesGrid;

        public FinishPanel()
        {
            PanelTitle = Resources.Summary_Panel_Title;
            PanelHeader = Resources.Summary_Panel_Header;

            this.descriptionLabel = new Label();
            this.descriptionLabel.Dock = DockStyle.Top;
            this.descriptionLabel.Height = 32;
            this.descriptionLabel.Text = Resources.Summary_Panel_Description;

            this.propertiesGrid = new DataGridView();
            this.propertiesGrid.Dock = DockStyle.Fill;
            this.propertiesGrid.AllowUserToAddRows = false;
            this.propertiesGrid.AllowUserToDeleteRows = false;
            this.propertiesGrid.ReadOnly = true;
            this.propertiesGrid.RowHeadersVisible = false;
            this.propertiesGrid.ColumnHeadersVisible = false;
            this.propertiesGrid.BackgroundColor = System.Drawing.SystemColors.Window;
            this.propertiesGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.propertiesGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.propertiesGrid.Columns.Add("Property", "Property");
            this.propertiesGrid.Columns.Add("Value", "Value");

            this.Controls.Add(this.propertiesGrid);
            this.Controls.Add(this.descriptionLabel);
            this.Size = new System.Drawing.Size(676, 445);
        }

        /// <summary>
        /// The summary grid, with a label column and a value column.
        /// </summary>
        public DataGridView getPropertiesGrid()
        {
            return this.propertiesGrid;
        }
    }
}

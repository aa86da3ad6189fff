using System.Windows.Forms;

namespace VSC.Wizard
{
    public partial class WizardPanel
    {
        protected ErrorProvider errorProvider;
        protected ErrorProvider warningProvider;
        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.errorProvider = new ErrorProvider(this.components);
            this.warningProvider = new ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            // 
            // warningProvider
            // 
            this.warningProvider.ContainerControl = this;
            this.warningProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.warningProvider.Icon = IBMResources.StatusWarning;
            // 
            // WizardPanel
            // 
            this.Name = "WizardPanel";
            this.Padding = new Padding(20);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).EndInit();
            this.ResumeLayout(false);
        }
    }
}

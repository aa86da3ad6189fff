/*
 * Runs one page of the controller wizard, where the user picks how to find controllers (one host,
 * an IP range, or an address plus net mask) and enters the user name, password, port and protocol.
 * Each radio-button handler writes the chosen DiscoveryType into the shared ControllerWizardModel
 * and enables only that mode's fields. Every text change calls validate, which runs isValid and
 * turns on Next in Single mode or Finish in the other modes. setModel must run before render,
 * because render reads wizardModel without a null check. In Single mode, isNextAllowed connects to
 * the host to add or edit it and stores the controller in the model; in range and mask modes,
 * finish runs discovery and hands the results to the controller manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using VSC.Wizard.Common;
using AlbeZo.data;
using System.Management.Automation;

namespace VSC.Wizard.Controller
{
    public partial class ControllerDetailsPanel : WizardPanel
    {
        /// <summary>
        /// Stays null until setModel runs; validate and protocolComboBox_SelectedIndexChanged check
        /// for null because both can fire from the constructor, before a model is set.
        /// </summary>
        private ControllerWizardModel wizardModel;
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ControllerDetailsPanel));
        /// <summary>
        /// Taken from Program.CONTROLLER_MANAGER when the panel is built and used for every
        /// discovery, add, lookup and save on this page.
        /// </summary>
        private AlbeZo.ControllerManager controllerManager = Program.CONTROLLER_MANAGER;

        public ControllerDetailsPanel()
        {
            InitializeComponent();
            PanelTitle = Properties.Resources.Controller_Details_Panel_Title;
            PanelHeader = Properties.Resources.Controller_Details_Panel_header;
            // HTTPS is index 0 and HTTP is index 1. populateFields, saveState and
            // protocolComboBox_SelectedIndexChanged all map the index to a protocol by this order.
            this.protocolComboBox.Items.AddRange(new object[] { ControllerWizardModel.ProtocolType.HTTPS.ToString(), ControllerWizardModel.ProtocolType.HTTP.ToString() });
            // This fires protocolComboBox_SelectedIndexChanged while wizardModel is still null.
            // The port box is still empty, so no port swap happens, and the model update is
            // skipped.
            this.protocolComboBox.SelectedIndex = 0;
            // Set after the selection so HTTPS starts with its default port. The TextChanged event
            // this raises reaches validate, which does nothing without a model.
            this.portTextBox.Text = Properties.Resources.Default_HTTPS_Port;
        }

        public override void render()
        {
            base.render();
            
            // Only an edit fills the fields from the stored connection. A new controller keeps the
            // constructor defaults and the Single radio button that the designer checks.
            if (this.wizardModel.EditMode) {
                this.populateFields();
            }

            // Both buttons start off. validate then turns on only the one that fits the current
            // mode and valid input.
            this.ParentWindow.disableNext();
            this.ParentWindow.disableFinish();
            this.validate();
        }

        public override void validate()
        {            
            if (this.wizardModel != null && this.ParentWindow != null)
            {
                // The button that the mode never uses is turned off first. Single mode always goes
                // on through Next, and the discovery modes end on this page through Finish.
                if (this.wizardModel.Discovery == ControllerWizardModel.DiscoveryType.Single) {
                    ParentWindow.disableFinish(); 
                }
                else
                {
                    ParentWindow.disableNext();
                }

                // The mode's own button follows validity. For example, in Range mode with valid
                // start and end addresses, user name and port, Next stays off and Finish turns on.
                if (this.isValid())
                {
                    if (this.wizardModel.Discovery == ControllerWizardModel.DiscoveryType.Single)
                    {
                        ParentWindow.enableNext();
                    }
                    else
                    {
                        ParentWindow.enableFinish();
                    }
                }
                else
                {
                    if (this.wizardModel.Discovery == ControllerWizardModel.DiscoveryType.Single)
                    {
                        ParentWindow.disableNext();
                    }
                    else
                    {
                        ParentWindow.disableFinish();
                    }
                }
            }
        }

        public override bool isValid()
        {
            // Every check runs, without returning at the first failure, so each bad field gets its
            // own error icon.
            bool valid = true;

            // clear any old error messages
            this.errorProvider.Clear();

            // discovery panel
            if (this.wizardModel.Discovery == ControllerWizardModel.DiscoveryType.Single)
            {
                
                // Only the field of the active mode is checked. Disabled fields from other modes
                // are ignored even if they hold text.
                if (!Wizard.Common.Validators.IsHostname(this.hostAddressTextBox.Text))
                {
                    this.errorProvider.SetError(this.hostAddressTextBox, Properties.Resources.Validation_Enter_IP_Or_Hostname);
                    valid = false;
                }
            }
            else
            {
                if (this.wizardModel.Discovery == ControllerWizardModel.DiscoveryType.Range)
                {
                    // Range mode uses the non-loopback check for both ends. Mask mode, below, uses
                    // the plain IsIpAddress check for its address.
                    if (!Wizard.Common.Validators.IsIpAddressNonLoopback(this.startAddressTextBox.Text))
                    {
                        this.errorProvider.SetError(this.startAddressTextBox, Properties.Resources.Validation_Enter_IP);
                        valid = false;
                    }
                    
                    if (!Wizard.Common.Validators.IsIpAddressNonLoopback(this.endAddressTextBox.Text))
                    {
                        this.errorProvider.SetError(this.endAddressTextBox, Properties.Resources.Validation_Enter_IP);
                        valid = false;
                    }
                }
                else
                {
                    if (this.wizardModel.Discovery == ControllerWizardModel.DiscoveryType.Masked)
                    {
                        if (!Wizard.Common.Validators.IsIpAddress(this.maskStartAddressTextBox.Text))
                        {
                            this.errorProvider.SetError(this.maskStartAddressTextBox, Properties.Resources.Validation_Enter_IP);
                            valid = false;
                        }
                        if (!Wizard.Common.Validators.IsNetmask(this.maskTextBox.Text))
                        {
                            this.errorProvider.SetError(this.maskTextBox, Properties.Resources.Validation_Enter_Net_Mask);
                            valid = false;
                        }
                    }
                }
            }

            // The user name and port are checked in every mode. The password is not checked, so an
            // empty password passes.
            if (Validators.IsNullOrEmpty(this.usernameTextBox.Text))
            {
                this.errorProvider.SetError(this.usernameTextBox, Properties.Resources.Validation_Enter_Username);
                valid = false;
            }

                // The port must be an integer from 1 to 65535. For example, "0" or "70000" sets
                // the port error and makes the page invalid.
                if (!Validators.IsIntInRange(this.portTextBox.Text, 1, 65535))
                {
                    this.errorProvider.SetError(this.portTextBox, Properties.Resources.Validation_Enter_Valid_Port_Number);
                    valid = false;
                }
            
            return valid;
        }

        public override void setModel(WizardModel model)
        {
            // The cast throws InvalidCastException if the wizard passes any model other than a
            // ControllerWizardModel.
            this.wizardModel = (ControllerWizardModel)model;
        }

        private void populateFields()
        {
            // Turns off the whole connection group, so while editing, the discovery mode and host
            // address can't be changed.
            this.addressGroupBox.Enabled = false;
            ElsatraConnectionInfo connectionInfo = this.wizardModel.ConnectionInfo;
            this.hostAddressTextBox.Text = connectionInfo.ConnectIpAddress;
            this.usernameTextBox.Text = connectionInfo.ConnectUserName;
            this.passwordTextBox.Text = connectionInfo.ConnectPassword;
            // An SSL connection maps to index 0 (HTTPS), and any other maps to index 1 (HTTP).
            // Each assignment can fire the protocol handler's default-port swap.
            if (connectionInfo.IsConnectSSL)
            {
                this.protocolComboBox.SelectedIndex = 0;
            }
            else
            {
                this.protocolComboBox.SelectedIndex = 1;
            }

            // Written last, so the stored port replaces any default port that the protocol
            // selection just put in the box.
            this.portTextBox.Text = connectionInfo.ConnectPort.ToString();
        }

        private void singleControllerRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires both for the button losing its check and the one gaining it.
            // This guard lets only the newly checked button change the model and field states.
            if (this.singleControllerRadioButton.Checked)
            {
                this.wizardModel.Discovery = ControllerWizardModel.DiscoveryType.Single;
                this.hostAddressTextBox.Enabled = true;
                this.hostNameLabel.Enabled = true;
                this.startAddressTextBox.Enabled = false;
                this.startAddressLabel.Enabled = false;
                this.endAddressTextBox.Enabled = false;
                this.endAddressLabel.Enabled = false;
                this.maskStartAddressTextBox.Enabled = false;
                this.maskStartAddressLabel.Enabled = false;
                this.maskLabel.Enabled = false;
                this.maskTextBox.Enabled = false;
                validate();
            }
        }  

        private void discoveryRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (this.discoveryRadioButton.Checked)
            { 
                // Range mode enables only the start and end address fields and their labels.
                this.wizardModel.Discovery = ControllerWizardModel.DiscoveryType.Range;
                this.hostAddressTextBox.Enabled = false;
                this.hostNameLabel.Enabled = false;
                this.startAddressTextBox.Enabled = true;
                this.startAddressLabel.Enabled = true;
                this.endAddressTextBox.Enabled = true;
                this.endAddressLabel.Enabled = true;
                this.maskStartAddressTextBox.Enabled = false;
                this.maskStartAddressLabel.Enabled = false;
                this.maskLabel.Enabled = false;
                this.maskTextBox.Enabled = false;
                validate();
            }
        }

        private void maskRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (this.maskRadioButton.Checked)
            {
                // Mask mode enables only the address and mask fields and their labels.
                this.wizardModel.Discovery = ControllerWizardModel.DiscoveryType.Masked;
                this.hostAddressTextBox.Enabled = false;
                this.hostNameLabel.Enabled = false;
                this.startAddressTextBox.Enabled = false;
                this.startAddressLabel.Enabled = false;
                this.endAddressTextBox.Enabled = false;
                this.endAddressLabel.Enabled = false;
                this.maskStartAddressTextBox.Enabled = true;
                this.maskStartAddressLabel.Enabled = true;
                this.maskLabel.Enabled = true;
                this.maskTextBox.Enabled = true;
                validate();
            }
        }

        public override void saveState()
        {
            this.wizardModel.Username = this.usernameTextBox.Text;
            this.wizardModel.Password = this.passwordTextBox.Text;
            // int.Parse throws FormatException if the port text is not an integer.
            this.wizardModel.Port = int.Parse(this.portTextBox.Text);
            // Reads the protocol from the combo box by position, with 0 as HTTPS and anything else
            // as HTTP, matching the order set in the constructor.
            int index = this.protocolComboBox.SelectedIndex;
            if (index == 0)
            {
                wizardModel.Protocol = ControllerWizardModel.ProtocolType.HTTPS;
            }
            else
            {
                wizardModel.Protocol = ControllerWizardModel.ProtocolType.HTTP;
            }

            // IpAddress gets the host in Single mode and the mask address in Masked mode. Range
            // mode, or any other value, gets the start address.
            this.wizardModel.IpAddress = this.wizardModel.Discovery == ControllerWizardModel.DiscoveryType.Single ? this.hostAddressTextBox.Text
                : this.wizardModel.Discovery == ControllerWizardModel.DiscoveryType.Masked ? this.maskStartAddressTextBox.Text
                : this.startAddressTextBox.Text;

            // OtherAddress holds the range end in Range mode and the mask in Masked mode. In
            // Single mode it is cleared to null so a value from an earlier mode does not carry
            // over.
            switch (this.wizardModel.Discovery)
            {
                case ControllerWizardModel.DiscoveryType.Single:
                    this.wizardModel.OtherAddress = null;
                    break;

                case ControllerWizardModel.DiscoveryType.Range:
                    this.wizardModel.OtherAddress = this.endAddressTextBox.Text;
                    break;

                case ControllerWizardModel.DiscoveryType.Masked:
                    this.wizardModel.OtherAddress = this.maskTextBox.Text;
                    break;
            }
        }

        public override bool isNextAllowed()
        {
            bool isAllowed = false;
            // The wait cursor covers the network calls in editController and addSingleController,
            // which block the UI thread.
            Cursor.Current = Cursors.WaitCursor;
          
            // Only Single mode can move past this page, and only when connecting succeeds. In the
            // discovery modes this returns false because they finish from here.
            if (this.wizardModel.Discovery.Equals(ControllerWizardModel.DiscoveryType.Single))
            {
                if (this.wizardModel.EditMode)
                {
                    isAllowed = this.editController();
                }
                else
                {
                    isAllowed = this.addSingleController();
                }
            }

            Cursor.Current = Cursors.Default;

            return isAllowed;
        }

        private void protocolComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ControllerWizardModel.ProtocolType protocol;
            int index = this.protocolComboBox.SelectedIndex;
            if (index == 0)
            {
                // The port is swapped only when it still holds the other protocol's default. A
                // port that matches neither default is kept when the protocol changes.
                if (this.portTextBox.Text == Properties.Resources.Default_HTTP_Port)
                {
                    this.portTextBox.Text = Properties.Resources.Default_HTTPS_Port;
                }

                protocol = ControllerWizardModel.ProtocolType.HTTPS;
            }
            else
            {
                if (this.portTextBox.Text == Properties.Resources.Default_HTTPS_Port)
                {
                    this.portTextBox.Text = Properties.Resources.Default_HTTP_Port;
                }

                protocol = ControllerWizardModel.ProtocolType.HTTP;
            }

            // The model's Protocol is the value that GetConnectionInfo later uses to set the SSL
            // flag, so the model is updated here as well as in saveState.
            if (this.wizardModel != null)
            {
                this.wizardModel.Protocol = protocol;
                this.validate();
            }
        }

        public override bool finish()
        {
            if (this.wizardModel.Discovery.Equals(ControllerWizardModel.DiscoveryType.Range))
            {
                string startIp = this.startAddressTextBox.Text.Trim();
                string endIp = this.endAddressTextBox.Text.Trim();
                // Range discovery passes the start and end addresses with isMask false.
                return discoverControllers(startIp, endIp, false);
            }
            else if (this.wizardModel.Discovery.Equals(ControllerWizardModel.DiscoveryType.Masked))
            {
                string ipMask = this.maskStartAddressTextBox.Text.Trim();
                string mask = this.maskTextBox.Text.Trim();
                // Mask discovery passes the address and the mask in the same two parameters, with
                // isMask true.
                return discoverControllers(ipMask, mask, true);
                
            }
            else if (this.wizardModel.Discovery.Equals(ControllerWizardModel.DiscoveryType.Single))
            {
                // Single mode has already connected and stored the controller in isNextAllowed, so
                // there is nothing left to do here.
                return true;
            }
            // Reached only if Discovery holds none of the three modes.
            throw new Exception("GUI bug");
        }

        /// <summary>
        /// Finds the storage controllers in the address range (or the subnet, for a mask) and adds
        /// them with the user name, password, port and protocol entered. The adds run in the
        /// background and report through the controller manager's AddEvent. When no controller is
        /// found to add, the user is told and the wizard stays open.
        /// </summary>
        private bool discoverControllers(string start, string end, bool isMask)
        {
            Cursor.Current = Cursors.WaitCursor;
            List<ElsatraConnectionInfo> found = this.controllerManager.DiscoverControllers(start, end, isMask,
                Properties.Settings.Default.controller_discovery_timeout);
            // In discovery modes only the user name, password, port, SSL flag and timeout are
            // taken from this result. Each found controller keeps its own address.
            ElsatraConnectionInfo entered = this.GetConnectionInfo();
            int adding = this.controllerManager.AddConnections(found.Select(x => new ElsatraConnectionInfo(x.ConnectIpAddress,
                entered.ConnectUserName, entered.ConnectPassword, entered.ConnectPort, entered.IsConnectSSL,
                entered.ConnectTimeoutMSec)).ToList(), false);
            Cursor.Current = Cursors.Default;
            // AddConnections returns how many connections it is adding. Zero shows the discovery
            // error and makes finish return false, so the wizard stays open.
            if (adding == 0)
            {
                MessageBox.Show(Properties.Resources.Error_Discovering_Controllers, Properties.Resources.Error,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return adding > 0;
        }




        private ElsatraConnectionInfo GetConnectionInfo()
        {
            ElsatraConnectionInfo ci;
            // The SSL flag comes from the model's Protocol, which the combo box handler keeps in
            // step, not from the combo box directly.
            bool isHTTPS = this.wizardModel.Protocol.Equals(ControllerWizardModel.ProtocolType.HTTPS);
            string host = this.hostAddressTextBox.Text.Trim();
            string user = this.usernameTextBox.Text.Trim();
            // The password is trimmed as well, so leading or trailing spaces in it are dropped.
            string pwd = this.passwordTextBox.Text.Trim();
            // int.Parse throws FormatException if the port text is not an integer.
            int port = int.Parse(this.portTextBox.Text.Trim());

            try
            {
                log.DebugFormat("Attempting to add controller using host name: {0}", host);
                // Resolves a host name to its addresses. An address typed as an IP resolves to
                // itself.
                IPAddress[] ipHostEntry = System.Net.Dns.GetHostAddresses(host);
                foreach (IPAddress ip in ipHostEntry)
                {
                    log.DebugFormat("Resolved host name to IP : {0}", ip.ToString());
                }

                // Only the first resolved address is used. For example, a name that resolves to
                // two addresses is stored as the first one listed.
                host = ipHostEntry[0].ToString();
                log.DebugFormat("Adding controller with IP: {0}", host);
            }
            catch (Exception)
            {
               
            }



            
            // The setting is multiplied by 1000 to give the millisecond value stored in
            // ConnectTimeoutMSec. For example, a setting of 60 gives 60000.
            int timeout = Properties.Settings.Default.ps_ontapi_timeout * 1000;             
            ci = new ElsatraConnectionInfo(host, user, pwd, port, isHTTPS, timeout); 

            return ci;
        }

        private bool addSingleController()
        {
            // ci holds the resolved address, but the duplicate checks below compare the trimmed
            // text as typed.
            ElsatraConnectionInfo ci = this.GetConnectionInfo();
            string host = this.hostAddressTextBox.Text.Trim();

            #region Checking for duplicate Connections
            //loop through existing connections and see if there are any duplications
            ICollection<ElsatraController> hostcontrollers = this.controllerManager.GetControllers();
            // Rejects the host if it is a stored controller's own address or an interface of a
            // stored physical filer (error 1103), or an interface of a data or node vserver in a
            // stored cluster (error 1102, naming that cluster).
            foreach(ElsatraController controller in hostcontrollers)
            {
                string adminIP = controller.ConnectionInfo.ConnectIpAddress;
                //if the ip that was entered is the same as a controller's ip (cluster)
                if(adminIP.Equals(host))
                {
                    MessageBox.Show(Properties.Resources.ERR1103, Properties.Resources.Error + " 1103", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                else 
                {
                    //if it was a cluster, check data vservers
                    if(controller is ElsatraAdminVServer)
                    {
                        ElsatraAdminVServer cluster = (ElsatraAdminVServer)controller;
                        //for data vservers(vfilers)
                        foreach (ElsatraDataVServer vfiler in cluster.DataVServers.Values)
                        {
                            //see if the vfiler manages the ip that is being input
                             if(vfiler.Interfaces.Keys.Contains(host))
                             {
                                 // The "$1" placeholder in the resource text is replaced by the
                                 // cluster's name.
                                 String message = Properties.Resources.ERR1102.Replace("$1", cluster.Name);
                                 MessageBox.Show(message, Properties.Resources.Error + " 1102", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                             }

                        }
                        //for node vservers(physical filers)
                        foreach (ElsatraNodeVServer pfiler in cluster.NodeVServers.Values)
                        {
                            //see if the node vserver manages the ip that is being input
                            if (pfiler.Interfaces.Keys.Contains(host))
                            {
                                String message = Properties.Resources.ERR1102.Replace("$1", cluster.Name);
                                MessageBox.Show(message, Properties.Resources.Error + " 1102", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }
                        }
                    }
                    else if(controller is ElsatraPhysicalFiler)
                    { //if pfiler
                        ElsatraPhysicalFiler pf = (ElsatraPhysicalFiler)controller;
                        if (pf.Interfaces.Keys.Contains(host))
                        {
                            MessageBox.Show(Properties.Resources.ERR1103, Properties.Resources.Error + " 1103", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }
                    }
                }
            }
            #endregion

            ElsatraController controllerFromConnection = null;
            try 
            {
                // Connects with the entered values. A null result shows error 1113, and a vfiler
                // result is refused with error 1112.
                controllerFromConnection = this.controllerManager.ConnectivityChecker.verifyConnectivity(ci);
                if (controllerFromConnection == null)
                {
                    MessageBox.Show(Properties.Resources.ERR1113, Properties.Resources.Error + " 1113", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;

                }
                if (controllerFromConnection is ElsatraVFiler) //vfiler
                {
                    MessageBox.Show(Properties.Resources.ERR1112, Properties.Resources.Error + " 1112", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // Checks the cluster identity after connecting. A cluster already stored under a
                // different address has the same Id and is refused with error 1103.
                if (controllerFromConnection is ElsatraAdminVServer) //check for the same cluster;
                {
                    foreach (ElsatraController ctr in hostcontrollers) //same controller can already exist with different ip
                    {
                        if (ctr is ElsatraAdminVServer && ctr.Id == ((ElsatraAdminVServer)controllerFromConnection).Id)
                        {
                            MessageBox.Show(Properties.Resources.ERR1103, Properties.Resources.Error + " 1103", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Matches the node-management error by its message text and shows error 1124 for
                // it.
                if (ex.Message.Contains("Cannot connect to cluster using node_mgmt LIF")) // detects the node management error
                {
                    MessageBox.Show(Properties.Resources.ERR1124, Properties.Resources.Error + " 1124", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    // Without an error code in the exception chain, error 1127 is shown. It adds
                    // the PowerShell ErrorRecord's exception message from the exception or its
                    // direct inner exception, or else the exception's own message. With a code,
                    // the exception message is shown and the code goes in the title.
                    int? errorNum = GetErrorCode(ex);
                    if (!errorNum.HasValue)
                    {
                        string err = Properties.Resources.ERR1127 + "\n";

                        Exception innerException = ex;
                        if (innerException is RuntimeException)
                        {
                            RuntimeException rtex = (RuntimeException)innerException;
                            var pipelineEx = rtex.ErrorRecord.Exception;
                            err = err + "\n" + pipelineEx.Message;
                        }
                        else if (innerException.InnerException is RuntimeException)
                        {
                            RuntimeException rtex = (RuntimeException)innerException.InnerException;
                            var pipelineEx = rtex.ErrorRecord.Exception;
                            err = err + "\n" + pipelineEx.Message;
                        }
                        else
                        {
                            err = err + "\n" + innerException.Message;
                        }

                        MessageBox.Show(err, Properties.Resources.Error + " 1127", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        string err = ex.Message;
                        MessageBox.Show(err, Properties.Resources.Error + " " + errorNum, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                // Every failure in the connection or checks ends with false, so Next is not
                // allowed.
                return false;
         }

            // On success, the model keeps the connected controller for the later wizard pages,
            // marked as authenticated.
            this.wizardModel.controller = controllerFromConnection;
            if (this.wizardModel.controller != null) this.wizardModel.controller.Authenticated = true;
            return controllerFromConnection != null;
        }

        private bool editController()
        {
            ElsatraConnectionInfo ci = this.GetConnectionInfo();
            ElsatraController controllerFromConnection = null;
            try 
            {
                 controllerFromConnection = this.controllerManager.ConnectivityChecker.verifyConnectivity(ci);
                bool replace = false;

                if (controllerFromConnection != null)
                {

                    // Looks up the controller being edited. If its stored address matches the
                    // address from the new connection, the existing object is kept and only its
                    // connection info is replaced.
                    ElsatraController controller = this.controllerManager.GetController(this.wizardModel.ControllerId);
             
                    if (controller != null && controller.ConnectionInfo.ConnectIpAddress.Equals(controllerFromConnection.ConnectionInfo.ConnectIpAddress))
                    {

                        controllerFromConnection = controller;
                        if (controllerFromConnection is ElsatraVFiler) //vfiler
                        {
                            // The clone returned by GetMemberwiseClone, reached through reflection
                            // on the PSObject's runtime type, is the object whose Vfiler property
                            // is set to this controller's name. ci.PSObject itself is left
                            // unchanged here, and the clone goes onto a new ElsatraConnectionInfo
                            // built from ci.
                            Object fakeConnForClone = ci.PSObject.GetType().GetMethod("GetMemberwiseClone").Invoke(ci.PSObject, null);
                            fakeConnForClone.GetType().GetProperty("Vfiler").SetValue(fakeConnForClone, controllerFromConnection.Name, null);
                            ElsatraConnectionInfo acutalConnForSSL = new ElsatraConnectionInfo(ci);
                            acutalConnForSSL.PSObject = fakeConnForClone;
                            controllerFromConnection.ConnectionInfo = acutalConnForSSL;
                        }
                        else if (controllerFromConnection is ElsatraDataVServer) //data vserver
                        {
                            // Same as the vfiler branch, but the clone gets its Vserver property
                            // set to the data vserver's name.
                            Object fakeConnForClone = ci.PSObject.GetType().GetMethod("GetMemberwiseClone").Invoke(ci.PSObject, null);
                            fakeConnForClone.GetType().GetProperty("Vserver").SetValue(fakeConnForClone, controllerFromConnection.Name, null);
                            ElsatraConnectionInfo acutalConnForSSL = new ElsatraConnectionInfo(ci);
                            acutalConnForSSL.PSObject = fakeConnForClone;
                            controllerFromConnection.ConnectionInfo = acutalConnForSSL;
                        }
                        else
                        {
                            // Other controller types take the new connection info as it is.
                            controllerFromConnection.ConnectionInfo = ci;
                        }
                        replace = true;
                    }

                    // A different address, or no stored controller with that Id, adds a new
                    // connection. An in-place replacement only saves the manager.
                    if (!replace)
                    {
                        controllerFromConnection = this.controllerManager.AddConnection(ci);
                    }
                    else
                    {
                        controllerManager.Save();
                    }
                }
                else
                {
                    // A failed connectivity check leaves controllerFromConnection null, so the
                    // method returns false and the model's controller is set to null.
                    MessageBox.Show(Properties.Resources.ERR1113, Properties.Resources.Error + " 1113", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // The same error mapping as in addSingleController, without the node-management
                // message check.
                int? errorNum = GetErrorCode(ex);
                if (!errorNum.HasValue)
                {
                    string err = Properties.Resources.ERR1127 + "\n";

                    Exception innerException = ex;
                    if (innerException is RuntimeException)
                    {
                        RuntimeException rtex = (RuntimeException)innerException;
                        var pipelineEx = rtex.ErrorRecord.Exception;
                        err = err + "\n" + pipelineEx.Message;
                    }
                    else if (innerException.InnerException is RuntimeException)
                    {
                        RuntimeException rtex = (RuntimeException)innerException.InnerException;
                        var pipelineEx = rtex.ErrorRecord.Exception;
                        err = err + "\n" + pipelineEx.Message;
                    }
                    else
                    {
                        err = err + "\n" + innerException.Message;
                    }

                    MessageBox.Show(err, Properties.Resources.Error + " 1127", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    string err = ex.Message;
                    MessageBox.Show(err, Properties.Resources.Error +" " + errorNum, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
       

            this.wizardModel.controller = controllerFromConnection;
            return controllerFromConnection != null;
        }

        private int? GetErrorCode(Exception ex)
        {
            // Walks the exception and then each inner exception, and returns the first
            // Data["code"] found. For example, an outer exception with no code and an inner one
            // with Data["code"] = 1105 gives 1105. The cast throws InvalidCastException if the
            // stored value is not a boxed int.
            Exception exc = ex;
            while(exc != null)
            {
                if (exc.Data.Contains("code"))
                {
                    return (int)exc.Data["code"];
                }
                else
                {
                    exc = exc.InnerException;
                }
            }
            // No exception in the chain carries a code, so callers fall back to error 1127.
            return null;
        }

        /// <summary>
        /// The argument must be a ElsatraConnectionInfo; any other type throws
        /// InvalidCastException.
        /// </summary>
        private void addConnection(object ci)
        {
            this.controllerManager.AddConnection((ElsatraConnectionInfo)ci);
        }

        /// <summary>
        /// Each text box handler below re-runs validate, so the Next and Finish buttons follow
        /// every keystroke.
        /// </summary>
        private void usernameTextBox_TextChanged(object sender, EventArgs e)
        {
            validate();
        }

        private void hostAddressTextBox_TextChanged(object sender, EventArgs e)
        {
            validate();
        }

        private void startAddressTextBox_TextChanged(object sender, EventArgs e)
        {
            validate();
        }

        private void endAddressTextBox_TextChanged(object sender, EventArgs e)
        {
            validate();
        }

        private void maskStartAddressTextBox_TextChanged(object sender, EventArgs e)
        {
            validate();
        }

        private void maskTextBox_TextChanged(object sender, EventArgs e)
        {
            validate();
        }

        private void passwordTextBox_TextChanged(object sender, EventArgs e)
        {
            // The password is not checked by isValid, but re-validating keeps the buttons in step
            // with the other fields.
            validate();
        }

        private void portTextBox_TextChanged(object sender, EventArgs e)
        {
            // The port box also changes when the protocol handler swaps default ports and when
            // populateFields runs, and each change re-validates.
            validate();
        }

    }
}

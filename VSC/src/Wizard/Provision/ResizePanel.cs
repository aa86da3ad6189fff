/*
 * Runs a wizard panel that grows a storage repository, which sits on a controller volume for NFS
 * or on a LUN for LVM over iSCSI or HBA. The two-argument constructor loads the SR record through
 * XenAPI and looks up the pool master that has stored credentials. render then finds the data
 * controller, refreshes the volume, aggregate and LUN data, and fills both group boxes through
 * setValues. setValues computes minSize, maxSize and a suggested newSize in the unit chosen in the
 * combo; changing the unit or the resize-container checkbox recomputes them, and each text edit
 * revalidates against those bounds. finish re-reads the entered size, checks that the SR's
 * protocol is enabled, hides the wizard and runs the resize cmdlet through PowerShell.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AlbeZo.data;
using Chronophasia;
using log4net;
using XenAPI;
using Chronophasia.data;
using System.Management.Automation;
using VSC.Wizard.Common;
using AlbeZo;

namespace VSC.Wizard.Provision
{
    public partial class ResizePanel : ProvisioningPanel
    {
        /// <summary>
        /// Class-wide logger; getMaxSize and resizeStorageRepository write every intermediate size
        /// to it at debug level, converted to GB.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(ResizePanel));

        /// <summary>
        /// Set by setStorageRepository and used as the Name argument of the resize cmdlet and of
        /// the volume refresh after it, so it must be set before finish runs.
        /// </summary>
        private String storageRepositoryName;

        /// <summary>
        /// Only the two-argument constructor sets session, xenRef and sr; findController,
        /// setValues, isValid and finish all read sr.type, so the parameterless constructor alone
        /// is not enough.
        /// </summary>
        private Session session;
        private XenRef<SR> xenRef;
        private SR sr;
        /// <summary>
        /// Stays null until render calls findController; refreshValues returns early while it is
        /// null, so combo events raised during construction compute nothing.
        /// </summary>
        private ElsatraDataController dataController;
        private String uuid;
        /// <summary>
        /// newSize, maxSize and minSize are held in the unit currently selected in the combo, not
        /// in bytes; setValues rewrites the last two on every unit change, and
        /// resizeStorageRepository converts newSize back to bytes through newSizeType.
        /// </summary>
        private double newSize;
        private double maxSize;
        private double minSize;
        /// <summary>
        /// Holds a combo index. The switches treat that index as a SizeUnits value, so
        /// the combo item order must match those constants.
        /// </summary>
        private int newSizeType = SizeUnits.GB;
        private ElsatraVolume volume;
        /// <summary>
        /// Stays null for NFS repositories; only the non-NFS branches of setValues and the LVM
        /// parts of resizeStorageRepository read it.
        /// </summary>
        private ElsatraLun lun;
        /// <summary>
        /// Null when no master host lists this SR with both a username and a password; isValid then
        /// reports error 1134 for the LVM types.
        /// </summary>
        private XenHost masterHost;

        /// <summary>
        /// Set at the end of render; until then validate does nothing, so TextChanged events fired
        /// while setValues fills the text box during findController trigger no validation.
        /// </summary>
        private bool loaded = false;
      
        public ResizePanel()
        {
            // Must run first because it creates the combo box and labels that the following lines
            // fill.
            InitializeComponent();

            PanelTitle = VSC.Properties.Resources.Resize_Panel_Title;
            PanelHeader = VSC.Properties.Resources.Resize_Panel_Header;

            // Initialize combo box
            sizeComboBox.Items.Add(VSC.Properties.Resources.MB);
            // Items must stay in MB, GB, TB order, because the selected index is later read as a
            // SizeUnits value.
            sizeComboBox.Items.Add(VSC.Properties.Resources.GB);
            sizeComboBox.Items.Add(VSC.Properties.Resources.TB);
            // Setting the index raises SelectedIndexChanged, which reaches refreshValues while
            // dataController is still null and so returns at once.
            sizeComboBox.SelectedIndex = SizeUnits.GB;
        }

        /// <summary>
        /// Runs the parameterless constructor first, then resolves the SR reference and record from
        /// the uuid; getMasterXenHost compares against uuid, so it has to come after that field is
        /// set.
        /// </summary>
        public ResizePanel(Session session, String uuid) : this()
        {
            this.session = session;
            this.uuid = uuid;
            xenRef = SR.get_by_uuid(session, uuid);
            sr = SR.get_record(session, xenRef);
            masterHost = getMasterXenHost();
        }

        /// <summary>
        /// Replaces the $1 placeholder in the description resource with the repository name.
        /// </summary>
        public void setStorageRepository(String storageRepositoryName){
            this.storageRepositoryName = storageRepositoryName;
            descriptionLabel.Text = VSC.Properties.Resources.Resize_Panel_Description.Replace("$1", storageRepositoryName);
        }

        ///<summary>
        /// Shows the UI. Data may be gathered during or after the rendering.
        /// </summary>
        public override void render()
        {
            base.render();
            // Loads every value the panel shows; on failure findController closes the wizard
            // itself rather than throwing.
            findController();
            // A user without the storage-modify role only gets error 1130 here; the panel still
            // loads, and validate then keeps Finish disabled.
            if (dataController != null && !(RBAC.Role.CanModifyStorage(dataController)))
            {
                System.Windows.Forms.MessageBox.Show(String.Format(VSC.Properties.Resources.ERR1130, dataController.ConnectionInfo.ConnectUserName),
                    VSC.Properties.Resources.Error + " 1130", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            loaded = true;
        }

        ///<summary>
        /// Optional method to validate before leaving panel
        /// </summary>
        public override void validate()
        {
            if (loaded)
            {
                // The role check runs again on each validation and takes precedence over the size
                // checks in the base validation.
                if (dataController != null && !(RBAC.Role.CanModifyStorage(dataController)))
                {
                    ParentWindow.disableFinish();
                }
                else
                    base.validate();
            }
        }


        /// <summary>
        /// Shows a wait cursor during controller calls; any exception in the lookups or refreshes
        /// is shown to the user and the parent wizard is disposed, since the panel cannot work
        /// without volume data.
        /// </summary>
        private void findController()
        {
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Find the controller
                dataController = findController(session, xenRef, sr);


                // Compute remaining space; get the volume name. Create if absent.
                bool created;
                // The out flag reports whether the volume entry had to be created; only an entry
                // that already existed is refreshed from the controller.
                String volumeName = SRControllerFinder.GetVolumeName(controllerManager, dataController, session, sr.uuid, out created);
                volume = dataController.Volumes[volumeName];
                if (!created)
                {
                    controllerManager.UpdateVolume(dataController, volume.Name, false);
                }
                // Looked up again after the update so the fields come from the refreshed entry
                // rather than the reference taken before it.
                volume = dataController.Volumes[volume.Name];

                // Update containing aggregate. This step is *necessary* before getting MaxDense volume size.
                controllerManager.UpdateAggregate(dataController, volume.ContainingAggregateName);

                // Cleared so that an NFS repository, or an LVM one with no LUN path, leaves lun
                // null.
                lun = null;
                if (sr.type.Equals(VSC.Properties.Resources.lvmohba) || sr.type.Equals(VSC.Properties.Resources.lvmoiscsi))
                {
                    // Get the lun name. Create if absent.
                    bool createdLun;
                    String lunPath = SRControllerFinder.GetLunPath(controllerManager, dataController, session, sr.uuid, out createdLun);
                    // A null path leaves lun null and keeps the resize-container row hidden.
                    lun = lunPath == null ? null : dataController.Luns[lunPath];
                    if (lun != null)
                    {
                        controllerManager.UpdateLun(dataController, lunPath, false);
                        lun = dataController.Luns[lunPath];
                        // The resize-container row appears only when a LUN was found; its checkbox
                        // changes the LUN maximum and adds the Preferences argument to the cmdlet.
                        resizeBufferLabel.Visible = true;
                        resizeBufferCheckbox.Visible = true;
                    }
                }

                // First fill uses GB to match the combo's default index and writes the suggested
                // new size into the text box.
                setValues(dataController, AlbeZo.Size.GIGABYTE, VSC.Properties.Resources.GB, true);
            }
            catch (Exception e)
            {
                String title = VSC.Properties.Resources.Error;
                // Exception messages of the form tag|text are split: the tag is appended to the
                // title and the second part becomes the body; any text after a second bar is
                // dropped.
                String msg = e.Message; if (msg.Contains("|"))
                {
                    String[] split = msg.Split('|'); // If we find this, the first value is the error tag 
                    title += " " + split[0];
                    msg = split[1];
                }
                System.Windows.Forms.MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Marks the parent wizard as not showable and disposes it, ending the wizard after
                // the error.
                ParentWindow.Showable = false;
                ParentWindow.Dispose();
            }
            // Reached on both paths because the catch does not rethrow.
            System.Windows.Forms.Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Fills every label and recomputes the bounds in the unit given by size; passing false for
        /// modifyNewSize recomputes the bounds but leaves the user's typed value untouched.
        /// </summary>
        private void setValues(ElsatraDataController controller, AlbeZo.Size size, String denomination, bool modifyNewSize)
        {
            // Decimal places per unit: GB 2, TB 4, MB falls to the default of 0; so 1.5 TB shows
            // as "1.5000 TB" and 2048.4 MB as "2048 MB".
            int sigDigs = 0;
            switch (size)
            {
                case AlbeZo.Size.GIGABYTE:
                    sigDigs = 2;
                    break;
                case AlbeZo.Size.TERABYTE:
                    sigDigs = 4;
                    break;
                default:
                    break;
            }

            // 100 MB expressed in the target unit; it is added to both kinds of minimum below.
            double extraSpace = AlbeZo.Sizes.Convert(100, AlbeZo.Size.MEGABYTE, size);

            // NFS repositories describe the backing volume; every other type takes the else branch
            // and describes the LUN.
            if ("nfs".Equals(sr.type))
            {
                containerSettings.Text = VSC.Properties.Resources.Volume_Settings;
                namePath.Text = VSC.Properties.Resources.Volume_Name + ":";
                namePath.Location = new Point(33,37);
                namePathLabel.Text = volume.Name;
                totalSizeLabel.Text = (AlbeZo.Sizes.Convert(volume.TotalSize, AlbeZo.Size.BYTE, size)).ToString("F" + sigDigs) + " " + denomination;
                usedSizeLabel.Text = (AlbeZo.Sizes.Convert(volume.UsedSize, AlbeZo.Size.BYTE, size)).ToString("F" + sigDigs) + " " + denomination;
                snapshotReserveLabel.Text = volume.SnapshotReservePercentage + "%";
                snapshotReserve.Visible = true;
                snapshotReserveLabel.Visible = true;
                // Shows Yes for thin provisioning when the volume's space guarantee is NONE.
                thinProvisionedLabel.Text = volume.SpaceGuarantee.Equals(ElsatraVolume.SpaceGuarantees.NONE) ? VSC.Properties.Resources.Yes : VSC.Properties.Resources.No;

                // NFS minimum: used plus snapshot space with 10% headroom, divided by the share
                // left after the snapshot reserve, plus 100 MB. Example: 40 GB used, 10 GB snapshots
                // and 20% reserve give 50 × 1.10 / 0.8 = 68.75 GB, plus 100 MB.
                double factor = 1 - (((double)volume.SnapshotReservePercentage) / 100);
                double minSizeBeforeAdjusting = (volume.UsedSize + volume.TotalSnapshotSize) * 1.10;
                // The long cast drops any fractional byte before the unit conversion.
                long min = (long)(minSizeBeforeAdjusting / factor);

                minSize = AlbeZo.Sizes.Convert(min, AlbeZo.Size.BYTE, size) + extraSpace;
                // The minimum is rounded to the displayed precision, so the value compared in
                // isValid equals the label text.
                minSize = Math.Round(minSize, sigDigs);

                storageRepositoryMinSizeLabel.Text = minSize.ToString("F" + sigDigs) + " " + denomination;

                // Uses the volume overload, which bases the limit on the volume's space guarantee
                // and its aggregate.
                maxSize = AlbeZo.Sizes.Convert(getMaxSize(dataController, volume), AlbeZo.Size.BYTE, size);
                maxSize = Math.Truncate(maxSize * 100) / 100; // truncate to two decimal places
                storageRepositoryMaxSizeLabel.Text = maxSize.ToString("F" + sigDigs) + " " + denomination;
            }
            else
            {
                containerSettings.Text = VSC.Properties.Resources.LUN_Settings;
                namePath.Text = VSC.Properties.Resources.LUN_Path + ":";
                namePath.Location = new Point(55, 37);
                namePathLabel.Text = lun.Path;
                totalSizeLabel.Text = (AlbeZo.Sizes.Convert(lun.TotalSize, AlbeZo.Size.BYTE, size)).ToString("F" + sigDigs) + " " + denomination;
                usedSizeLabel.Text = (AlbeZo.Sizes.Convert(lun.UsedSize, AlbeZo.Size.BYTE, size)).ToString("F" + sigDigs) + " " + denomination;
                // A space-reserved LUN is shown as not thin provisioned, the inverse of the flag.
                thinProvisionedLabel.Text = lun.IsSpaceReserved ? VSC.Properties.Resources.No : VSC.Properties.Resources.Yes;

                // The LUN minimum is the larger of the LUN size and the SR size plus 100 MB; with
                // a 200 GB LUN and a 199 GB SR it is 200 GB plus 100 MB.
                double minSizeBeforeAdjusting = Math.Max(lun.TotalSize, sr.physical_size);
                minSize = AlbeZo.Sizes.Convert(minSizeBeforeAdjusting, AlbeZo.Size.BYTE, size) + extraSpace;
                minSize = Math.Round(minSize, sigDigs);

                this.storageRepositoryMinSizeLabel.Text = minSize.ToString("F" + sigDigs) + " " + denomination;

                this.maxSize = AlbeZo.Sizes.Convert(getMaxSize(dataController, volume, lun), AlbeZo.Size.BYTE, size);
                this.maxSize = Math.Truncate(this.maxSize * 100) / 100; // truncate to two decimal places
                this.storageRepositoryMaxSizeLabel.Text = this.maxSize.ToString("F" + sigDigs) + " " + denomination;
                this.storageRepositoryCurrentSizeLabel.Text = (AlbeZo.Sizes.Convert(sr.physical_size, AlbeZo.Size.BYTE, size)).ToString("F" + sigDigs) + " " + denomination;
            }

            storageRepositoryNameLabel.Text = sr.name_label;

            // Suggests 5% above the current SR size, capped at the maximum; a 100 GB SR suggests
            // 105.00 GB, or 102.37 if maxSize is 102.37.
            newSize = AlbeZo.Sizes.Convert(sr.physical_size, AlbeZo.Size.BYTE, size) * 1.05;
            newSize = Math.Truncate(newSize * 100) / 100; // truncate to two decimal places
            if (newSize > maxSize)
            {
                newSize = maxSize;
            }

            // The checkbox path passes false, so toggling it keeps the typed value and only moves
            // the bounds.
            if (modifyNewSize)
            {
                storageRepositoryNewSizeTextBox.Text = newSize.ToString("F" + sigDigs);
            }

            storageRepositoryCurrentSizeLabel.Text = (AlbeZo.Sizes.Convert(sr.physical_size, AlbeZo.Size.BYTE, size)).ToString("F" + sigDigs) + " " + denomination;
        }

        /// <summary>
        /// Returns the LUN maximum in bytes; reservation and the checkbox choose one of four
        /// limits, which is then capped by lun.MaxResizeSize and floored at zero.
        /// </summary>
        private double getMaxSize(ElsatraDataController controller, ElsatraVolume volume, ElsatraLun lun) 
        {
            double maxSize = 0;
            double smallestMaxSize = 0;
            // The LVM size limit setting is already in bytes, while the wrapper buffer setting is
            // in GB and converted here.
            double maxSrSize = VSC.Properties.Settings.Default.max_lvm_storage_repository_size; // in bytes
            double vol_wrap = AlbeZo.Sizes.Convert(VSC.Properties.Settings.Default.volume_wrapper_buffer, AlbeZo.Size.GIGABYTE, AlbeZo.Size.BYTE); // in bytes
            double srSize = sr.physical_size; // in bytes

            log.Debug("Max LVM SR size: " + Sizes.Convert(maxSrSize, AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE));
            log.Debug("Vol. Wrapper: " + Sizes.Convert(vol_wrap, AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE));
            log.Debug("Current LUN size: " + Sizes.Convert(srSize, AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE));

            // reserved or not
            if (lun.IsSpaceReserved)
            {

                // volume wrapper check for space reserved luns
                if (resizeBufferCheckbox.Checked)
                {
                    // With the volume wrapper the limit is current size plus aggregate free space
                    // minus the buffer; a 100 GB SR, 50 GB free and a 10 GB buffer give 140 GB.
                    ElsatraAggregate aggr = controller.Aggregates[volume.ContainingAggregateName];
                    double aggrAvailSize = aggr.AvailableSize;

                    // current space + aggr free - VW
                    smallestMaxSize = srSize + aggrAvailSize - vol_wrap; // bytes

                    log.Debug("Space reserved LUN with volume wrapper");
                    log.Debug("Aggr. free space: " + Sizes.Convert(aggrAvailSize, AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE));
                    log.Debug("Max LUN size: " + Sizes.Convert(smallestMaxSize, AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE));

                } //no resize container
                else
                {
                    // Without the wrapper the limit is current size plus the volume's free space;
                    // a 100 GB SR in a 300 GB volume with 250 GB used gives 150 GB.
                    log.Debug("Space reserved LUN without volume wrapper");

                    // current lun size + vol free space (no vw)
                    smallestMaxSize = srSize + volume.TotalSize - volume.UsedSize;
                    
                    log.Debug("Vol. free space: " + Sizes.Convert(volume.TotalSize - volume.UsedSize, AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE));
                    log.Debug("Max LUN size: " + Sizes.Convert(smallestMaxSize, AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE));

                }
            }
            else
            { // thin provisioned volume, lun inherits space guarantee from volume
                // same for: resize or not

                double maxVolSize = maxSrSize;

                // Thin LUNs take their limit from the LVM size setting alone, ignoring controller
                // free space; the wrapper only subtracts the buffer.
                if (resizeBufferCheckbox.Checked)
                {
                    log.Debug("Thin provisioned LUN with volume wrapper");

                    smallestMaxSize = maxVolSize - vol_wrap;

                    log.Debug("Max vol. size: " + Sizes.Convert(maxVolSize, AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE));
                    log.Debug("Max LUN size: " + Sizes.Convert(smallestMaxSize, AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE));
                }
                else
                {
                    log.Debug("Thin provisioned LUN without volume wrapper");

                    smallestMaxSize = maxVolSize;

                    log.Debug("Max vol. size: " + Sizes.Convert(maxVolSize, AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE));
                    log.Debug("Max LUN size: " + Sizes.Convert(smallestMaxSize, AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE));
                }
            }

            // The controller's own resize ceiling for the LUN overrides any larger computed limit.
            maxSize = Math.Min(smallestMaxSize, lun.MaxResizeSize);

            // A buffer larger than the available space gives a negative value; clamping to 0 makes
            // isValid report the volume wrapper overflow message instead of a size range.
            if (maxSize < 0)
            {
                log.DebugFormat("Max SR size is {0} due to volume wrapper.  Setting max to 0.", maxSize);
                maxSize = 0;
            }

            log.Debug("Max SR size: " + Sizes.Convert(maxSize, AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE));

            return maxSize;
        }

        /// <summary>
        /// NFS maximum in bytes: a thin volume may grow to the aggregate's dense maximum, while a
        /// guaranteed volume gets its total plus snapshot reserve plus 95% of aggregate free space,
        /// capped by that maximum; 500 GB, 25 GB and 200 GB free give 715 GB.
        /// </summary>
        private double getMaxSize(ElsatraDataController controller, ElsatraVolume volume)
        {
            double maxVolSize = VolumeMaximums.GetMaxDenseVolSize(controller, controller.Aggregates[volume.ContainingAggregateName]);
            
            double max;
            if (volume.SpaceGuarantee.Equals(ElsatraVolume.SpaceGuarantees.NONE))
            {
                max = maxVolSize;
            }
            else
            {
                max = volume.TotalSize + volume.SnapshotReserveSize + controller.Aggregates[volume.ContainingAggregateName].AvailableSize * 0.95;
                max = Math.Min(max, maxVolSize);
            }
            return max;
        }

        ///<summary>
        /// Any secondary function that needed to be completed before moving on (for
        /// example building the arguments to remove a host) should be done here.
        /// Returns false if it was not successful and the app will not continue.
        /// </summary>
        public override bool finish()
        {
            // newSize and its unit are captured here, since resizeStorageRepository converts by
            // newSizeType rather than reading the combo again.
            newSize = double.Parse(storageRepositoryNewSizeTextBox.Text);
            this.newSizeType = sizeComboBox.SelectedIndex;


            // Services are refreshed first so the protocol flags checked below reflect the
            // controller's current state.
            controllerManager.UpdateServices(this.dataController);
            // Each SR type needs its protocol enabled on the controller; returning false keeps the
            // wizard from continuing.
            if ("nfs".Equals(sr.type) && !dataController.IsNfsEnabled)
            {
                log.Error("NFS is not enabled on " + dataController.Name);
                System.Windows.Forms.MessageBox.Show(VSC.Properties.Resources.ERR1114, VSC.Properties.Resources.Error 
                        +"1114", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if ("lvmoiscsi".Equals(sr.type) && !dataController.IsIscsiEnabled)
            {
                log.Error("iSCSI is not enabled on " + dataController.Name);
                System.Windows.Forms.MessageBox.Show(VSC.Properties.Resources.ERR1132, VSC.Properties.Resources.Error 
                    + "1132", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if ("lvmohba".Equals(sr.type) && !dataController.IsFcpEnabled)
            {
                log.Error("FCP is not enabled on " + dataController.Name);
                System.Windows.Forms.MessageBox.Show(VSC.Properties.Resources.ERR1133, VSC.Properties.Resources.Error
                    + "1133", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // The wizard is hidden before the resize call; its outcome is reported afterwards only
            // through message boxes and the log.
            ParentWindow.Hide();

            resizeStorageRepository();

            return true;
        }

        private void sizeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A unit change rewrites the text box with the suggested size in the new unit.
            refreshValues(true);
        }

        /// <summary>
        /// Maps the combo index to a unit and refills the panel, then revalidates so the error icon
        /// matches the new bounds; an unknown index falls back to GB.
        /// </summary>
        private void refreshValues(bool resetNewSize)
        {
            if (dataController == null)
            {
                return;
            }

            // reset sizes based on new denomination
            switch (sizeComboBox.SelectedIndex)
            {
                case SizeUnits.MB:
                    {
                        setValues(dataController, AlbeZo.Size.MEGABYTE, VSC.Properties.Resources.MB, resetNewSize);
                        break;
                    }
                case SizeUnits.TB:
                    {
                        setValues(dataController, AlbeZo.Size.TERABYTE, VSC.Properties.Resources.TB, resetNewSize);
                        break;
                    }
                case SizeUnits.GB:
                default:
                    {
                        setValues(dataController, AlbeZo.Size.GIGABYTE, VSC.Properties.Resources.GB, resetNewSize);
                        break;
                    }
            }

            validate();
        }

        private void storageRepositoryNewSizeTextBox_TextChanged(object sender, EventArgs e)
        {
            // Each keystroke revalidates; before render finishes, validate ignores it.
            validate();
        }

        /// <summary>
        /// Clears earlier errors, then reports at most one size error on the combo, checked in this
        /// order: not a number, no room, below minimum, above maximum.
        /// </summary>
        public override bool isValid()
        {
            errorProvider.Clear();

            bool error = false;

            if ("lvmoiscsi".Equals(sr.type) || "lvmohba".Equals(sr.type))
            {
                // For LVM types a missing master host shows error 1134 in a message box each time
                // validation runs.
                if (masterHost == null)
                {
                    System.Windows.Forms.MessageBox.Show(VSC.Properties.Resources.ERR1134, VSC.Properties.Resources.Error + " 1134", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    error = true;
                }
            }

            // TryParse also overwrites the newSize field, with 0 when the text is not a number.
            if (!double.TryParse(storageRepositoryNewSizeTextBox.Text, out newSize))
            {
                errorProvider.SetError(sizeComboBox, VSC.Properties.Resources.Validation_Enter_Valid_Number);
                error = true;
            }
            else if (maxSize <= 0)
            {
                errorProvider.SetError(sizeComboBox, String.Format(VSC.Properties.Resources.Volume_Wrapper_Overflow, VSC.Properties.Settings.Default.volume_wrapper_buffer));
                error = true;
            }
            else if (newSize < minSize)
            {
                errorProvider.SetError(sizeComboBox, VSC.Properties.Resources.Validation_Size_Must_Be_Minimum);
                error = true;
            }
            else if (newSize > maxSize)
            {
                // The unit name for the message comes from the details panel's helper, indexed
                // like this combo.
                String denomination = StorageRepositoryDetailsPanel.GetSizeStringFromIndex(sizeComboBox.SelectedIndex);
                errorProvider.SetError(sizeComboBox, String.Format(VSC.Properties.Resources.Validation_Size_Must_Be_Maximum, maxSize, denomination));
                error = true;
            }

            return !error;
        }

        /// <summary>
        /// Converts the entered size to bytes, optionally snapshots the backing volume, then calls
        /// the resize cmdlet and reports its errors.
        /// </summary>
        private void resizeStorageRepository()
        {
            long resizedValue = -1;

            String denomination;

            switch (newSizeType)
            {
                case SizeUnits.MB:
                    resizedValue = (long)(AlbeZo.Sizes.Convert(newSize, AlbeZo.Size.MEGABYTE, AlbeZo.Size.BYTE));
                    denomination = "MB";
                    break;
                case SizeUnits.TB:
                    resizedValue = (long)(AlbeZo.Sizes.Convert(newSize, AlbeZo.Size.TERABYTE, AlbeZo.Size.BYTE));
                    denomination = "TB";
                    break;
                case SizeUnits.GB:
                default:
                    resizedValue = (long)(AlbeZo.Sizes.Convert(newSize, AlbeZo.Size.GIGABYTE, AlbeZo.Size.BYTE));
                    denomination = "GB";
                    break;
            }

            // For NFS the SR's own volume is snapshotted, for LVM the volume holding the LUN; the
            // snapshot name ends in DateTime.Now.Ticks, so each run gets a distinct name.
            if (VSC.Properties.Settings.Default.snapshot_before_resize)
            {
                if ("nfs".Equals(sr.type))
                {
                    controllerManager.CreateSnapshot(dataController, volume.Name, "IBM".ToLower() + "_vscx" + DateTime.Now.Ticks);
                }
                else if ("lvmoiscsi".Equals(sr.type) || "lvmohba".Equals(sr.type))
                {
                    controllerManager.CreateSnapshot(dataController, lun.VolumeName, "IBM".ToLower() + "_vscx" + DateTime.Now.Ticks);
                }
            }


            // Disposed in the finally block whether or not the invocation throws.
            PowerShell powerShellInstance = PowerShell.Create();
            try
            {
                // Uses the program's shared runspace.
                powerShellInstance.Runspace = Program.RUN_SPACE;

                powerShellInstance.AddCommand("Set-VscxStorageRepositorySize");
                powerShellInstance.AddParameter("Name", storageRepositoryName);
                powerShellInstance.AddParameter("NewSize", resizedValue);
                powerShellInstance.AddParameter("Controller", dataController.ConnectionInfo.PSObject);
                powerShellInstance.AddParameter("XenSession", session);

                log.Debug("Set-VscxStorageRepositorySize");
                log.Debug("Name: " + storageRepositoryName);
                log.Debug("NewSize: " + resizedValue);
                log.Debug("Controller: " + dataController.ConnectionInfo.PSObject);
                log.Debug("XenSession: " + session);

                // Add Master Host args
                if ("lvmoiscsi".Equals(sr.type) || "lvmohba".Equals(sr.type))
                {
                    // Preferences are passed only when the resize-container checkbox is checked.
                    if (resizeBufferCheckbox.Checked)
                    {
                        powerShellInstance.AddParameter("Preferences", VSC.View.Preferences.getUserPreferences());
                    }

                    powerShellInstance.AddParameter("MasterHostAddress", masterHost.Address);

                    // PSCredential takes the password as a SecureString, so it is copied in one
                    // character at a time.
                    System.Security.SecureString password = new System.Security.SecureString();
                    masterHost.Password.ToList().ForEach(c => password.AppendChar(c));
                    PSCredential creds = new PSCredential(masterHost.Username, password);
                    powerShellInstance.AddParameter("MasterHostCredential", creds);

                    if (resizeBufferCheckbox.Checked)
                    {
                        log.Debug("VolumeWrapperBuffer: " + Sizes.Convert(VSC.Properties.Settings.Default.volume_wrapper_buffer, AlbeZo.Size.GIGABYTE, AlbeZo.Size.BYTE));
                    }

                    log.Debug("MasterHostAddress: " + masterHost.Address);
                    log.Debug("MasterHostUser: " + masterHost.Username);
                    log.Debug("MasterHostPassword: ********");
                }

                log.InfoFormat("Resizing storage repository {0} to {1} {2}", storageRepositoryName, newSize, denomination);

                WizardPowerShellInvoker.WizardPowerShellResult result = WizardPowerShellInvoker.Invoke(powerShellInstance);
                // A positive count means an error matched the 1117 text; it is only logged.
                if (result.IgnoreError(VSC.Properties.Resources.ERR1117) > 0)
                {
                    log.Debug("Ignoring error 1117 \"" + VSC.Properties.Resources.ERR1117 + "\"");
                }
                if (result.HadErrors())
                {
                    // Without an error code the generic 1116 message is shown with each exception
                    // logged; with a code, the message box title carries that code.
                    int? errorCode = result.GetErrorCode();

                    if (errorCode == null)
                    {
                        String msg = VSC.Properties.Resources.ERR1116 + "\n";

                        log.Error("Error in pipeline from resize");
                        foreach (WizardPowerShellInvoker.WizardPowerShellError e in result.Errors)
                        {
                            Exception ex = e.Exception;
                            log.Error(" ", ex);
                        }

                        msg += "\n" + GetUserErrorMessage(result);

                        System.Windows.Forms.MessageBox.Show(msg, VSC.Properties.Resources.Error + " 1116", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    }
                    else
                    {
                        String error = result.GetErrorMessage();
                        System.Windows.Forms.MessageBox.Show(error, VSC.Properties.Resources.Error + " " +  errorCode, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    log.InfoFormat("Successfully resized storage repository {0} to {1} {2}", storageRepositoryName, newSize, denomination);
                }
                // The volume entry is refreshed after every attempt, successful or not, keyed by
                // controller id and repository name.
                Program.CONTROLLER_MANAGER.UpdateVolume(dataController.Id, storageRepositoryName, false);

            }
            finally
            {
                if (powerShellInstance != null)
                {
                    powerShellInstance.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the XenHost that is the master or null if not found with host credentials.
        /// </summary>
        /// <returns></returns>
        private XenHost getMasterXenHost()
        {
            // Returns the first master host that lists this SR and has both a username and a
            // password; a master without stored credentials yields null.
            foreach (XenHost xenHost in HostUtil.GetXenHosts(session).Values)
            {
                if (xenHost.Master)
                {
                    foreach (StorageRepository storageRepository in xenHost.StorageRepositories)
                    {
                        if (storageRepository.Uuid.Equals(uuid))
                        {
                            if (xenHost.Username != null && xenHost.Password != null)
                            {
                                return xenHost;
                            }
                        }
                    }
                }
            }

            return null;
        }

        private void resizeBufferCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            // The checkbox changes which limit getMaxSize uses but keeps the typed size, hence
            // false.
            refreshValues(false);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Configuration;
using VSC.Wizard.Common;
using VSC.Properties;
using AlbeZo;
using AlbeZo.data;
using IBM.NAS.Utils;

namespace VSC.View
{
    public partial class Preferences : Form
    {

        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(Preferences));

        /// <summary>
        /// Keys are settings names and values are the raw cell text. A non-empty list means there
        /// are unsaved edits.
        /// </summary>
        private readonly IDictionary<string, string> modifiedProperties = new Dictionary<string, string>();
        private readonly IDictionary<string, string> beautifiedPrefs = new Dictionary<string, string>();
        /// <summary>
        /// These names must match the column Name values set in the designer file.
        /// </summary>
        private string propName = "PropertyName";
        private string propValue = "PropertyValue";
        private string propDesc = "PropertyDescription";
        /// <summary>
        /// Setting cell values while the grid is filled raises CellValueChanged. This flag makes
        /// dirtyGrid ignore those events so loading does not mark the window as changed.
        /// </summary>
        private bool loading = true;
        private int cmdletTimeout = Settings.Default.ps_ontapi_timeout;

        public Preferences()
        {
            InitializeComponent();
            // Mono gives the grid its BindingContext at the first edit of a combo cell and commits the still
            // empty editor into that cell; given here, the True/False and on/off cells keep their values.
            preferencesGrid.BindingContext = BindingContext;
            Icon = IBM.NAS.Utils.IBMResources.Icon;

            banner.Image = IBM.NAS.Utils.IBMResources.NarrowBanner;
            restoreDefaultsButton.Image = IBM.NAS.Utils.IBMResources.Restore;
            saveButton.Image = IBM.NAS.Utils.IBMResources.Save;

            loadPreferences();

            //disable the save button until the first save occurs so it is always on the screen during loading
            saveButton.Enabled = false;
            saveButton.ToolTipText = VSC.Properties.Resources.Save_Button_Tool_Tip;
            this.Text = VSC.Properties.Resources.Preferences_Window_Title;

            //this adds the prompt to save changes on close
            this.Closing += new System.ComponentModel.CancelEventHandler(saveSettingsOnClose);

            components = new System.ComponentModel.Container();

            //Invalid default settings should not be highlighted.
            preferencesGrid.ClearSelection();
        }

        /// <summary>
        /// populates the DataGridView with all user preferences
        /// </summary>
        private void loadPreferences()
        {
            this.loading = true;
            // Hashtable enumeration order is unspecified, which is why the grid is sorted
            // afterwards.
            Hashtable PreferencesTable = getUserPreferences();

            //Clear the grid
            preferencesGrid.Rows.Clear();

            int i = 0;
            DataGridViewRow row;
            foreach (string prefName in PreferencesTable.Keys)
            {
                preferencesGrid.Rows.Add();
                // This relies on rows being appended in order. Sorting happens only after the
                // loop.
                row = preferencesGrid.Rows[i++];

                //record the beautified key to propertyName mapping for future saving purposes
                beautifiedPrefs[Resources.ResourceManager.GetString(prefName + "_key")] = prefName;

                // The True/False items match Boolean.TrueString and Boolean.FalseString, so save()
                // can pass the chosen value to Boolean.Parse.
                if (Settings.Default[prefName] is bool)
                {
                    DataGridViewComboBoxCell dgCellCBox = new DataGridViewComboBoxCell();
                    dgCellCBox.FlatStyle = FlatStyle.Popup;
                    dgCellCBox.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
                    dgCellCBox.Items.Add(Boolean.TrueString);
                    dgCellCBox.Items.Add(Boolean.FalseString);
                    row.Cells[propValue] = dgCellCBox;
                    dgCellCBox.Value = PreferencesTable[prefName].ToString();
                }
                else if (PreferencesTable[prefName].ToString().Equals(Resources.On) ||
                         PreferencesTable[prefName].ToString().Equals(Resources.Off))
                {
                    DataGridViewComboBoxCell dgCellCBox = new DataGridViewComboBoxCell();
                    dgCellCBox.FlatStyle = FlatStyle.Popup;
                    dgCellCBox.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
                    dgCellCBox.Items.Add(Resources.On);
                    dgCellCBox.Items.Add(Resources.Off);
                    row.Cells[propValue] = dgCellCBox;
                    dgCellCBox.Value = PreferencesTable[prefName].ToString();
                }
                else
                {
                    //create a string cell
                    row.Cells[propValue].Value = PreferencesTable[prefName].ToString();
                }

                row.Cells[propName].Value = Resources.ResourceManager.GetString(prefName + "_key");
                row.Cells[propDesc].Value = Resources.ResourceManager.GetString(prefName);
            }

            // Sorting reorders the rows, so a row's index no longer matches the order in which
            // rows were added. dirtyGrid therefore finds the setting through the name cell, not
            // the row index.
            this.preferencesGrid.Sort(this.preferencesGrid.Columns[propName], ListSortDirection.Ascending);
            this.loading = false;
        }

        /// <summary>
        /// Gets the user preferences from the settings stored in appData.
        /// This method does not provide a way to get preferences from cli or gui frontend and therefore
        /// this should only be used within the plugin.
        /// </summary>
        /// <return>the hashtable of user preferences</return>
        public static Hashtable getUserPreferences()
        {
            Hashtable PreferencesTable = new Hashtable();

            foreach (SettingsProperty prop in Settings.Default.Properties)
            {
                // These settings are not shown or edited here. restoreDefaults sets
                // upgrade_settings directly.
                if (!prop.Name.Equals("upgrade_settings") && !prop.Name.Equals("max_lvm_storage_repository_size"))
                {
                    if (prop.Name.Equals("volume_wrapper_buffer"))
                    {
                        // get a long number, a standard setting cannot handle this
                        PreferencesTable.Add(prop.Name, Int64.Parse(Settings.Default[prop.Name].ToString()));
                    }
                    else
                    {
                        PreferencesTable.Add(prop.Name, Settings.Default[prop.Name]);
                    }
                }
            }

            return PreferencesTable;
        }

        /// <summary>
        /// Convert the preferences hashtable to a pretty string.
        /// </summary>
        /// <param name="prefs"></param>
        /// <returns>string to print nicely</returns>
        public static string getPrettyString(Hashtable prefs)
        {
            string preferences = "";
            foreach (string key in prefs.Keys)
            {
                preferences += key + ": " + prefs[key] + "\n";
            }
            return preferences;
        }

        /// <summary>
        /// retrieves the volume options among the preferences
        /// </summary>
        /// <returns>A hashtable of preferences</returns>
        public static Hashtable getVolumePreferences()
        {
            Hashtable PreferencesTable = new Hashtable();

            //from the defaults file
            PreferencesTable.Add("fractional_reserve", Settings.Default["fractional_reserve"]);
            PreferencesTable.Add("minra", Settings.Default["minra"]);
            PreferencesTable.Add("no_atime_update", Settings.Default["no_atime_update"]);
            PreferencesTable.Add("nosnap", Settings.Default["nosnap"]);

            return PreferencesTable;
        }

        /// <summary>
        /// Adds the property to the modified list and sets the new tab header to have an '*'
        /// </summary>
        private void dirtyGrid(object sender, DataGridViewCellEventArgs e)
        {
            // A negative row index means the header row.
            if (e.RowIndex < 0 || loading)
            {
                return;
            }

            //map the propname from beautified back to its settings file value ("volume_snap_reserve")
            string rowName = beautifiedPrefs[preferencesGrid.Rows[e.RowIndex].Cells[propName].Value.ToString()];
            
            //store value
            object value = preferencesGrid.Rows[e.RowIndex].Cells[propValue].Value;
            // An empty cell is stored as "". This fails the non-empty check for strings and the
            // integer checks for ints.
            modifiedProperties[rowName] = value != null ? value.ToString() : "";

            // validate value
            if (!isFieldValid(rowName))
            {
                // These messages must match the ranges in isFieldValid. Bool settings have no
                // branch because they are always valid.
                if (Settings.Default[rowName] is int)
                {
                    // if int tell them what range is accepted
                    if (rowName == "volume_snap_reserve" || rowName == "fractional_reserve")
                    {
                        preferencesGrid.Rows[e.RowIndex].Cells[propValue].ErrorText = Resources.ERR1126;
                    }
                    // bigger than 0
                    else if (rowName == "volume_wrapper_buffer" || rowName == "volume_wrapper_autogrow_increment")
                    {
                        preferencesGrid.Rows[e.RowIndex].Cells[propValue].ErrorText = Resources.ERR1140;
                    }
                    // bigger than 1
                    else if (rowName == "volume_wrapper_autogrow_max_multiplier")
                    {
                        preferencesGrid.Rows[e.RowIndex].Cells[propValue].ErrorText = Resources.ERR1141;
                    }
                    // bigger than -1
                    else 
                    {
                        preferencesGrid.Rows[e.RowIndex].Cells[propValue].ErrorText = Resources.ERR1122;
                    }
                }
                else if (Settings.Default[rowName] is string)
                {
                    preferencesGrid.Rows[e.RowIndex].Cells[propValue].ErrorText = Resources.ERR1121;
                }
            }
            else
            {
                preferencesGrid.Rows[e.RowIndex].Cells[propValue].ErrorText = "";
            }

            this.Text = VSC.Properties.Resources.Preferences_Window_Title + "*";
            // Save stays disabled while any modified entry is invalid, even if this one is valid.
            saveButton.Enabled = isGridDataValid();
        }

        /// <summary>
        /// Checks to see if the field is valid
        /// </summary>
        /// <param name="key"> the row name</param>
        /// <returns>T or F</returns>
        private bool isFieldValid(string key)
        {
            bool valid = false;

            // A key that was not modified is reported as invalid. Callers pass only modified keys.
            if (modifiedProperties.ContainsKey(key))
            {
                if (Settings.Default[key] is int)
                {
                    if (key == "volume_snap_reserve" || key == "fractional_reserve")
                    {
                        // between 0 and 100
                        valid = Validators.IsIntInRange(modifiedProperties[key], 0, 100);
                    }
                    else if (key == "volume_wrapper_buffer" || key == "volume_wrapper_autogrow_increment")
                    {
                        //bigger than 0
                        valid = Validators.IsIntAtLeast(modifiedProperties[key], 1);
                    }
                    else if (key == "volume_wrapper_autogrow_max_multiplier")
                    {
                        // bigger than 1
                        valid = Validators.IsIntAtLeast(modifiedProperties[key], 2);
                    }
                    else
                    {
                        //bigger than -1
                        valid = Validators.IsIntAtLeast(modifiedProperties[key], 0);
                    }
                }
                else if (Settings.Default[key] is string)
                {
                    //not empty or null
                    valid = !Validators.IsNullOrEmpty(modifiedProperties[key]);
                }
                else //must be bool
                {
                    valid = true;
                }
            }

            return valid;
        }

        /// <summary>
        /// see if the entire grid data is valid
        /// </summary>
        /// <returns>T if it is</returns>
        private bool isGridDataValid()
        {
            IEnumerator list = modifiedProperties.Keys.GetEnumerator();
            bool valid = true;
            // The loop stops at the first invalid entry.
            while (list.MoveNext() && valid != false)
            {
                valid = isFieldValid((string)list.Current);
            }
            return valid;
        }

        /// <summary>
        /// The save button save the Settings in to the application constainer to be 
        /// saved for subsequent sessions of VSC
        /// </summary>
        private void saveButton_Click(object sender, EventArgs e)
        {
            save();
        }

        /// <summary>
        /// stores modified settings
        /// </summary>
        private void save()
        {
            //Stores values to settings file
            IEnumerator list = modifiedProperties.Keys.GetEnumerator();
            // int.Parse and Boolean.Parse throw on bad text. Every save path except
            // restoreDefaults checks isGridDataValid first, and restoreDefaults writes only stored
            // default values.
            while (list.MoveNext())
            {
                string setting = (string)list.Current;                

                // Settings of any type other than bool, int or string are not written back.
                if (Settings.Default[setting] is bool)
                {
                    Settings.Default[setting] = Boolean.Parse(modifiedProperties[setting]);
                }
                else if (Settings.Default[setting] is int)
                {
                    Settings.Default[setting] = int.Parse(modifiedProperties[setting]);
                }
                else if (Settings.Default[setting] is string)
                {
                    Settings.Default[setting] = modifiedProperties[setting];
                }
            }
            Settings.Default.Save();
            
            //Update the information on the page
            this.Text = VSC.Properties.Resources.Preferences_Window_Title;
            // Clearing the list means closing the window no longer prompts, and a later save
            // writes nothing.
            modifiedProperties.Clear();
            saveButton.Enabled = false;
        }

        /// <summary>
        /// Restores all settings in the VSC.Settings.Default file to their defaults,
        /// and saves the settings to the appropriate file.
        /// </summary>
        private void restoreDefaults()
        {
            if (MessageBox.Show(VSC.Properties.Resources.Restore_Preferences_Defaults,
                VSC.Properties.Resources.Confirm, MessageBoxButtons.YesNo, MessageBoxIcon.Question).Equals(DialogResult.Yes))
            {
                Settings.Default.Reset();
                Hashtable defaultSettings = getUserPreferences();
                modifiedProperties.Clear();
                foreach (string setting in defaultSettings.Keys)
                {
                    // Every listed setting is marked as modified, so save() writes the whole
                    // default set and not only the edited entries.
                    modifiedProperties[setting] = defaultSettings[setting].ToString();
                }
                //this is to ensure that the defaults values are not overwritten next load
                Settings.Default.upgrade_settings = false;
                save();
                // Reloading runs with the loading flag set, so the refreshed rows are not marked
                // as changed.
                loadPreferences();
            }
        }

        /// <summary>
        /// prompts the user to save changes if some have been made before closing
        /// if the changes are not saved, then they are dropped everywhere in VSC
        /// </summary>
        private void saveSettingsOnClose(object sender, CancelEventArgs e)
        {
            if (0 != modifiedProperties.Count)
            {
                DialogResult action = MessageBox.Show(Resources.Preferences_Changed_Question,
                    Resources.Save_Preferences, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                // Answering Yes while the grid is invalid does not save. The close is cancelled so
                // the edits are kept.
                if (action == DialogResult.Yes && isGridDataValid())
                {
                    save();
                }
                else if (action == DialogResult.Cancel || action == DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
            }
            // This runs after a successful Yes, after No, or when there were no edits, but never
            // when the close is cancelled. The timeout changes only if it was saved earlier in this
            // session.
            updateControllerTimeout();
        }

        /// <summary>
        /// called when they hit the 'Restore Defaults' button on the screen
        /// </summary>
        private void restoreDefaultsButton_Click(object sender, EventArgs e)
        {
            restoreDefaults();
        }

        /// <summary>
        /// does the event handling for ctrl-s keypress event (save file)
        /// </summary>
        private void preferencesGrid_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyData must equal Ctrl+S exactly. Any extra modifier such as Shift does not match.
            if (e.KeyData == (Keys.S | Keys.Control) && isGridDataValid())
            {
                save();
            }
        }

        /// <summary>
        /// called when the user has put focus in a cell, needs to go into edit mode right away
        /// </summary>
        private void preferencesGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // With FullRowSelect, a click selects the whole row. Focus then moves to the value
            // cell whichever column was clicked, and BeginEdit(true) selects its text.
            if (e.RowIndex >= 0)
            {
                DataGridViewCell NextCell = preferencesGrid.Rows[e.RowIndex].Cells[propValue];
                preferencesGrid.CurrentCell = NextCell;
                preferencesGrid.BeginEdit(true);
            }
        }

        /// <summary>
        /// this function dynamically sets the ps_ontapi_timeout if it was changed through the GUI
        /// </summary>
        private void updateControllerTimeout()
        {
            // cmdletTimeout holds the value from when the window opened. Controllers are updated
            // only if the saved setting now differs from it.
            if (this.cmdletTimeout != Settings.Default.ps_ontapi_timeout)
            {
                // The old value is converted to milliseconds only so the log line below shows both
                // values in the same unit.
                this.cmdletTimeout = this.cmdletTimeout * 1000; //convert to ms
                ControllerManager controllerManager = VSC.Program.CONTROLLER_MANAGER;
                ICollection<ElsatraController> controllers = controllerManager.GetControllers();
                int newValue = Settings.Default.ps_ontapi_timeout * 1000; //convert to ms

                object basicElsatraCmdlet;

                foreach (ElsatraController controller in controllers)
                {
                    basicElsatraCmdlet = controller.ConnectionInfo.PSObject;
                    // PSObject is typed as object here, so TimeoutMsec is set through reflection.
                    // If that type has no such property, GetProperty returns null and this line
                    // throws.
                    basicElsatraCmdlet.GetType().GetProperty("TimeoutMsec").SetValue(basicElsatraCmdlet, newValue, null);
                    log.DebugFormat("Setting cmdlet timeout on {0} from {1} to {2}", controller.Name, cmdletTimeout.ToString(), newValue.ToString());
                }
            }
        }
    }
}

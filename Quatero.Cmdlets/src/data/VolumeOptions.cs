/*
 * Turns a user-supplied hashtable into a fixed list of four ONTAP volume options. These are
 * nosnap, no_atime_update, minra and fractional_reserve, in that order, each with a validated or
 * default value. Keys other than these four are logged and otherwise ignored. The result can be
 * rendered as text for logging or turned back into a hashtable keyed by option name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DataONTAP.PowerShell.SDK;
using log4net;

namespace Quatero.Cmdlets.data {
    /// <summary>
    /// Volume options are any options that can be set on a storage system volume using the
    /// <see cref="https://now.netapp.com/NOW/knowledge/docs/ontap/rel7311/html/ontap/cmdref/man1/na_vol.1.html">vol command.</see>
    /// </summary>
    internal class VolumeOptions {
        /// <summary>
        /// Each of the volume options are a name-value pair.
        /// </summary>
        internal class VolumeOption {
            /// <summary>
            /// Name and Value are set once in the constructor and cannot change afterwards.
            /// </summary>
            public string Name {
                get;
                private set;
            }

            public string Value {
                get;
                private set;
            }

            internal VolumeOption(string name, string value) {
                this.Name = name;
                this.Value = value;
            }
        }

        /// <summary>
        /// VolumeOptions encapsulate the names and values of name-value pairs as defined in the class
        /// documentation.
        /// </summary>
        internal VolumeOptions(Hashtable volumeOptions) {
            // A null table and a non-null one both yield exactly four entries, one per known
            // option.
            Options = new List<VolumeOption>();
            
            // With no table at all, every option gets its default. These defaults match the
            // fallbacks used below for missing or invalid entries.
            if (volumeOptions == null) {
                logger.Debug("No volume options specified, taking defaults");
                Options.Add(new VolumeOption("nosnap", "on"));
                Options.Add(new VolumeOption("no_atime_update", "on"));
                Options.Add(new VolumeOption("minra", "off"));
                Options.Add(new VolumeOption("fractional_reserve", "0"));
            } else {
                logger.Debug("Received the following hashtable as input to volume options");
                foreach (string key in volumeOptions.Keys) {
                    logger.DebugFormat("  {0} : {1}", key, volumeOptions[key]);
                }
                
                // On/off options accept "on" or "off" in any letter case and store them
                // lower-cased. Any other value, including null, falls back to the default. For
                // example, "OFF" becomes "off" and "maybe" becomes "on".
                if (volumeOptions.ContainsKey("nosnap")) {
                    // The cast requires the stored value to be a string. A value of another type
                    // throws InvalidCastException here.
                    var value = (string) volumeOptions["nosnap"];
                    if ("off".Equals(value, StringComparison.OrdinalIgnoreCase) || "on".Equals(value, StringComparison.OrdinalIgnoreCase)) {
                        Options.Add(new VolumeOption("nosnap", value.ToLowerInvariant()));
                    } else {
                        Options.Add(new VolumeOption("nosnap", "on"));
                    }
                } else {
                    Options.Add(new VolumeOption("nosnap", "on"));
                }
                
                if (volumeOptions.ContainsKey("no_atime_update")) {
                    var value = (string) volumeOptions["no_atime_update"];
                    if ("off".Equals(value, StringComparison.OrdinalIgnoreCase) || "on".Equals(value, StringComparison.OrdinalIgnoreCase)) {
                        Options.Add(new VolumeOption("no_atime_update", value.ToLowerInvariant()));
                    } else {
                        Options.Add(new VolumeOption("no_atime_update", "on"));
                    }
                } else {
                    Options.Add(new VolumeOption("no_atime_update", "on"));
                }
                
                // Unlike the two options above, minra falls back to "off" rather than "on".
                if (volumeOptions.ContainsKey("minra")) {
                    var value = (string) volumeOptions["minra"];
                    if ("off".Equals(value, StringComparison.OrdinalIgnoreCase) || "on".Equals(value, StringComparison.OrdinalIgnoreCase)) {
                        Options.Add(new VolumeOption("minra", value.ToLowerInvariant()));
                    } else {
                        Options.Add(new VolumeOption("minra", "off"));
                    }
                } else {
                    Options.Add(new VolumeOption("minra", "off"));
                }
                
                if (volumeOptions.ContainsKey("fractional_reserve")) {
                    // The value may be a number or text, so it is read as object and converted.
                    var input = volumeOptions["fractional_reserve"];
                    var value = 0;
                    // Text that is not a number, such as "abc", raises FormatException. That is
                    // swallowed and the value stays 0. A null value converts to 0 without an
                    // exception.
                    try {
                        value = Convert.ToInt32(input);
                    } catch(FormatException) {}
                    // Only 0 to 100 inclusive is kept. For example, 150 is replaced by "0", while
                    // "40" is stored as "40".
                    if (value >= 0 && value <= 100) {
                        Options.Add(new VolumeOption("fractional_reserve", value.ToString()));
                    } else {
                        Options.Add(new VolumeOption("fractional_reserve", "0"));
                    }
                } else {
                    Options.Add(new VolumeOption("fractional_reserve", "0"));
                }
            }

            // The list is rendered here for the debug log, after all four entries exist.
            logger.Debug("Built the following volume options to use: " + ToString());
        }
        
        /// <summary>
        /// A set of volume options is a list of name-value pairs that are used to set volume options on the
        /// storage controller.
        /// </summary>
        public List<VolumeOption> Options { get; private set; }

        public override string ToString() {
            var sb = new StringBuilder();
            sb.Append("Volume Options[");
            foreach (var vo in Options) {
                // Each pair is followed by a comma, so the text ends with a trailing comma before
                // the closing bracket, e.g. "Volume Options[  nosnap=on,  minra=off,]".
                sb.Append(string.Format("  {0}={1},", vo.Name, vo.Value));
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Hashtable.Add would throw on a repeated name. The constructor adds each option name
        /// once, so the conversion succeeds as long as Options is not modified elsewhere.
        /// </summary>
        internal Hashtable ToHashtable() {
            var ht = new Hashtable();
            foreach(var vo in Options) {
                ht.Add(vo.Name, vo.Value);
            }
            return ht;
        }

        /// <summary>
        /// One logger is shared by all VolumeOptions instances.
        /// </summary>
        private static ILog logger = CmdletsLogManager.GetLogger(typeof(VolumeOptions));
    }
}

/*
 * Gives typed, read-only access to the strings in the SevenModeRoles resource. Each property looks
 * up its own key through one lazily created, shared ResourceManager, using the culture held in
 * Culture. There are four tasks: create clones, create storage, destroy storage and modify
 * storage. Each task has a plain list and a list with the 82 suffix, which, per the class summary,
 * applies from ONTAPI 1.20 on. Each string holds one capability name per line.
 */
namespace VSC.Wizard.Controller {
    using System;
    
    
    /// <summary>
    ///   The 7-mode capabilities (ONTAPI names) a user needs for each task; the "82" lists apply from ONTAPI 1.20 on.
    ///   Each string holds one name per line (SevenModeRoles.resx).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class SevenModeRoles {
        
        /// <summary>
        /// Created on the first read of ResourceManager and reused for all later lookups.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null until Culture is set; a null culture makes lookups use the current UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// Every member is static, so no instance is needed.
        /// </summary>
        internal SevenModeRoles() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The manager is only built when a string is first requested.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // This base name must equal the embedded resource's qualified name, or every
                    // lookup throws MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VSC.Wizard.Controller.SevenModeRoles", typeof(SevenModeRoles).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            // The assigned culture applies to every property read after it.
            set {
                resourceCulture = value;
            }
        }
        
        internal static string CreateClones {
            get {
                // Returns null if the key is absent; a caller choosing between this and
                // CreateClones82 picks by ONTAPI version.
                return ResourceManager.GetString("CreateClones", resourceCulture);
            }
        }
        
        /// <summary>
        /// This list is the one that applies from ONTAPI 1.20 on, per the class summary.
        /// </summary>
        internal static string CreateClones82 {
            get {
                return ResourceManager.GetString("CreateClones82", resourceCulture);
            }
        }
        
        internal static string CreateStorage {
            get {
                return ResourceManager.GetString("CreateStorage", resourceCulture);
            }
        }
        
        internal static string CreateStorage82 {
            get {
                return ResourceManager.GetString("CreateStorage82", resourceCulture);
            }
        }
        
        internal static string DestroyStorage {
            get {
                return ResourceManager.GetString("DestroyStorage", resourceCulture);
            }
        }
        
        internal static string DestroyStorage82 {
            get {
                return ResourceManager.GetString("DestroyStorage82", resourceCulture);
            }
        }
        
        internal static string ModifyStorage {
            get {
                return ResourceManager.GetString("ModifyStorage", resourceCulture);
            }
        }
        
        internal static string ModifyStorage82 {
            get {
                return ResourceManager.GetString("ModifyStorage82", resourceCulture);
            }
        }
    }
}

/*
 * Gives typed, read-only access to the strings in the ClusterModeRoles resource. Each property
 * looks up its own key through one shared ResourceManager that is created on first use. The lookup
 * uses the culture held in Culture. Per the class summary, each string lists one command directory
 * per line; create-clones and create-storage have read-only and read-write lists, while
 * destroy-storage and modify-storage have only a read-write list.
 */
namespace VSC.Wizard.Controller {
    using System;
    
    
    /// <summary>
    ///   The cluster command directories a role needs for each task, at read-only or read-write level.
    ///   Each string holds one name per line (ClusterModeRoles.resx).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ClusterModeRoles {
        
        /// <summary>
        /// Stays null until the ResourceManager getter first runs; after that the same instance
        /// serves every lookup.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null until Culture is set, and ResourceManager lookups with a null culture use the
        /// current UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// All members are static, so no instance is needed.
        /// </summary>
        internal ClusterModeRoles() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Lazy creation means the manifest resource is only located when a string is first
                // read.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The name must match the embedded resource's qualified name. If the resource
                    // or namespace is renamed, lookups throw MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VSC.Wizard.Controller.ClusterModeRoles", typeof(ClusterModeRoles).Assembly);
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
            // Setting Culture changes the lookup culture for every later property read, not for
            // one caller only.
            set {
                resourceCulture = value;
            }
        }
        
        internal static string CreateClonesReadOnly {
            get {
                // GetString returns null if this key is missing from the resource.
                return ResourceManager.GetString("CreateClonesReadOnly", resourceCulture);
            }
        }
        
        internal static string CreateClonesReadWrite {
            get {
                return ResourceManager.GetString("CreateClonesReadWrite", resourceCulture);
            }
        }
        
        internal static string CreateStorageReadOnly {
            get {
                return ResourceManager.GetString("CreateStorageReadOnly", resourceCulture);
            }
        }
        
        internal static string CreateStorageReadWrite {
            get {
                return ResourceManager.GetString("CreateStorageReadWrite", resourceCulture);
            }
        }
        
        /// <summary>
        /// Destroy has no read-only list.
        /// </summary>
        internal static string DestroyStorageReadWrite {
            get {
                return ResourceManager.GetString("DestroyStorageReadWrite", resourceCulture);
            }
        }
        
        internal static string ModifyStorageReadWrite {
            get {
                return ResourceManager.GetString("ModifyStorageReadWrite", resourceCulture);
            }
        }
    }
}

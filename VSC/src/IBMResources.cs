/*
 * Gives typed access to images and icons stored in the assembly's "VSC.IBMResources" resource set.
 * One ResourceManager is built on first use and shared by every property. Each property asks it
 * for one named object under the optional Culture and casts it to a Bitmap or an Icon. The empty
 * subclasses in other namespaces inherit these static members, so code in those namespaces reaches
 * the same resources without qualifying the name. Setting Culture changes which culture's
 * resources later lookups return.
 */
namespace VSC {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class for the program's images and icons (IBMResources.resx).
    ///   The forms and wizards use it unqualified from the VSC namespaces; IBM.NAS.Utils.IBMResources
    ///   and VSC.Wizard.Common.IBMImages.IBMResources below name the same resources.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class IBMResources {
        
        /// <summary>
        /// Shared by every property below; null until ResourceManager is first read, then holds the
        /// one manager built there.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null until Culture is set; it is passed to each GetObject call, where null makes the
        /// ResourceManager use the current thread's UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// Internal so the empty subclasses at the end can derive from this class; all other
        /// members are static, so an instance adds nothing.
        /// </summary>
        internal IBMResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Builds the manager only on the first read; every later read returns the stored
                // instance.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the embedded resource name in this assembly, or
                    // lookups throw MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VSC.IBMResources", typeof(IBMResources).Assembly);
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
            // Affects only lookups made after it; images already returned keep the culture they
            // were read with.
            set {
                resourceCulture = value;
            }
        }
        
        internal static global::System.Drawing.Bitmap Add {
            get {
                // GetObject returns null when the name is absent, and casting null gives null, so
                // callers can receive null. A resource of another type throws InvalidCastException
                // at the cast. Every property below follows this pattern.
                object obj = ResourceManager.GetObject("Add", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Check {
            get {
                object obj = ResourceManager.GetObject("Check", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Controller {
            get {
                object obj = ResourceManager.GetObject("Controller", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap DedupeStorage {
            get {
                object obj = ResourceManager.GetObject("DedupeStorage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Delete {
            get {
                object obj = ResourceManager.GetObject("Delete", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap DestroyStorage {
            get {
                object obj = ResourceManager.GetObject("DestroyStorage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Edit {
            get {
                object obj = ResourceManager.GetObject("Edit", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap FolderOpen {
            get {
                object obj = ResourceManager.GetObject("FolderOpen", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Cast to Icon rather than Bitmap, so the "Icon" resource must be stored as an icon.
        /// </summary>
        internal static global::System.Drawing.Icon Icon {
            get {
                object obj = ResourceManager.GetObject("Icon", resourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap NarrowBanner {
            get {
                object obj = ResourceManager.GetObject("NarrowBanner", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Refresh {
            get {
                object obj = ResourceManager.GetObject("Refresh", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ResizeStorage {
            get {
                object obj = ResourceManager.GetObject("ResizeStorage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Restore {
            get {
                object obj = ResourceManager.GetObject("Restore", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Save {
            get {
                object obj = ResourceManager.GetObject("Save", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Also an Icon, unlike Warning further down, which is cast to Bitmap.
        /// </summary>
        internal static global::System.Drawing.Icon StatusWarning {
            get {
                object obj = ResourceManager.GetObject("StatusWarning", resourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Storage {
            get {
                object obj = ResourceManager.GetObject("Storage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Warning {
            get {
                object obj = ResourceManager.GetObject("Warning", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}

namespace VSC {
    
    /// <summary>
    ///   The storage vendor's images (the role panel's status marks): the same placeholders.
    /// </summary>
    internal class GaldaLorResources : IBMResources {
    }
}

namespace IBM.NAS.Utils {
    
    /// <summary>
    /// Adds no members; statics such as Add, read through this name, are the base class's, so they
    /// read the same resource set and share its Culture.
    /// </summary>
    internal class IBMResources : VSC.IBMResources {
    }
}

namespace VSC.Wizard.Common.IBMImages {
    
    /// <summary>
    /// Like the subclass above, it lets code in this image namespace use the short name for the
    /// same resources and Culture.
    /// </summary>
    internal class IBMResources : VSC.IBMResources {
    }
}

namespace EPPlusTool.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("EPPlusTool.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string IDS_APP_NAME {
            get {
                return ResourceManager.GetString("IDS_APP_NAME", resourceCulture);
            }
        }

        public static string IDS_LANG_ID {
            get {
                return ResourceManager.GetString("IDS_LANG_ID", resourceCulture);
            }
        }

        public static string IDS_ERR_NOPRINTER {
            get {
                return ResourceManager.GetString("IDS_ERR_NOPRINTER", resourceCulture);
            }
        }

        public static string IDS_ERR_NOSELECTEDPRINTER {
            get {
                return ResourceManager.GetString("IDS_ERR_NOSELECTEDPRINTER", resourceCulture);
            }
        }

        public static string IDS_ERR_NOTPRINTED {
            get {
                return ResourceManager.GetString("IDS_ERR_NOTPRINTED", resourceCulture);
            }
        }

        public static string IDS_PRINT_LAYOUT_BORDER {
            get {
                return ResourceManager.GetString("IDS_PRINT_LAYOUT_BORDER", resourceCulture);
            }
        }

        public static string IDS_PRINT_LAYOUT_BORDERLESS {
            get {
                return ResourceManager.GetString("IDS_PRINT_LAYOUT_BORDERLESS", resourceCulture);
            }
        }

        public static string IDS_HOME {
            get {
                return ResourceManager.GetString("IDS_HOME", resourceCulture);
            }
        }

        public static string IDS_SETTINGS {
            get {
                return ResourceManager.GetString("IDS_SETTINGS", resourceCulture);
            }
        }

        public static string IDS_HELP {
            get {
                return ResourceManager.GetString("IDS_HELP", resourceCulture);
            }
        }

        public static string IDS_TAB_DROP {
            get {
                return ResourceManager.GetString("IDS_TAB_DROP", resourceCulture);
            }
        }

        public static string IDS_TAB_CLIP {
            get {
                return ResourceManager.GetString("IDS_TAB_CLIP", resourceCulture);
            }
        }

        public static string IDS_DROP_HERE {
            get {
                return ResourceManager.GetString("IDS_DROP_HERE", resourceCulture);
            }
        }

        public static string IDS_CLIP_SCREEN {
            get {
                return ResourceManager.GetString("IDS_CLIP_SCREEN", resourceCulture);
            }
        }

        public static string IDS_CAPTURE_WINDOW {
            get {
                return ResourceManager.GetString("IDS_CAPTURE_WINDOW", resourceCulture);
            }
        }

        public static string IDS_CAPTURE_SCREEN {
            get {
                return ResourceManager.GetString("IDS_CAPTURE_SCREEN", resourceCulture);
            }
        }

        public static string IDS_SETTING_PHOTO {
            get {
                return ResourceManager.GetString("IDS_SETTING_PHOTO", resourceCulture);
            }
        }

        public static string IDS_SETTING_DOC {
            get {
                return ResourceManager.GetString("IDS_SETTING_DOC", resourceCulture);
            }
        }

        public static string IDS_SETTING_CLIP {
            get {
                return ResourceManager.GetString("IDS_SETTING_CLIP", resourceCulture);
            }
        }

        public static string IDS_PRINTER {
            get {
                return ResourceManager.GetString("IDS_PRINTER", resourceCulture);
            }
        }

        public static string IDS_PAPER_SIZE {
            get {
                return ResourceManager.GetString("IDS_PAPER_SIZE", resourceCulture);
            }
        }

        public static string IDS_BORDERS {
            get {
                return ResourceManager.GetString("IDS_BORDERS", resourceCulture);
            }
        }

        public static string IDS_PAPER_SOURCE {
            get {
                return ResourceManager.GetString("IDS_PAPER_SOURCE", resourceCulture);
            }
        }

        public static string IDS_PAPER_TYPE {
            get {
                return ResourceManager.GetString("IDS_PAPER_TYPE", resourceCulture);
            }
        }

        public static string IDS_PRINT_QUALITY {
            get {
                return ResourceManager.GetString("IDS_PRINT_QUALITY", resourceCulture);
            }
        }

        public static string IDS_CLIP_EDIT_MODE {
            get {
                return ResourceManager.GetString("IDS_CLIP_EDIT_MODE", resourceCulture);
            }
        }

        public static string IDS_MISMATCH {
            get {
                return ResourceManager.GetString("IDS_MISMATCH", resourceCulture);
            }
        }

        public static string IDS_OK {
            get {
                return ResourceManager.GetString("IDS_OK", resourceCulture);
            }
        }

        public static string IDS_CANCEL {
            get {
                return ResourceManager.GetString("IDS_CANCEL", resourceCulture);
            }
        }
    }
}

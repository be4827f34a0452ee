namespace Resource_Default.Properties {
    /// <summary>
    ///   Szabályozott erőforrások osztálya, amely erőforrások helyi nyelvű karakterláncainak lekérdezésére használatos
    /// stb.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        /// <summary>
        ///   Visszaadja az osztály által használt, gyorsítótárazott ResourceManager példányt.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Resource_Default.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        /// <summary>
        /// Felülírja az aktuális szál CurrentUICulture tulajdonságát valamennyi erőforrás kereséséhez
        /// amely ezt az erősen típusos erőforrást társítja.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static byte[] _effect {
            get {
                object obj = ResourceManager.GetObject("_effect", resourceCulture);
                return ((byte[])(obj));
            }
        }

        public static byte[] _FootLibraryEffect {
            get {
                object obj = ResourceManager.GetObject("_FootLibraryEffect", resourceCulture);
                return ((byte[])(obj));
            }
        }

        public static byte[] _HandLibraryEffect {
            get {
                object obj = ResourceManager.GetObject("_HandLibraryEffect", resourceCulture);
                return ((byte[])(obj));
            }
        }

        public static byte[] Bronze {
            get {
                object obj = ResourceManager.GetObject("Bronze", resourceCulture);
                return ((byte[])(obj));
            }
        }

        public static byte[] FootPreset1 {
            get {
                object obj = ResourceManager.GetObject("FootPreset1", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] FootPreset2 {
            get {
                object obj = ResourceManager.GetObject("FootPreset2", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] FootPreset3 {
            get {
                object obj = ResourceManager.GetObject("FootPreset3", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] FootPreset4 {
            get {
                object obj = ResourceManager.GetObject("FootPreset4", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] FootPreset5 {
            get {
                object obj = ResourceManager.GetObject("FootPreset5", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] Glass {
            get {
                object obj = ResourceManager.GetObject("Glass", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] Gold {
            get {
                object obj = ResourceManager.GetObject("Gold", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] HandPreset1 {
            get {
                object obj = ResourceManager.GetObject("HandPreset1", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] HandPreset10 {
            get {
                object obj = ResourceManager.GetObject("HandPreset10", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] HandPreset11 {
            get {
                object obj = ResourceManager.GetObject("HandPreset11", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] HandPreset12 {
            get {
                object obj = ResourceManager.GetObject("HandPreset12", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] HandPreset13 {
            get {
                object obj = ResourceManager.GetObject("HandPreset13", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] HandPreset14 {
            get {
                object obj = ResourceManager.GetObject("HandPreset14", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] HandPreset15 {
            get {
                object obj = ResourceManager.GetObject("HandPreset15", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] HandPreset16 {
            get {
                object obj = ResourceManager.GetObject("HandPreset16", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] HandPreset17 {
            get {
                object obj = ResourceManager.GetObject("HandPreset17", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] HandPreset18 {
            get {
                object obj = ResourceManager.GetObject("HandPreset18", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] HandPreset2 {
            get {
                object obj = ResourceManager.GetObject("HandPreset2", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] HandPreset3 {
            get {
                object obj = ResourceManager.GetObject("HandPreset3", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] HandPreset4 {
            get {
                object obj = ResourceManager.GetObject("HandPreset4", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] HandPreset5 {
            get {
                object obj = ResourceManager.GetObject("HandPreset5", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] HandPreset6 {
            get {
                object obj = ResourceManager.GetObject("HandPreset6", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] HandPreset7 {
            get {
                object obj = ResourceManager.GetObject("HandPreset7", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] HandPreset8 {
            get {
                object obj = ResourceManager.GetObject("HandPreset8", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] HandPreset9 {
            get {
                object obj = ResourceManager.GetObject("HandPreset9", resourceCulture);
                return ((byte[])(obj));
            }
        }

        public static byte[] keySetting {
            get {
                object obj = ResourceManager.GetObject("keySetting", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] layoutSetting {
            get {
                object obj = ResourceManager.GetObject("layoutSetting", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] mat1 {
            get {
                object obj = ResourceManager.GetObject("mat1", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] mat2 {
            get {
                object obj = ResourceManager.GetObject("mat2", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] mat3 {
            get {
                object obj = ResourceManager.GetObject("mat3", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] Metal1 {
            get {
                object obj = ResourceManager.GetObject("Metal1", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] Metal2 {
            get {
                object obj = ResourceManager.GetObject("Metal2", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] Metal3 {
            get {
                object obj = ResourceManager.GetObject("Metal3", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] Metal4 {
            get {
                object obj = ResourceManager.GetObject("Metal4", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] Plastic1 {
            get {
                object obj = ResourceManager.GetObject("Plastic1", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] Plastic2 {
            get {
                object obj = ResourceManager.GetObject("Plastic2", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] Simple {
            get {
                object obj = ResourceManager.GetObject("Simple", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] Skin1 {
            get {
                object obj = ResourceManager.GetObject("Skin1", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] Skin2 {
            get {
                object obj = ResourceManager.GetObject("Skin2", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] Skin3 {
            get {
                object obj = ResourceManager.GetObject("Skin3", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] Skin4 {
            get {
                object obj = ResourceManager.GetObject("Skin4", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] Skin5 {
            get {
                object obj = ResourceManager.GetObject("Skin5", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] Skin6 {
            get {
                object obj = ResourceManager.GetObject("Skin6", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] Skin7 {
            get {
                object obj = ResourceManager.GetObject("Skin7", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] Skin8 {
            get {
                object obj = ResourceManager.GetObject("Skin8", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}

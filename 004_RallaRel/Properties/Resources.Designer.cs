namespace RallaRel.Properties {
    
    /// <summary>
    /// Strongly typed access to Properties/Resources.resx (the form images).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("RallaRel.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Drawing.Bitmap failreceipt {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("failreceipt", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap img_cdn_download {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("img_cdn_download", resourceCulture)));
            }
        }
    }
}

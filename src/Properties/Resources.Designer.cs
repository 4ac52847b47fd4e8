namespace DSTARAP.Properties {
    /// <summary>
    ///   The images of the Start and Stop labels, from Resources.resx beside this file.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("DSTARAP.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Drawing.Bitmap start_enable {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("start_enable");
            }
        }
        
        internal static global::System.Drawing.Bitmap start_disable {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("start_disable");
            }
        }
        
        internal static global::System.Drawing.Bitmap stop_enable {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("stop_enable");
            }
        }
        
        internal static global::System.Drawing.Bitmap stop_disable {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("stop_disable");
            }
        }
    }
}

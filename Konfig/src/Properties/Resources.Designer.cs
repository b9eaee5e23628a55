namespace Konfig.Properties {
    
    
    /// <summary>
    /// The icons of the tray program (Resources.resx).
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Konfig.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Icon server {
            get {
                return ((System.Drawing.Icon)(ResourceManager.GetObject("server")));
            }
        }
        
        internal static System.Drawing.Icon _16_server {
            get {
                return ((System.Drawing.Icon)(ResourceManager.GetObject("_16_server")));
            }
        }
        
        internal static System.Drawing.Icon _16_server_reddot {
            get {
                return ((System.Drawing.Icon)(ResourceManager.GetObject("_16_server_reddot")));
            }
        }
    }
}

// The part's missing resource class: strongly typed access to Properties/Resources.resx
// (the messages that Handler reads), in the form the resource designer generates.
namespace SolriVia.EventLogConfig.Properties {
    using System;
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SolriVia.EventLogConfig.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AdminRightsRestart {
            get {
                return ResourceManager.GetString("AdminRightsRestart", resourceCulture);
            }
        }
        
        internal static string ChannelAccessMissing {
            get {
                return ResourceManager.GetString("ChannelAccessMissing", resourceCulture);
            }
        }
        
        internal static string EventLogDeletedFmt {
            get {
                return ResourceManager.GetString("EventLogDeletedFmt", resourceCulture);
            }
        }
        
        internal static string EventLogNotFoundFmt {
            get {
                return ResourceManager.GetString("EventLogNotFoundFmt", resourceCulture);
            }
        }
        
        internal static string EventLogReadPermissionSet {
            get {
                return ResourceManager.GetString("EventLogReadPermissionSet", resourceCulture);
            }
        }
        
        internal static string EventSourceAssignedFmt {
            get {
                return ResourceManager.GetString("EventSourceAssignedFmt", resourceCulture);
            }
        }
        
        internal static string EventSourceDeletedFmt {
            get {
                return ResourceManager.GetString("EventSourceDeletedFmt", resourceCulture);
            }
        }
        
        internal static string EventSourceExistsFmt {
            get {
                return ResourceManager.GetString("EventSourceExistsFmt", resourceCulture);
            }
        }
        
        internal static string EventSourceNotFoundFmt {
            get {
                return ResourceManager.GetString("EventSourceNotFoundFmt", resourceCulture);
            }
        }
    }
}

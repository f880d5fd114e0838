namespace Renterix.Utils.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Renterix.Utils.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static string TwitterErrorAuthorization {
            get { return ResourceManager.GetString("TwitterErrorAuthorization"); }
        }
        
        internal static string TwitterErrorUserCancel {
            get { return ResourceManager.GetString("TwitterErrorUserCancel"); }
        }
        
        internal static string TwitterErrorResponseParameterMissing {
            get { return ResourceManager.GetString("TwitterErrorResponseParameterMissing"); }
        }
    }
}

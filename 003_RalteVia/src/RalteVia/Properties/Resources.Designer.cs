namespace RalteVia.Properties {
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
                    resourceMan = new global::System.Resources.ResourceManager("RalteVia.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Drawing.Bitmap Sign_in_with_Twitter_lighter {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("Sign_in_with_Twitter_lighter"))); }
        }
        
        internal static global::System.Drawing.Bitmap klout_16 {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("klout_16"))); }
        }
    }
}

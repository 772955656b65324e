namespace VelsaTix.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VelsaTix.Properties.Resources", typeof(Resources).Assembly);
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
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ChartTemplateIndex {
            get {
                return ResourceManager.GetString("ChartTemplateIndex", resourceCulture);
            }
        }
        
        internal static string highcharts {
            get {
                return ResourceManager.GetString("highcharts", resourceCulture);
            }
        }
        
        internal static string jquery {
            get {
                return ResourceManager.GetString("jquery", resourceCulture);
            }
        }
        
        internal static string less {
            get {
                return ResourceManager.GetString("less", resourceCulture);
            }
        }
        
        internal static byte[] PortfolioLinkTheme {
            get {
                object obj = ResourceManager.GetObject("PortfolioLinkTheme", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static string TabStyleIndex {
            get {
                return ResourceManager.GetString("TabStyleIndex", resourceCulture);
            }
        }
        
        internal static string TabStyleSelectors {
            get {
                return ResourceManager.GetString("TabStyleSelectors", resourceCulture);
            }
        }
    }
}

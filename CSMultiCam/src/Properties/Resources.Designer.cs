namespace CSMultiCam.Properties {
    using System;
    
    /// <summary>
    ///   A strongly-typed resource class for the arrow images of the image form's toggle buttons.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("CSMultiCam.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap ArrowDown {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("ArrowDown"); }
        }
        
        internal static System.Drawing.Bitmap ArrowLeft {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("ArrowLeft"); }
        }
        
        internal static System.Drawing.Bitmap ArrowRight {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("ArrowRight"); }
        }
        
        internal static System.Drawing.Bitmap ArrowUp {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("ArrowUp"); }
        }
    }
}

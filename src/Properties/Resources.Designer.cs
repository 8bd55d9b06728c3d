namespace SE2DNestingInstaller.Properties
{
    /// <summary>
    /// A strongly-typed resource class for Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("SE2DNestingInstaller.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap IsDialog_Progress
        {
            get
            {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("IsDialog_Progress")));
            }
        }
    }
}

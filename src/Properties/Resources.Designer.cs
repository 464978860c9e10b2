namespace PritaVio.Properties
{
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("PritaVio.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Icon trayicon
        {
            get
            {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("trayicon");
            }
        }
    }
}

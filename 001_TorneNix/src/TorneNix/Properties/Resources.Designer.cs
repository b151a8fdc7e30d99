namespace TorneNix.Properties
{
    /// <summary>
    /// The strongly typed access to Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("TorneNix.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The database and login of the service (XML, read by xmlRead).
        /// </summary>
        internal static string DBInfo
        {
            get { return ResourceManager.GetString("DBInfo"); }
        }
    }
}

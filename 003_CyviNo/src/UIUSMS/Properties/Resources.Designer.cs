namespace UIUSMS.Properties
{
    /// <summary>
    /// The plug-in's strings and images (Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("UIUSMS.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static string ActionCategoryCALVENIX => ResourceManager.GetString("ActionCategoryCALVENIX");

        internal static string DeploymentConfigurationText => ResourceManager.GetString("DeploymentConfigurationText");

        internal static string DeploymentConfigurationDescriptionText => ResourceManager.GetString("DeploymentConfigurationDescriptionText");

        internal static global::System.Drawing.Bitmap calvenix_plugin_banner => (global::System.Drawing.Bitmap)ResourceManager.GetObject("calvenix_plugin_banner");
    }
}

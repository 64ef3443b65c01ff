using System.Resources;

namespace osudata
{
    /// <summary>
    /// The game's embedded data resources, looked up by name.
    /// </summary>
    internal static class ResourcesStore
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                    resourceManager = new ResourceManager("osudata.ResourcesStore", typeof(ResourcesStore).Assembly);
                return resourceManager;
            }
        }
    }
}

/*
 * Reads the ValnorexPatterns string from the assembly's embedded resources through one shared
 * ResourceManager on every property read.
 */
using System.Resources;

namespace XMLBuilder.Properties
{
    internal class Resources
    {
        private static ResourceManager resourceManager = new ResourceManager("XMLBuilder.Properties.Resources", typeof(Resources).Assembly);

        internal static string ValnorexPatterns
        {
            get { return resourceManager.GetString("ValnorexPatterns"); }
        }
    }
}

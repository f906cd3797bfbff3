using System.Xml;

namespace BeldeVia
{
    /// <summary>
    /// The features the library's licence grants.
    /// </summary>
    public class License
    {
        private readonly ILibraryAccess access;

        public License(ILibraryAccess access)
        {
            this.access = access;
        }

        public bool GPUOptimization => Granted("GPUOptimization");

        /// <summary>
        /// Applies a licence update, the text of a ".vlicu" file.
        /// </summary>
        public void ApplyUpdate(string update)
        {
            access.ApplyLicenseUpdate(update);
        }

        private bool Granted(string feature)
        {
            foreach (XmlElement node in Control.Parse(access.License()).GetElementsByTagName("feature"))
            {
                if (node.GetAttribute("name") == feature)
                {
                    return node.GetAttribute("granted") == "true";
                }
            }
            return false;
        }
    }
}

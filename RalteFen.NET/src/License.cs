using System.Xml;

namespace BeldeVia
{
    /// <summary>
    /// The features the library's licence grants.
    /// </summary>
    public class License
    {
        private readonly XmlElement element;

        public License(XmlElement element)
        {
            this.element = element;
        }

        public bool GPUOptimization => Granted("GPUOptimization");

        private bool Granted(string feature)
        {
            foreach (XmlElement node in element.GetElementsByTagName("feature"))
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

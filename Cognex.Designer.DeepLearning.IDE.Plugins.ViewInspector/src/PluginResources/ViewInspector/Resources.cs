/*
 * Gives the view inspector plug-in its display texts: each property looks its key up afresh in
 * this assembly's embedded resources, in Culture.
 */
using System.Globalization;
using System.Resources;

namespace PluginResources.ViewInspector
{
    /// <summary>
    /// The view inspector's texts (Resources.resx).
    /// </summary>
    public static class Resources
    {
        public static ResourceManager ResourceManager { get; } = new ResourceManager("PluginResources.ViewInspector.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// Null means the thread's current UI culture is used.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        public static string OpenViewInspector => ResourceManager.GetString("OpenViewInspector", Culture);

        public static string ViewInspector => ResourceManager.GetString("ViewInspector", Culture);
    }
}

/*
 * Describes one detected application: its display title, recognised name and install path.
 */
namespace GarraLia.IOSystem.GroupSystem.Sage
{
    internal class SageApplication
    {
        public string Title { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
    }
}

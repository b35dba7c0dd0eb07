using System.Drawing;
using System.Reflection;

namespace Extensions
{
    // Reads the embedded images and icons by their plain file names.
    public static class Resources
    {
        public static Icon Icon(string name)
        {
            return new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream(name));
        }

        public static Image Image(string name)
        {
            return System.Drawing.Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream(name));
        }
    }
}

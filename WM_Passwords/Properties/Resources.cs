using System.Drawing;
using System.Reflection;

namespace WM_Passwords.Properties
{
    /// <summary>
    /// The tree's images, embedded from Resources/*.png. They are blank placeholders: the art is missing.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap FolderOpen16 { get { return Load("FolderOpen16.png"); } }
        internal static Bitmap FolderClosed16 { get { return Load("FolderClosed16.png"); } }
        internal static Bitmap Password16 { get { return Load("Password16.png"); } }

        private static Bitmap Load(string name)
        {
            return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(name));
        }
    }
}

//------------------------------------------------------------------------------
// Strongly typed access to the strings in Resources.resx.
//------------------------------------------------------------------------------

namespace DradaTra.Properties
{
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("DradaTra.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string SocketDisconnected
        {
            get { return ResourceManager.GetString("SocketDisconnected", Culture); }
        }

        internal static string DialInputDefaultValue
        {
            get { return ResourceManager.GetString("DialInputDefaultValue", Culture); }
        }

        internal static string DialInputDefaultText
        {
            get { return ResourceManager.GetString("DialInputDefaultText", Culture); }
        }

        internal static string CallerID
        {
            get { return ResourceManager.GetString("CallerID", Culture); }
        }

        internal static string CallerName
        {
            get { return ResourceManager.GetString("CallerName", Culture); }
        }

        internal static string Position
        {
            get { return ResourceManager.GetString("Position", Culture); }
        }

        internal static string SecondsWaiting
        {
            get { return ResourceManager.GetString("SecondsWaiting", Culture); }
        }
    }
}

// Stand-in for the MiniJSON third-party plug-in: its toJson extension methods.
using System.Collections;

namespace Boot.ThirdPartyPlugins.Json
{
    public static class MiniJsonExtensions
    {
        public static string toJson(this Hashtable obj)
        {
            return MiniJSON.jsonEncode(obj);
        }

        public static string toJson(this ArrayList obj)
        {
            return MiniJSON.jsonEncode(obj);
        }
    }
}

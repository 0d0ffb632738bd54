// Stand-in for the game's AI SDK: the text forms of numbers and flags in saved games.
using System.Globalization;

namespace com.zennedex.empire.common.util.xml {
    public static class EncodeUtil {
        public static int parseInt(string s) {
            return int.Parse(s.Trim(), CultureInfo.InvariantCulture);
        }

        public static uint parseUInt(string s) {
            return uint.Parse(s.Trim(), CultureInfo.InvariantCulture);
        }

        public static bool fromBoolString(string s) {
            return s != null && s.Trim().ToLowerInvariant() == "true";
        }

        public static string makeBoolString(bool b) {
            return b ? "true" : "false";
        }
    }
}

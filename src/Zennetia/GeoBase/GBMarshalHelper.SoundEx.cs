using System.Text;

namespace Zennetia.GeoBase
{
    internal static partial class GBMarshalHelper
    {
        private const string SoundExCodes = "01230120022455012623010202";

        /// <summary>
        /// The American Soundex code of a name: its first letter and three digits ("robert" gives "R163").
        /// </summary>
        internal static string SoundEx(string name)
        {
            var code = new StringBuilder();
            char last = '\0';
            foreach (char raw in (name ?? string.Empty).ToUpperInvariant())
            {
                if (raw < 'A' || raw > 'Z')
                    continue;
                char digit = SoundExCodes[raw - 'A'];
                if (code.Length == 0)
                    code.Append(raw);
                else if (digit != '0' && digit != last)
                    code.Append(digit);
                if (raw != 'H' && raw != 'W')
                    last = digit;
                if (code.Length == 4)
                    break;
            }
            return code.Length == 0 ? string.Empty : code.ToString().PadRight(4, '0');
        }
    }
}

// Stand-in for the prescription encoder of the maker's therapy-data library (Zentevik.Obtedex.TherapyParsing.Main),
// whose device byte formats are not published. The one form it writes: a setting is the UTF-8 line
// "Name=Value\n", the value in the invariant culture.
using System;
using System.Globalization;
using System.Text;

namespace Zentevik.Obtedex.TherapyParsing.Main
{
    /// <summary>
    /// Encodes prescription settings for devices.
    /// </summary>
    public static class DataEncodeDecode
    {
        /// <summary>The bytes of one setting as the device takes them.</summary>
        public static byte[] EncodeRxSetting(string name, object value)
        {
            return Encoding.UTF8.GetBytes(name + "=" + Convert.ToString(value, CultureInfo.InvariantCulture) + "\n");
        }
    }
}

// Stand-in for the prescription encoder of the maker's therapy-data library (Zentevik.Obtedex.TherapyParsing.Main),
// whose device byte formats are not published. The one form it writes: a setting is the UTF-8 line
// "Name=Value\n", the value in the invariant culture. A SetConfig request payload is the line
// "SETCONFIG <setting type>\n", then the setting lines (the prescription's, or "Clock=<UTC time>"), then one
// checksum byte, the sum of the bytes before it modulo 256. A SetConfig response is version bytes [1, minor] and a
// payload of text ("OK" or "ERR <reason>") followed by its checksum byte the same way. A performance-check code
// of a second-generation device starts with "V2".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Encore.MediaController.Common;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck;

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

        /// <summary>The SetConfig request payload of a setting type for the prescription: its lines and checksum byte.</summary>
        public static List<byte> EncodeRxSettingIntoUDFSetConfigPacket(IRxSettings rx, MediaControllerSettingType settingType, TransportTypes transportType)
        {
            List<byte> payload = new List<byte>(Encoding.UTF8.GetBytes("SETCONFIG " + settingType + "\n"));
            if (settingType == MediaControllerSettingType.Clock)
            {
                payload.AddRange(EncodeRxSetting("Clock", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)));
            }
            else
            {
                foreach (KeyValuePair<string, string> setting in rx.RxSettings)
                {
                    payload.AddRange(EncodeRxSetting(setting.Key, setting.Value));
                }
            }
            payload.Add(Checksum(payload));
            return payload;
        }

        /// <summary>
        /// True when the response has version 1 and its checksum byte matches; then the checksum byte is taken off the
        /// payload and the device's answer logged. A corrupt response leaves the payload and log unchanged.
        /// </summary>
        public static bool CheckUDFSetConfigResponsePacket(TransportTypes transportType, List<byte> versionArray, List<byte> responsePayload,
            ArrayList logStreamStrings, int patientId, string deviceSN)
        {
            if (versionArray == null || versionArray.Count == 0 || versionArray[0] != 1 || responsePayload == null || responsePayload.Count < 2
                || Checksum(responsePayload.Take(responsePayload.Count - 1)) != responsePayload[responsePayload.Count - 1])
            {
                return false;
            }
            responsePayload.RemoveAt(responsePayload.Count - 1);
            logStreamStrings.Add(string.Format(CultureInfo.InvariantCulture, "SetConfig response of {0} (patient {1}) by {2}: {3}",
                deviceSN, patientId, transportType, Encoding.UTF8.GetString(responsePayload.ToArray())));
            return true;
        }

        /// <summary>The device generation the codes come from.</summary>
        public static PerformanceCheckVersion GetPerformanceCheckVersion(List<PerformanceCheckCodeRaw> codes)
        {
            return codes.Any(c => c.RawCode != null && c.RawCode.StartsWith("V2")) ? PerformanceCheckVersion.Version2 : PerformanceCheckVersion.Version1;
        }

        private static byte Checksum(IEnumerable<byte> bytes)
        {
            return (byte)(bytes.Sum(b => b) % 256);
        }
    }
}

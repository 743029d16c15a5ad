/*
 * Hands downloads straight to TherapyParser. Smart-card data and UDF device logs both go through
 * ParseDownload as raw bytes, and compliance XML goes through ParseComplianceXml, with no checks
 * or conversion added here.
 */
using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyParsing.Main;

namespace Encore.BL.DataParsing
{
    /// <summary>
    /// Reads downloads through the therapy-data parser.
    /// </summary>
    public static class TherapyDataParsing
    {
        public static IDeviceDataFormat ParseSmartCardData(byte[] data)
        {
            return TherapyParser.ParseDownload(data);
        }

        public static IDeviceDataFormat ParseUDFDeviceLog(byte[] data)
        {
            return TherapyParser.ParseDownload(data);
        }

        public static IDeviceDataFormat ParseComplianceXML(XmlDocument download)
        {
            return TherapyParser.ParseComplianceXml(download);
        }
    }
}

// Stand-in for the therapy-data parser of the maker's library (Zentevik.Obtedex.TherapyParsing), whose device byte
// formats (Smart Card, UDF device log, compliance XML, performance-check codes) are not published. It reads one
// simple form instead, the same for Smart Card and UDF downloads, as UTF-8 text lines:
//   ENCORE-THERAPY 1
//   DEVICE <serial> <model> <firmware>
//   SESSION <start, UTC, yyyy-MM-ddTHH:mm> <usage minutes> <blower minutes> <average pressure> <90% pressure> <average leak> <apneas> <hypopneas>
//   WAVE <channel> <start, UTC, yyyy-MM-ddTHH:mm:ss> <seconds between samples> <sample>,<sample>,...
// and the XML form <TherapyData serial="" model="" firmware=""><Session start="" usage="" blower="" pressure=""
// p90="" leak="" apneas="" hypopneas=""/></TherapyData>. A performance-check code is "<check>-<value>-<checksum>",
// the checksum being (check * 7 + value) mod 97, with a "V2" prefix for second-generation devices.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck;

namespace Zentevik.Obtedex.TherapyParsing.Main
{
    /// <summary>
    /// Reads downloads and performance-check codes.
    /// </summary>
    public static class TherapyParser
    {
        private const string Header = "ENCORE-THERAPY 1";
        private const string TimeFormat = "yyyy-MM-ddTHH:mm";

        private class ParsedDownload : IDeviceDataFormat
        {
            public string SerialNumber { get; set; }
            public string ModelNumber { get; set; }
            public string FirmwareVersion { get; set; }
            public IList<TherapySession> Sessions { get; } = new List<TherapySession>();
            public IList<WaveformChannel> Waveforms { get; } = new List<WaveformChannel>();
            public IList<string> Errors { get; } = new List<string>();
        }

        /// <summary>Parses a Smart Card or UDF download; lines that do not read become errors.</summary>
        public static IDeviceDataFormat ParseDownload(byte[] data)
        {
            ParsedDownload download = new ParsedDownload();
            string[] lines = Encoding.UTF8.GetString(data ?? new byte[0]).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            if (lines.Length == 0 || lines[0] != Header)
            {
                download.Errors.Add("FATAL: not a therapy download");
                return download;
            }
            foreach (string line in lines.Skip(1))
            {
                string[] parts = line.Split(' ');
                try
                {
                    switch (parts[0])
                    {
                        case "DEVICE":
                            download.SerialNumber = parts[1];
                            download.ModelNumber = parts[2];
                            download.FirmwareVersion = parts[3];
                            break;
                        case "SESSION":
                            download.Sessions.Add(new TherapySession
                            {
                                Start = DateTime.ParseExact(parts[1], TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
                                UsageMinutes = int.Parse(parts[2], CultureInfo.InvariantCulture),
                                BlowerMinutes = int.Parse(parts[3], CultureInfo.InvariantCulture),
                                AveragePressure = double.Parse(parts[4], CultureInfo.InvariantCulture),
                                Pressure90 = double.Parse(parts[5], CultureInfo.InvariantCulture),
                                AverageLeak = double.Parse(parts[6], CultureInfo.InvariantCulture),
                                ApneaCount = int.Parse(parts[7], CultureInfo.InvariantCulture),
                                HypopneaCount = int.Parse(parts[8], CultureInfo.InvariantCulture)
                            });
                            break;
                        case "WAVE":
                            download.Waveforms.Add(new WaveformChannel
                            {
                                Name = parts[1],
                                Start = DateTime.ParseExact(parts[2], TimeFormat + ":ss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
                                IntervalSeconds = double.Parse(parts[3], CultureInfo.InvariantCulture),
                                Values = parts[4].Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()
                            });
                            break;
                        default:
                            download.Errors.Add("Unknown line: " + line);
                            break;
                    }
                }
                catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException)
                {
                    download.Errors.Add("Unreadable line: " + line);
                }
            }
            if (download.SerialNumber == null)
            {
                download.Errors.Add("FATAL: no device line");
            }
            return download;
        }

        public static IDeviceDataFormat ParseComplianceXml(XmlDocument document)
        {
            ParsedDownload download = new ParsedDownload();
            XmlElement root = document.DocumentElement;
            if (root == null || root.Name != "TherapyData")
            {
                download.Errors.Add("FATAL: not a therapy download");
                return download;
            }
            download.SerialNumber = root.GetAttribute("serial");
            download.ModelNumber = root.GetAttribute("model");
            download.FirmwareVersion = root.GetAttribute("firmware");
            foreach (XmlElement session in root.GetElementsByTagName("Session"))
            {
                try
                {
                    download.Sessions.Add(new TherapySession
                    {
                        Start = DateTime.Parse(session.GetAttribute("start"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
                        UsageMinutes = int.Parse(session.GetAttribute("usage"), CultureInfo.InvariantCulture),
                        BlowerMinutes = int.Parse(session.GetAttribute("blower"), CultureInfo.InvariantCulture),
                        AveragePressure = double.Parse(session.GetAttribute("pressure"), CultureInfo.InvariantCulture),
                        Pressure90 = double.Parse(session.GetAttribute("p90"), CultureInfo.InvariantCulture),
                        AverageLeak = double.Parse(session.GetAttribute("leak"), CultureInfo.InvariantCulture),
                        ApneaCount = int.Parse(session.GetAttribute("apneas"), CultureInfo.InvariantCulture),
                        HypopneaCount = int.Parse(session.GetAttribute("hypopneas"), CultureInfo.InvariantCulture)
                    });
                }
                catch (FormatException)
                {
                    download.Errors.Add("Unreadable session: " + session.OuterXml);
                }
            }
            return download;
        }

        /// <summary>Reads a performance-check code; null when its form or checksum is wrong.</summary>
        public static PerformanceCheckCodeRaw ParsePerformanceCheckCode(string code)
        {
            string[] parts = (code ?? string.Empty).Replace("V2", string.Empty).Split('-');
            int check, value, checksum;
            if (parts.Length != 3 || !int.TryParse(parts[0], out check) || !int.TryParse(parts[1], out value)
                || !int.TryParse(parts[2], out checksum) || (check * 7 + value) % 97 != checksum)
            {
                return null;
            }
            return new PerformanceCheckCodeRaw { RawCode = code, CodeNumber = check, Value = value };
        }
    }
}

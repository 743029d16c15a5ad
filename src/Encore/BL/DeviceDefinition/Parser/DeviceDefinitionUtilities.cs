using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Workflow.Activities.Rules;
using System.Xml.Linq;
using Encore.DataContainers.Prescription;

namespace Encore.BL.DeviceDefinition.Parser
{
    /// <summary>
    /// Reads the device definitions shipped in the assembly: equipmentdefinition_en.xml (per device model its
    /// category, model numbers, transport types and modes, each mode with the circuit types it runs on, its mode
    /// attributes and its prescription screen), equipmentdefinition_country.csv (per model the countries and
    /// their parameters) and equipmentdefinition_&lt;culture&gt;.csv (translations of the English values).
    /// </summary>
    public static class DeviceDefinitionUtilities
    {
        #region Fields

        private const string ResourcePrefix = "Encore.BL.DeviceDefinition.Parser.equipmentdefinition_";

        private static readonly Lazy<XElement> _definitions = new Lazy<XElement>(() => XDocument.Load(OpenResource("en.xml")).Root);

        #endregion

        #region Methods

        /// <summary>
        /// The prescription screen of a model in a circuit type, mode and comfort type (mode attribute), its
        /// presentation rules parsed against the type they run on; throws ArgumentException for an unknown model or mode.
        /// </summary>
        public static DeviceUIPrescriptionDefinition GetDeviceDefinition(Type ruleTarget, string model, string circuitType,
            string mode, string comfortType)
        {
            XElement modeElement = FindModes(model, circuitType).FirstOrDefault(m => (string)m.Attribute("name") == mode);
            if (modeElement == null)
            {
                throw new ArgumentException("Device model " + model + " has no mode " + mode + " in circuit type " + circuitType + ".");
            }

            DeviceUIPrescriptionDefinition definition = new DeviceUIPrescriptionDefinition { ModeAttribute = comfortType };
            foreach (XElement groupElement in modeElement.Elements("Group"))
            {
                DeviceDisplaySettingGroup group = new DeviceDisplaySettingGroup { Name = (string)groupElement.Attribute("name") };
                group.DisplaySettings.AddRange(groupElement.Elements("Setting").Select(s => new DeviceDisplaySetting
                {
                    Name = (string)s.Attribute("name"),
                    Units = (string)s.Attribute("units") ?? string.Empty,
                    Minimum = (decimal)s.Attribute("min"),
                    Maximum = (decimal)s.Attribute("max"),
                    Increment = (decimal)s.Attribute("increment"),
                    DefaultValue = (decimal)s.Attribute("default")
                }));
                definition.DisplaySettingsGroups.Add(group.Name, group);
            }

            RuleParser parser = new RuleParser(ruleTarget);
            foreach (XElement rule in modeElement.Elements("Rule"))
            {
                definition.DevicePresentetionRules.Rules.Add(new Rule((string)rule.Attribute("name"),
                    parser.ParseCondition((string)rule.Attribute("if")),
                    parser.ParseStatementList((string)rule.Attribute("then")),
                    parser.ParseStatementList((string)rule.Attribute("else") ?? string.Empty)));
            }
            return definition;
        }

        /// <summary>
        /// The presentation rules of a model's prescription screen, parsed against DeviceDefinitionBO, which they run on.
        /// </summary>
        public static RuleSet GetDeviceUIPresentationRules(string model, string circuitType, string mode, string comfortType)
        {
            return GetDeviceDefinition(typeof(DeviceDefinitionBO), model, circuitType, mode, comfortType).DevicePresentetionRules;
        }

        /// <summary>
        /// The modes of a model keyed by circuit type, each value the circuit type's modes separated by commas;
        /// empty for an unknown model.
        /// </summary>
        public static Dictionary<string, string> GetUnitModes(string model)
        {
            Dictionary<string, string> unitModes = new Dictionary<string, string>();
            foreach (XElement mode in FindModes(model, null))
            {
                foreach (string circuitType in Split(mode, "circuits"))
                {
                    string modes;
                    unitModes[circuitType] = unitModes.TryGetValue(circuitType, out modes)
                        ? modes + "," + (string)mode.Attribute("name")
                        : (string)mode.Attribute("name");
                }
            }
            return unitModes;
        }

        /// <summary>
        /// The modes of a model that run on the circuit type; all its modes for a circuit type it does not name (NA, Unknown, null).
        /// </summary>
        public static List<string> GetUnitModes(string model, string circuitType)
        {
            return FindModes(model, circuitType).Select(m => (string)m.Attribute("name")).ToList();
        }

        /// <summary>
        /// The circuit types a model's modes run on; empty for an unknown model.
        /// </summary>
        public static List<string> GetCircuitTypes(string model)
        {
            return FindModes(model, null).SelectMany(m => Split(m, "circuits")).Distinct().ToList();
        }

        /// <summary>
        /// The modes of the models of a device category, each once.
        /// </summary>
        public static List<string> GetCategoryModes(string deviceCategory)
        {
            return _definitions.Value.Elements("Device").Where(d => (string)d.Attribute("category") == deviceCategory)
                .SelectMany(d => d.Elements("Mode")).Select(m => (string)m.Attribute("name")).Distinct().ToList();
        }

        /// <summary>
        /// The mode attributes (e.g. C-Flex) of a model's mode in a circuit type; empty for an unknown model or mode.
        /// </summary>
        public static List<string> GetUnitModeAttributes(string model, string circuitType, string mode)
        {
            return FindModes(model, circuitType).Where(m => (string)m.Attribute("name") == mode)
                .SelectMany(m => Split(m, "attributes")).ToList();
        }

        /// <summary>
        /// The unit model numbers of a model; empty for an unknown model.
        /// </summary>
        public static List<string> GetUnitModelNumbers(string model)
        {
            return Split(FindDevice(model), "modelNumbers").ToList();
        }

        /// <summary>
        /// The transport types (media) a model takes prescriptions and data on; empty for an unknown model.
        /// </summary>
        public static List<string> GetSupportedTransportTypes(string model)
        {
            return Split(FindDevice(model), "transports").ToList();
        }

        /// <summary>
        /// The models of a device category that run the mode, only dual-mode ones when asked.
        /// </summary>
        public static List<string> GetModelsSupportingMode(string mode, string deviceCategory, bool dualMode)
        {
            return _definitions.Value.Elements("Device")
                .Where(d => (string)d.Attribute("category") == deviceCategory && (!dualMode || (bool)d.Attribute("dualMode"))
                    && d.Elements("Mode").Any(m => (string)m.Attribute("name") == mode))
                .Select(d => (string)d.Attribute("model")).ToList();
        }

        /// <summary>
        /// The parameters of a model per country; empty for an unknown model.
        /// </summary>
        public static List<CountryParameter> GetCountryInformation(string model)
        {
            return ReadCsv("country.csv").Where(row => row[0] == model)
                .Select(row => new CountryParameter { Country = int.Parse(row[1], CultureInfo.InvariantCulture), Name = row[2], Value = row[3] })
                .ToList();
        }

        /// <summary>
        /// The translations of the English values of the definitions (names, circuit types, mode attributes, and each
        /// model to its device name) into the culture, or its nearest parent culture with translations; values
        /// without a translation stay English.
        /// </summary>
        public static Dictionary<string, string> GetTranslations(CultureInfo culture)
        {
            Dictionary<string, string> translations = new Dictionary<string, string>();
            foreach (XAttribute attribute in _definitions.Value.Descendants().Attributes()
                .Where(a => a.Name == "name" || a.Name == "circuits" || a.Name == "attributes"))
            {
                foreach (string value in attribute.Value.Split(','))
                {
                    translations[value] = value;
                }
            }

            for (CultureInfo translated = culture; !string.IsNullOrEmpty(translated.Name); translated = translated.Parent)
            {
                List<string[]> rows = ReadCsv(translated.Name + ".csv").ToList();
                foreach (string[] row in rows)
                {
                    translations[row[0]] = row[1];
                }
                if (rows.Count > 0)
                {
                    break;
                }
            }

            foreach (XElement device in _definitions.Value.Elements("Device"))
            {
                translations[(string)device.Attribute("model")] = translations[(string)device.Attribute("name")];
            }
            return translations;
        }

        private static XElement FindDevice(string model)
        {
            return _definitions.Value.Elements("Device").FirstOrDefault(d => (string)d.Attribute("model") == model);
        }

        /// <summary>The modes of a model that run on the circuit type; a circuit type the model does not name (NA, Unknown) stands for all.</summary>
        private static IEnumerable<XElement> FindModes(string model, string circuitType)
        {
            XElement device = FindDevice(model);
            List<XElement> modes = device == null ? new List<XElement>() : device.Elements("Mode").ToList();
            List<XElement> onCircuit = modes.Where(m => Split(m, "circuits").Contains(circuitType)).ToList();
            return onCircuit.Count > 0 ? onCircuit : modes;
        }

        private static IEnumerable<string> Split(XElement element, string attribute)
        {
            string values = element == null ? null : (string)element.Attribute(attribute);
            return (values ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>The rows of a shipped CSV file after its header; none when it is not shipped.</summary>
        private static IEnumerable<string[]> ReadCsv(string name)
        {
            using (Stream stream = OpenResource(name))
            {
                if (stream == null)
                {
                    yield break;
                }
                using (StreamReader reader = new StreamReader(stream))
                {
                    reader.ReadLine();
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Length > 0)
                        {
                            yield return line.Split(',');
                        }
                    }
                }
            }
        }

        private static Stream OpenResource(string name)
        {
            return typeof(DeviceDefinitionUtilities).Assembly.GetManifestResourceStream(ResourcePrefix + name);
        }

        #endregion
    }
}

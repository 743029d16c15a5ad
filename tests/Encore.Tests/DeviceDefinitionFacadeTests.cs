/*
 * Checks the device definition and device info facades against the test database. Each test signs
 * in first, because every facade call checks the current identity. The last test shows that a user
 * who lacks the needed contexts gets SecurityException from every call. The tests cover per-model
 * lookups, the full UI prescription definition with its display groups and presentation rules,
 * translations by culture with an English fallback, the supported-device list, and the importer
 * bound to the signed-in user.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Workflow.Activities.Rules;
using Encore.BL;
using Encore.BL.Facades;
using Encore.DataContainers.Prescription;
using Encore.DataContainers.Security;
using Encore.Exception;
using Xunit;

namespace Encore.Tests
{
    /// <summary>
    /// The shared "Database" collection stops xUnit from running these tests in parallel with
    /// others that change the same database and sign-in state.
    /// </summary>
    [Collection("Database")]
    public class DeviceDefinitionFacadeTests
    {
        /// <summary>
        /// One culture object is reused by the translation calls and the supported-device calls.
        /// </summary>
        private static readonly CultureInfo German = new CultureInfo("de-DE");

        [Fact]
        public void DeviceDefinitionHoldsGroupsSettingsAndRules()
        {
            DatabaseFixture.SignInAsAdmin();
            DeviceUIPrescriptionDefinition definition = DeviceDefinitionFacade.GetDeviceDefinition("REMstarAuto", "Single", "AutoCPAP", "A-Flex");

            // Assert.Equal compares the two sequences element by element, so the groups must come
            // back in this order as well as with these names.
            Assert.Equal(new[] { "Pressure", "Comfort" }, definition.DisplaySettingsGroups.Keys);
            // Index 1 is the second setting of the Pressure group.
            DeviceDisplaySetting maximum = definition.DisplaySettingsGroups["Pressure"].DisplaySettings[1];
            // A range of 4 to 20 in steps of 0.5 gives (20 - 4) / 0.5 + 1 = 33 selectable values,
            // and the default sits at the top of that range.
            Assert.Equal(new object[] { "Maximum Pressure", "cmH2O", 4m, 20m, 0.5m, 20m },
                new object[] { maximum.Name, maximum.Units, maximum.Minimum, maximum.Maximum, maximum.Increment, maximum.DefaultValue });
            Assert.Equal("A-Flex", definition.ModeAttribute);
            // Single fails unless this definition carries exactly one rule.
            Rule rule = definition.DevicePresentetionRules.Rules.Single();
            Assert.Equal("Flex level with A-Flex", rule.Name);

            // the rules are parsed against the business object they run on
            DeviceDefinitionBO bo = new DeviceDefinitionBO(definition);
            Assert.True(rule.Condition.Test(bo));
            // The else branch is run by hand even though the condition holds, so that its effect
            // can be seen. The check on definition that follows passes only if bo acts on the
            // definition's own setting objects.
            rule.ElseActions.Single().Statement(bo);
            Assert.False(definition.DisplaySettingsGroups["Comfort"].DisplaySettings.Single(s => s.Name == "Flex Level").Visible);

            DeviceUIPrescriptionDefinition trial = DeviceDefinitionFacade.GetDeviceDefinition("BiPAPAuto", "Single", "BiLevelTrial", "None");
            // SelectMany flattens the groups in their order, so this pins every setting name of
            // the mode and its position across all groups.
            Assert.Equal(new[] { "IPAP", "EPAP", "Trial Days" }, trial.DisplaySettingsGroups.Values.SelectMany(g => g.DisplaySettings).Select(s => s.Name));
            // A definition without rules still has a rule set, and that set is empty.
            Assert.Empty(trial.DevicePresentetionRules.Rules);
        }

        [Fact]
        public void ModesAttributesModelNumbersTransportsAndCountriesAreReadPerModel()
        {
            DatabaseFixture.SignInAsAdmin();
            // Each circuit type maps to one comma-separated string of modes, not to a list.
            Assert.Equal(new Dictionary<string, string> { { "Single", "CPAP,BiLevelS,BiLevelTrial,AutoBiLevelTrial" }, { "Heated", "CPAP,BiLevelS" } },
                DeviceDefinitionFacade.GetUnitModes("BiPAPAuto"));
            Assert.Equal(new[] { "None", "Bi-Flex" }, DeviceDefinitionFacade.GetUnitModeAttributes("BiPAPAuto", "Heated", "BiLevelS"));
            // a circuit type the model does not name stands for all of them
            Assert.Equal(new[] { "None", "C-Flex" }, DeviceDefinitionFacade.GetUnitModeAttributes("REMstarPro", "Unknown", "CPAP"));
            Assert.Equal(new[] { "561P", "561T" }, DeviceDefinitionFacade.GetUnitModelNumbers("REMstarAuto"));
            Assert.Equal(new[] { "CF", "USB", "Internet" }, DeviceDefinitionFacade.GetSupportedTransportTypes("BiPAPAuto"));
            // Each country code repeats once for each named value, and the flattened strings keep
            // the order in which they come back.
            Assert.Equal(new[] { "840 MaxPressure 25", "840 BiLevelTrial true", "276 MaxPressure 25", "276 BiLevelTrial false" },
                DeviceDefinitionFacade.GetCountryInformation("BiPAPAuto").Select(c => c.Country + " " + c.Name + " " + c.Value));
        }

        [Fact]
        public void UnknownModelsAndModesGiveEmptyResultsOrArgumentException()
        {
            DatabaseFixture.SignInAsAdmin();
            // An unknown model gives empty collections rather than null or an exception. Among the
            // calls here, only GetDeviceDefinition throws.
            Assert.Empty(DeviceDefinitionFacade.GetUnitModes("NoSuchModel"));
            Assert.Empty(DeviceDefinitionFacade.GetUnitModeAttributes("NoSuchModel", "Single", "CPAP"));
            // A mode that the model does not offer for that circuit type is empty too.
            Assert.Empty(DeviceDefinitionFacade.GetUnitModeAttributes("REMstarPro", "Single", "BiLevelS"));
            Assert.Empty(DeviceDefinitionFacade.GetUnitModelNumbers("NoSuchModel"));
            Assert.Empty(DeviceDefinitionFacade.GetSupportedTransportTypes("NoSuchModel"));
            Assert.Empty(DeviceDefinitionFacade.GetCountryInformation("NoSuchModel"));
            // System is spelled out because Encore.Exception, imported above, has an
            // ArgumentException of its own.
            Assert.Throws<System.ArgumentException>(() => DeviceDefinitionFacade.GetDeviceDefinition("NoSuchModel", "Single", "CPAP", "None"));
            // A known model asked for a mode it lacks still throws.
            Assert.Throws<System.ArgumentException>(() => DeviceDefinitionFacade.GetDeviceDefinition("REMstarPro", "Single", "AutoCPAP", "None"));
        }

        [Fact]
        public void TranslationsFollowTheCultureAndFallBackToEnglish()
        {
            DatabaseFixture.SignInAsAdmin();
            Dictionary<string, string> german = DeviceDefinitionFacade.GetTranslations(German);
            Assert.Equal("Auto-CPAP", german["AutoCPAP"]);
            Assert.Equal("BiPAP Auto", german["BiPAPAuto"]);

            // GetTranslations without a culture reads the thread's UI culture, so German is set on
            // the thread here. The finally block restores the old culture so that later tests on
            // this thread are not affected.
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = German;
                Assert.Equal(german, DeviceDefinitionFacade.GetTranslations());
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }

            // French has no translations: every value comes back in English
            Dictionary<string, string> french = DeviceInfoFacade.GetTranslations(new CultureInfo("fr-FR"));
            // Every key that German has is present for French as well.
            Assert.Equal(german.Keys, french.Keys);
            // For these keys the English text is the key itself. REMstarPro, checked next, is a
            // key whose English text differs.
            Assert.All(new[] { "AutoCPAP", "Single", "Flex Level", "None" }, key => Assert.Equal(key, french[key]));
            Assert.Equal("REMstar Pro", french["REMstarPro"]);
        }

        [Fact]
        public void SupportedDevicesOfTheCompanyListComeInTheOrderAsked()
        {
            DatabaseFixture.SignInAsAdmin();
            // With the last argument true, the devices come in this order, with their display
            // names as values. The next call, with false, gives them in the reverse order.
            Assert.Equal(new[] { "REMstarPro:REMstar Pro", "REMstarAuto:REMstar Auto" },
                DeviceInfoFacade.GetSupportedDevice("CPAP", "CPAP", false, German, true).Select(p => p.Key + ":" + p.Value));
            Assert.Equal(new[] { "REMstarAuto", "REMstarPro" },
                DeviceInfoFacade.GetSupportedDevice("CPAP", "CPAP", false, German, false).Select(p => p.Key));
            Assert.Equal(new[] { "REMstarAuto" }, DeviceInfoFacade.GetSupportedDevice("AutoCPAP", "CPAP", false, German, true).Select(p => p.Key));
            Assert.Equal(new[] { "BiPAPAuto" }, DeviceInfoFacade.GetSupportedDevice("BiLevelTrial", "BiLevel", true, German, true).Select(p => p.Key));
            // The same mode with the third argument true has no supported device.
            Assert.Empty(DeviceInfoFacade.GetSupportedDevice("CPAP", "CPAP", true, German, true));

            // a company whose list holds no devices has none to offer
            DatabaseFixture.SignInAsAdminOfNewCompany();
            Assert.Empty(DeviceInfoFacade.GetSupportedDevice("CPAP", "CPAP", false, German, true));
        }

        [Fact]
        public void TheImporterIsBoundToTheSignedInUserAndCompany()
        {
            // SignInAsAdminOfNewCompany returns the id of the company it creates.
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            var importer = DeviceDefinitionFacade.GetDeviceDefinitionImporter();
            Assert.Equal(companyId, importer.CompanyId);
            Assert.Equal(Thread.CurrentPrincipal.Identity.Name, importer.UserName);
        }

        [Fact]
        public void UsersWithoutTheContextsAreRefused()
        {
            // The support account signs in successfully, so the refusals below come from missing
            // contexts, not from a failed sign-in.
            Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(DatabaseFixture.SupportName, DatabaseFixture.SupportPassword));
            var calls = new List<Action>
            {
                () => DeviceDefinitionFacade.GetDeviceDefinition("REMstarPro", "Single", "CPAP", "None"),
                () => DeviceDefinitionFacade.GetUnitModes("REMstarPro"),
                () => DeviceDefinitionFacade.GetUnitModeAttributes("REMstarPro", "Single", "CPAP"),
                () => DeviceDefinitionFacade.GetUnitModelNumbers("REMstarPro"),
                () => DeviceDefinitionFacade.GetSupportedTransportTypes("REMstarPro"),
                () => DeviceDefinitionFacade.GetCountryInformation("REMstarPro"),
                () => DeviceDefinitionFacade.GetTranslations(),
                () => DeviceDefinitionFacade.GetTranslations(German),
                () => DeviceDefinitionFacade.GetDeviceDefinitionImporter(),
                () => DeviceInfoFacade.GetTranslations(German),
                () => DeviceInfoFacade.GetSupportedDevice("CPAP", "CPAP", false, German, true)
            };

            // Assert.All runs every call and reports each one that does not throw, rather than
            // stopping at the first failure.
            Assert.All(calls, call => Assert.Throws<SecurityException>(call));
        }
    }
}

/*
 * Follows one notification setting down the hierarchy for a new office. The office first inherits
 * the application value. It then takes a value saved for company 1, and finally its own office
 * value. Along the way the test shows that a user reads the company value, that the full chain can
 * be listed, and that an invalid value is reported by setting name and not stored.
 */
using System.Linq;
using Encore.BL.Facades;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Entity;
using Xunit;

namespace Encore.Tests
{
    [Collection("Database")]
    public class EntitySettingsTests
    {
        [Fact]
        public void ASettingFallsBackFromOfficeToCompanyToApplication()
        {
            DatabaseFixture.SignInAsAdmin();
            var definitions = new[] { EntitySettingDefinitions.NotificationFlagOximetry };
            // Settings are read and saved through an instance from Factory, not through static
            // calls.
            AppConfigFacade appConfig = AppConfigFacade.Factory();
            int officeId;
            // AddOffice returns a validation result and hands the new id back through the out
            // parameter.
            Assert.True(OfficeManagementFacade.AddOffice(new OfficeDetail { Name = DatabaseFixture.UniqueName("Settings "), OfficeType = OfficeTypes.DME }, out officeId).IsValid);

            EntitySetting inEffect = appConfig.GetEntitySettings(definitions, EntityHierarchyLevel.Office, officeId).Single();
            Assert.Equal(EntityHierarchyLevel.Application, inEffect.Level);
            Assert.False(inEffect.GetValue<bool>());

            // Starts from the settings in effect for company 1, so only the company entry added
            // next changes.
            EntitySettings company = appConfig.GetEntitySettingsInEffectForCompany(definitions, 1);
            company.AddOrUpdateEntitySetting(true, 1, EntitySettingDefinitions.NotificationFlagOximetry, EntityHierarchyLevel.Company);
            Assert.True(appConfig.SaveEntitySettings(company).IsValid);
            inEffect = appConfig.GetEntitySettings(definitions, EntityHierarchyLevel.Office, officeId).Single();
            Assert.Equal(EntityHierarchyLevel.Company, inEffect.Level);
            Assert.True(inEffect.GetValue<bool>());

            EntitySettings office = new EntitySettings();
            office.AddOrUpdateEntitySetting(false, officeId, EntitySettingDefinitions.NotificationFlagOximetry, EntityHierarchyLevel.Office);
            Assert.True(appConfig.SaveEntitySettings(office).IsValid);
            inEffect = appConfig.GetEntitySettings(definitions, EntityHierarchyLevel.Office, officeId).Single();
            Assert.Equal(EntityHierarchyLevel.Office, inEffect.Level);
            Assert.False(inEffect.GetValue<bool>());

            // a user of the company's main office inherits the company's value
            Assert.True(appConfig.GetEntitySettings(definitions, EntityHierarchyLevel.User, 1).Single().GetValue<bool>());
            // With the last argument true, every level from the office up comes back, nearest
            // first.
            Assert.Equal(new[] { EntityHierarchyLevel.Office, EntityHierarchyLevel.Company, EntityHierarchyLevel.Application },
                appConfig.GetEntitySettings(definitions, EntityHierarchyLevel.Office, officeId, true).Select(s => s.Level));

            // "maybe" is not a bool for this flag.
            company.AddOrUpdateEntitySetting("maybe", 1, EntitySettingDefinitions.NotificationFlagOximetry, EntityHierarchyLevel.Company);
            // The save returns the rejected settings keyed by definition name.
            Assert.Equal(new[] { "NotificationFlagOximetry" }, appConfig.SaveEntitySettings(company).Select(r => r.Key));
            // The rejected value is not stored, so the company still reads true.
            Assert.True(appConfig.GetEntitySettingsInEffectForCompany(definitions, 1).Single().GetValue<bool>());
        }
    }
}

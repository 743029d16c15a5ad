/*
 * Tests SecurityFacade sign-in, authorization, account lockout, Windows sign-in and
 * password-change rules against the shared database. Authenticate sets Thread.CurrentPrincipal,
 * which CurrentPrincipal, CurrentIdentity and CurrentUserCompanyID read, and a failed sign-in
 * leaves no principal. Tests that change SystemSetting or mapping rows reset them in finally
 * blocks, so a failed assertion does not leave other tests in the collection running with the
 * changed setting.
 */
using System;
using System.Linq;
using System.Threading;
using Encore.BL.Facades;
using Encore.DataContainers;
using Encore.DataContainers.Security;
using Encore.Exception;
using Encore.Security;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Xunit;

namespace Encore.Tests
{
    /// <summary>
    /// Runs serially with the other database classes, because sign-in sets the thread principal and
    /// these tests change shared settings.
    /// </summary>
    [Collection("Database")]
    public class SecurityFacadeTests
    {
        [Fact]
        public void AuthenticateByPasswordPutsThePrincipalOnTheThread()
        {
            Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(DatabaseFixture.AdminName, DatabaseFixture.AdminPassword));

            EncoreIdentity identity = SecurityFacade.CurrentIdentity;
            // The identity returned by the facade is the same object as the thread principal's
            // identity, not a copy.
            Assert.Same(identity, Thread.CurrentPrincipal.Identity);
            Assert.Equal(DatabaseFixture.AdminName, identity.Name);
            Assert.True(identity.IsAuthenticated);
            Assert.Equal(1, SecurityFacade.CurrentUserCompanyID);
            Assert.Equal(CompanyTypes.DME, identity.CompanyType);
            Assert.Equal(OfficeTypes.DME, identity.OfficeType);
            Assert.Equal((int)Country.US, identity.CompanyCountry);
            Assert.Equal(new[] { EncoreRoleType.SystemAdministrator }, SecurityFacade.CurrentPrincipal.Roles);
        }

        [Fact]
        public void AuthenticateByHashedPassword()
        {
            string userName = DatabaseFixture.AddUser("Hashed#01");
            // Authenticate also accepts the SecurityBase.HashPassword result in place of the plain
            // password.
            Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(userName, SecurityBase.HashPassword("Hashed#01")));
        }

        [Fact]
        public void FailedSignInsGiveTheirOwnResultAndLeaveNobodySignedIn()
        {
            // Logging off first makes the null-principal check below depend only on the failed
            // attempts in this test.
            SecurityFacade.LogOff();
            string inactive = DatabaseFixture.AddUser("Inactive#1");
            DatabaseFixture.Sql<int>("UPDATE Users SET IsActive = 0 WHERE UserName = @inactive", new { inactive });
            string locked = DatabaseFixture.AddUser("Locked#1");
            // The locked account is tried later with its correct password, so only the lock can
            // explain the refusal.
            SecurityFacade.LockUserAccount(locked);

            Assert.Equal(AuthenticationResult.NotFound, SecurityFacade.Authenticate(DatabaseFixture.UniqueName("nobody"), "Whatever#1"));
            Assert.Equal(AuthenticationResult.AccountInactive, SecurityFacade.Authenticate(inactive, "Inactive#1"));
            Assert.Equal(AuthenticationResult.AccountLocked, SecurityFacade.Authenticate(locked, "Locked#1"));
            Assert.Null(SecurityFacade.CurrentPrincipal);
            // With nobody signed in, CurrentUserCompanyID throws rather than returning a default.
            Assert.Throws<SecurityException>(() => SecurityFacade.CurrentUserCompanyID);
        }

        [Fact]
        public void RepeatedWrongPasswordsLockTheAccountUntilUnlocked()
        {
            string userName = DatabaseFixture.AddUser("Repeat#01");
            // With MaxFailedLogins at 2, a wrong password, a success, then two wrong passwords
            // lock the account only on the second consecutive failure. After that the correct
            // password is refused until UnlockUserAccount runs.
            DatabaseFixture.Sql<int>("UPDATE SystemSetting SET Value = '2' WHERE Name = 'MaxFailedLogins'");
            try
            {
                // a successful sign-in between wrong ones starts the count again
                Assert.Equal(AuthenticationResult.InvalidPassword, SecurityFacade.Authenticate(userName, "wrong"));
                Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(userName, "Repeat#01"));
                Assert.Equal(AuthenticationResult.InvalidPassword, SecurityFacade.Authenticate(userName, "wrong"));
                Assert.False(SecurityFacade.IsUserAccountLocked(userName));
                Assert.Equal(AuthenticationResult.InvalidPassword, SecurityFacade.Authenticate(userName, "wrong"));
                Assert.True(SecurityFacade.IsUserAccountLocked(userName));
                Assert.Equal(AuthenticationResult.AccountLocked, SecurityFacade.Authenticate(userName, "Repeat#01"));

                SecurityFacade.UnlockUserAccount(userName);
                Assert.False(SecurityFacade.IsUserAccountLocked(userName));
                Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(userName, "Repeat#01"));
            }
            finally
            {
                DatabaseFixture.Sql<int>("UPDATE SystemSetting SET Value = '3' WHERE Name = 'MaxFailedLogins'");
            }
        }

        [Fact]
        public void WindowsSignInUsesTheAccountMappedToTheCurrentOsUser()
        {
            // With the setting off, parameterless Authenticate throws instead of reporting a
            // result.
            Assert.False(SecurityFacade.IsWindowsAuthentication());
            Assert.Throws<SecurityException>(() => SecurityFacade.Authenticate());

            string userName = DatabaseFixture.AddUser("Windows#01");
            DatabaseFixture.Sql<int>("UPDATE SystemSetting SET Value = 'true' WHERE Name = 'WindowsAuthentication'");
            try
            {
                Assert.True(SecurityFacade.IsWindowsAuthentication());
                Assert.Equal(AuthenticationResult.NotFound, SecurityFacade.Authenticate());

                // The user is found by matching WindowsAccount to Environment.UserName. Before
                // this mapping the result is NotFound; after it the sign-in succeeds with
                // AuthenticationType "Windows".
                DatabaseFixture.Sql<int>("UPDATE Users SET WindowsAccount = @account WHERE UserName = @userName",
                    new { account = Environment.UserName, userName });
                Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate());
                Assert.Equal(userName, SecurityFacade.CurrentIdentity.Name);
                Assert.Equal("Windows", SecurityFacade.CurrentIdentity.AuthenticationType);
            }
            finally
            {
                // The mapping is cleared before the setting is switched off.
                DatabaseFixture.Sql<int>("UPDATE Users SET WindowsAccount = NULL WHERE UserName = @userName", new { userName });
                DatabaseFixture.Sql<int>("UPDATE SystemSetting SET Value = 'false' WHERE Name = 'WindowsAuthentication'");
            }
        }

        [Fact]
        public void IsAuthorizedAnswersFromTheRolesOfThePrincipal()
        {
            Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(DatabaseFixture.SupportName, DatabaseFixture.SupportPassword));
            EncorePrincipal support = SecurityFacade.CurrentPrincipal;
            Assert.True(SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.CompanyView));
            Assert.False(SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"));

            DatabaseFixture.SignInAsAdmin();
            // Passing the saved support principal gives that principal's answers, even though the
            // administrator is now the signed-in user.
            Assert.True(SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.CompanyView, support));
            Assert.False(SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers", support));
        }

        [Fact]
        public void LogOffClearsThePrincipal()
        {
            DatabaseFixture.SignInAsAdmin();
            SecurityFacade.LogOff();

            Assert.Null(SecurityFacade.CurrentPrincipal);
            Assert.Null(SecurityFacade.CurrentIdentity);
            // IsAuthorized returns false with no principal rather than throwing.
            Assert.False(SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"));
        }

        [Fact]
        public void ChangePasswordStoresTheNewPasswordAndRestartsExpiry()
        {
            string userName = DatabaseFixture.AddUser("Before#01");
            // A password changed 30 days ago has 60 days left, so the tests expect a 90-day
            // lifetime, which a change restarts.
            DatabaseFixture.Sql<int>("UPDATE Users SET PasswordChanged = datetime('now', '-30 days') WHERE UserName = @userName", new { userName });
            Assert.Equal(60, SecurityFacade.GetDaysUntilPasswordExpires(userName));

            // The final argument selects the stricter rule set. Under it a lowercase-only password
            // also needs an upper-case letter, a digit and a symbol.
            ValidationResults results = SecurityFacade.ChangePassword(userName, "Before#01", "After#0202", "After#0202", true);

            Assert.True(results.IsValid);
            Assert.Equal(90, SecurityFacade.GetDaysUntilPasswordExpires(userName));
            Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(userName, "After#0202"));
            // stored salted: two users of one password keep two hashes, neither the bare SHA-256
            string second = DatabaseFixture.AddUser("Before#01");
            Assert.True(SecurityFacade.ChangePassword(second, "Before#01", "After#0202", "After#0202", true).IsValid);
            // Both users end with the same password, yet their stored hashes differ, and neither
            // equals the unsalted HashPassword value.
            Assert.Equal(2, DatabaseFixture.Sql<int>("SELECT COUNT(DISTINCT PasswordHash) FROM Users WHERE UserName IN (@userName, @second) AND PasswordHash <> @bare",
                new { userName, second, bare = SecurityBase.HashPassword("After#0202") }));
        }

        [Fact]
        public void ChangePasswordReportsEachBrokenRuleAndKeepsTheOldPassword()
        {
            string userName = DatabaseFixture.AddUser("Keep#0101");

            // Every broken rule is reported, in a fixed order: a wrong old password and a
            // mismatched confirmation appear together.
            Assert.Equal(new[] { "errOldPasswordInvalid", "errPasswordConfirmMismatch" },
                SecurityFacade.ChangePassword(userName, "wrong", "Good#0101", "Good#0102", true).Select(r => r.Key));
            // Under the looser rules the password needs a minimum length and both a letter and a
            // digit. The seven-character password at the next call passes.
            Assert.Equal(new[] { "errPasswordTooShort", "errPasswordNeedsLetterAndDigit" },
                SecurityFacade.ChangePassword(userName, "Keep#0101", "abc", "abc", false).Select(r => r.Key));
            Assert.True(SecurityFacade.ChangePassword(userName, "Keep#0101", "simple1", "simple1", false).IsValid);
            Assert.Equal(new[] { "errPasswordSameAsUserName" },
                SecurityFacade.ChangePassword(userName, "simple1", userName, userName, false).Select(r => r.Key));
            // The stricter rules reject a lowercase-only password for three separate reasons.
            Assert.Equal(new[] { "errPasswordNeedsUpperCase", "errPasswordNeedsDigit", "errPasswordNeedsSymbol" },
                SecurityFacade.ChangePassword(userName, "simple1", "lowercase", "lowercase", true).Select(r => r.Key));
            Assert.Equal(new[] { "errPasswordTooShort", "errPasswordNeedsLowerCase" },
                SecurityFacade.ChangePassword(userName, "simple1", "UP#1", "UP#1", true).Select(r => r.Key));

            // None of the rejected changes replaced the password set by the one valid change.
            Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(userName, "simple1"));
        }

        [Fact]
        public void AccountStateIsReadAndChanged()
        {
            string userName = DatabaseFixture.AddUser("State#0101");
            Assert.False(SecurityFacade.IsUserAccountInactive(userName));
            Assert.False(SecurityFacade.IsUserAccountLocked(userName));

            // Clearing IsActive directly is enough for IsUserAccountInactive to report the account
            // as inactive.
            DatabaseFixture.Sql<int>("UPDATE Users SET IsActive = 0 WHERE UserName = @userName", new { userName });
            Assert.True(SecurityFacade.IsUserAccountInactive(userName));
        }
    }
}

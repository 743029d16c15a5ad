using Encore.Security;
using System;
using Encore.DataContainers.Security;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Facades
{
    /// <summary>
    /// Responsible for authenticate the user in the application.
    /// </summary>
    public static class SecurityFacade
    {
        /// <summary>
        /// Taken from the factory on every call and never cached here, so each member acts on
        /// whatever instance the factory returns at that moment.
        /// </summary>
        static SecurityBase SA
        {
            get { return SecurityFactory.GetSecurityBaseInstance(); }
        }

        public static bool IsWindowsAuthentication()
        {
            return SA.IsWindowsAuthentication();
        }

        #region Authentication Methods

        /// <summary>
        /// No credentials are passed; the security instance decides where they come from.
        /// </summary>
        public static AuthenticationResult Authenticate()
        {
            return SA.Authenticate();
        }

        /// <summary>
        /// Authenticate the user as valid, provide the relevant policy bucket values and populate subsequent user information
        /// </summary>
        /// <param name="userName">The user name to authenticate.</param>
        /// <param name="hashedPassword">The hashed password for the specified username.</param>
        /// <returns>AuthenticationResult: Succesfull, NotFound</returns>
        /// <exception cref="Encore.Exception.SecurityException">if the network domain has not been specified or if the connection to the network failed.</exception>
        /// <exception cref="CredentialException">if the credentail couldn't be verified against the impersonation BizId supplied.</exception>
        public static AuthenticationResult Authenticate(string userName, byte[] hashedPassword)
        {
            // Same as the string overload except the password arrives already hashed; both only
            // delegate.
            return SA.Authenticate(userName, hashedPassword);
        }

        /// <summary>
        /// Authenticate the user as valid, provide the relevant policy bucket values and populate subsequent user information
        /// </summary>
        /// <param name="userName">The user name to authenticate.</param>
        /// <param name="password">The password for the specified username.</param>
        /// <returns>AuthenticationResult: Succesfull, NotFound</returns>
        /// <exception cref="Encore.Exception.SecurityException">if the network domain has not been specified or if the connection to the network failed.</exception>
        /// <exception cref="CredentialException">if the credentail couldn't be verified against the impersonation BizId supplied.</exception>
        public static AuthenticationResult Authenticate(string userName, string password)
        { 
            return SA.Authenticate(userName, password);
        }

        /// <summary>
        /// Authentication of a non-user application by name and version is not supported.
        /// </summary>
        /// <param name="serviceName">The non-user application name to authenticate.</param>
        /// <param name="serviceVersion">The non-user application version to authenticate.</param>
        /// <param name="token">The token for the specified non-user application.</param>
        /// <exception cref="NotImplementedException">always.</exception>
        public static AuthenticationResult Authenticate(string serviceName, string serviceVersion, string token)
        {
            // Always throws; service callers cannot authenticate through this overload.
            throw new NotImplementedException("SecurityFacade.Authenticate(serviceName,serviceVersion,token) not implemented.");
        }

        /// <summary>
        /// Authentication of a non-user application or service by Id is not supported.
        /// </summary>
        /// <param name="serviceId">The non-user application Id to authenticate.</param>
        /// <param name="token">The token for the specified non-user application.</param>
        /// <exception cref="NotImplementedException">always.</exception>
        public static AuthenticationResult Authenticate(int serviceId, string token)
        {
            // Always throws, like the name-and-version overload.
            throw new NotImplementedException("SecurityFacade.Authenticate(serviceId,token) not implemented.");
        }
        
        #endregion Authentication

        /// <summary>
        /// Encore's implementation of Log Off
        /// </summary>
        public static void LogOff()
        {
            SA.LogOff();
        }

        /// <summary>
        /// Context names are dotted strings such as "MyDay.Reminders"; RemindersFacade calls this
        /// before every operation and throws when it returns false.
        /// </summary>
        public static bool IsAuthorized(string context)
        {
            return SA.IsAuthorized(context);
        }

        /// <summary>
        /// Checks the given principal instead of the current one.
        /// </summary>
        public static bool IsAuthorized(string context, EncorePrincipal princialUser)
        {
            return SA.IsAuthorized(context, princialUser);
        }

        /// <summary>
        /// Change a user's password.
        /// </summary>
        /// <param name="username">Username of the user</param>
        /// <param name="oldPassword">Current password of the user</param>
        /// <param name="newPassword">New password to change to</param>
        /// <param name="newPasswordConfirm">New password confirmation</param>
        /// <param name="enhancedPassword">Flag indicating whether the user changes their password using the enhanced (external) password rules</param>
        public static ValidationResults ChangePassword(string username, string oldPassword,
                                                       string newPassword, string newPasswordConfirm, bool enhancedPassword)
        {
            // Delegates all four password values and the rule flag unchanged; any rule checking
            // happens in the security instance.
            return SA.ChangePassword(username, oldPassword, newPassword, newPasswordConfirm, enhancedPassword);
        }

        /// <summary>
        /// Returns the same value as CurrentPrincipal, so callers can switch without any change in
        /// behavior.
        /// </summary>
        [Obsolete("Use the CurrentPrincipal property instead.")]
        public static EncorePrincipal GetCurrentUser()
        {
            return SA.CurrentPrincipal;
        }

        public static EncorePrincipal CurrentPrincipal
        {
            get { return SA.CurrentPrincipal; }
        }

        public static EncoreIdentity CurrentIdentity
        {
            get { return SA.CurrentIdentity; }
        }

        /// <summary>
        /// Returns the same value as CurrentUserCompanyID.
        /// </summary>
        [Obsolete("Use the CurrentUserCompanyID property instead.")]
        public static int GetCurrentUserCompanyID()
        {
            return SA.CurrentUserCompanyID;
        }

        /// <summary>
        /// Get current user's company ID.
        /// </summary>
        public static int CurrentUserCompanyID
        {
            get { return SA.CurrentUserCompanyID; }
        }

        /// <summary>
        /// The account-state members below act on the named user, not on the signed-in one.
        /// </summary>
        public static void LockUserAccount(string username)
        {
            SA.LockUserAccount(username);
        }

        public static void UnlockUserAccount(string username)
        {
            SA.UnlockUserAccount(username);
        }

        public static bool IsUserAccountLocked(string username)
        {
            return SA.IsUserAccountLocked(username);
        }

        public static bool IsUserAccountInactive(string username)
        {
            return SA.IsUserAccountInactive(username);
        }

        public static int GetDaysUntilPasswordExpires(string username)
        {
            return SA.GetDaysUntilPasswordExpires(username);
        }
    }
}

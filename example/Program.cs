/*
 * Runs the business-layer facades in the order a caller needs them: sign in with fixed
 * credentials, read the signed-in user's company id and the database version, compress and restore
 * a UTF-8 sentence with GZip, then log off.
 */
using System;
using System.Text;
using Compression;
using Encore.BL.Facades;
using Encore.DataContainers.Security;

namespace Encore.Example
{
    /// <summary>
    /// Uses the Encore business layer as a caller would: signs in, reads system facts, compresses a payload.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            AuthenticationResult result = SecurityFacade.Authenticate("sysadmin", "Encore#2026");
            Console.WriteLine("Sign-in: " + result);
            // Any result other than Successful ends the run with exit code 1, before anything that
            // needs a signed-in user is read.
            if (result != AuthenticationResult.Successful)
            {
                return 1;
            }
            Console.WriteLine("Company id: " + SecurityFacade.CurrentUserCompanyID);
            Console.WriteLine("Database version: " + SystemFacade.GetCurrectDatabaseVersion());

            byte[] text = Encoding.UTF8.GetBytes("Encore compresses therapy data for the trip.");
            byte[] compressed = CompressionFacade.Compress(text, CompressionTypes.GZip);
            Console.WriteLine("Restored: " + Encoding.UTF8.GetString(CompressionFacade.Decompress(compressed, CompressionTypes.GZip)));

            SecurityFacade.LogOff();
            return 0;
        }
    }
}

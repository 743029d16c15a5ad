/*
 * Reads a company's HL7 settings, pending-interaction state and orders from the Encore SQLite
 * database with Dapper. Each method opens its own connection through EncoreDatabase.Open and
 * disposes it before returning.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using Obtedex.HL7.HL7Encore.DAL.Interface;
using Obtedex.HL7.HL7Encore.DataContainers;

namespace Encore.DAL.SQLServer
{
    public class HL7DataAccess : IHL7DataAccess
    {
        public HL7Settings GetHL7Settings(int companyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // A company without a settings row gets a new HL7Settings instead of null. More
                // than one matching row makes QuerySingleOrDefault throw.
                return connection.QuerySingleOrDefault<HL7Settings>("SELECT HL7Enabled FROM HL7Settings WHERE CompanyId = @companyId", new { companyId })
                    ?? new HL7Settings();
            }
        }

        public bool IsInteractionPending(int interactionID)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.ExecuteScalar<bool>("SELECT EXISTS (SELECT 1 FROM HL7PendingInteraction WHERE InteractionId = @interactionID)", new { interactionID });
            }
        }

        public int GetActiveOrder(int patientID)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Returns 0 when the patient has no active order. Of orders on the same date, the
                // one with the highest OrderId wins.
                return connection.ExecuteScalar<int>("SELECT OrderId FROM HL7Order WHERE PatientId = @patientID AND IsActive = 1 ORDER BY OrderDate DESC, OrderId DESC LIMIT 1",
                    new { patientID });
            }
        }

        public HL7Order GetOrder(int orderId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Null when no order has this id.
                return connection.QuerySingleOrDefault<HL7Order>(
                    "SELECT OrderId, PatientId, PlacerOrderNumber, OrderText, OrderDate, IsActive FROM HL7Order WHERE OrderId = @orderId", new { orderId });
            }
        }
    }
}

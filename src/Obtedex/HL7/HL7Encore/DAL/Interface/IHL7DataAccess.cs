using Obtedex.HL7.HL7Encore.DataContainers;

namespace Obtedex.HL7.HL7Encore.DAL.Interface
{
    /// <summary>
    /// Data access of the HL7 interface: the companies' settings and the interactions waiting to be sent.
    /// </summary>
    public interface IHL7DataAccess
    {
        /// <summary>A company's settings; disabled when the company has none.</summary>
        HL7Settings GetHL7Settings(int companyId);

        /// <summary>True when the interaction waits to be sent over HL7.</summary>
        bool IsInteractionPending(int interactionID);

        /// <summary>The patient's latest active order; 0 when there is none.</summary>
        int GetActiveOrder(int patientID);

        /// <summary>An order; null when there is none.</summary>
        HL7Order GetOrder(int orderId);
    }
}

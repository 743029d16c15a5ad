namespace Encore.DataContainers.SR
{
    /// <summary>Which patients a resupply patient list holds: all, those without eligibility information (new) or those with it (renewal).</summary>
    public enum SRPatientSearchType
    {
        AllPatients = 0,
        NewPatients = 1,
        RenewalPatients = 2
    }

    /// <summary>Where a contact with a patient stands; Pending and Deferred ones are active (still to be followed up).</summary>
    public enum SROutreachStatus
    {
        Pending = 0,
        OrderPlaced = 1,
        Deferred = 2,
        Declined = 3,
        MovedOut = 4
    }

    /// <summary>Where a resupply order stands.</summary>
    public enum SROrderStatus
    {
        New = 0,
        Pending = 1,
        Shipped = 2,
        Cancelled = 3
    }
}

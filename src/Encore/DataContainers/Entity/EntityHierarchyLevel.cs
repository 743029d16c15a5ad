namespace Encore.DataContainers.Entity
{
    /// <summary>
    /// The levels settings are stored at, from the application default down to one patient.
    /// A company is also called a facility, a user also a caregiver.
    /// </summary>
    public enum EntityHierarchyLevel
    {
        Application = 0,
        Company = 1,
        Facility = Company,
        Office = 2,
        User = 3,
        Caregiver = User,
        Patient = 4
    }
}

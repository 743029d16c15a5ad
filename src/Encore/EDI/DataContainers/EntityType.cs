namespace Encore.EDI.DataContainers
{
    /// <summary>The kinds of entity EDI exchanges.</summary>
    public enum EntityType
    {
        Patient = 1,
        Office = 2,
        SleepLab = 3,
        Clinician = 4,
        ClinicalAssistant = 5,
        User = 6,
        Physician = 7,
        Equipment = 8,
        InsuranceCompany = 9
    }

    /// <summary>The form of the entity lists an EDI client reads: version 1 items carry no GUID.</summary>
    public enum EncoreListItemSerializationVersion
    {
        Version1 = 1,
        Version2 = 2
    }
}

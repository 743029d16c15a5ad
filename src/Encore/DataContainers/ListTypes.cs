namespace Encore.DataContainers
{
    /// <summary>
    /// The lists a company maintains; some lists go by a second name.
    /// </summary>
    public enum ListTypes
    {
        AccessoryList = 1,
        ContactReasonList = 2,
        CommunicationReason = ContactReasonList,
        ContactTypeList = 3,
        CommunicationType = ContactTypeList,
        DeviceList = 4,
        HumidifierList = 5,
        InsuranceProviderList = 6,
        InsuranceProvider = InsuranceProviderList,
        MaskList = 7,
        PhysicianList = 8,
        Clinician = PhysicianList,
        SleepLabList = 9,
        SleepLab = SleepLabList
    }
}

namespace Encore.DataContainers
{
    /// <summary>
    /// The user actions written to the audit log.
    /// </summary>
    public enum UserAction
    {
        ChangePassword = 1,
        OfficeCreated = 2,
        ChangedOfficeInformation = 3,
        OfficeDeleted = 4,
        ChangeCompanyInfo = 5,
        ChangeGridDefault = 6,
        DeleteGridView = 7,
        UpdateGridView = 8,
        AddNewGridView = 9,
        AccessoryAdded = 10,
        AccessoryUpdated = 11,
        ContactReasonAdded = 12,
        ContactReasonUpdated = 13,
        ContactTypeAdded = 14,
        ContactTypeUpdated = 15,
        DeviceUpdated = 16,
        HumidifierAdded = 17,
        HumidifierUpdated = 18,
        InsuranceProviderAdded = 19,
        InsuranceProviderUpdated = 20,
        MaskAdded = 21,
        MaskUpdated = 22,
        PhysicianAdded = 23,
        PhysicianUpdated = 24,
        LocationAdded = 25,
        LocationUpdated = 26,
        ChangeUserPasswordReason = 27,
        ResetPassword = 28,
        UpdateUser = 29,
        ModifyEntitySettings = 30,
        AddUser = 31,
        AcknowledgeNotificationsItems = 32,
        TransferPatientAway = 33,
        TransferPatientToUser = 34,
        AddGridView = 35,
        EditGridView = 36
    }
}

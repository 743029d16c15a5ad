namespace Encore.DataContainers
{
    /// <summary>The outcome of storing a download.</summary>
    public enum DeviceDataUploadStatus
    {
        Success = 0,
        SuccessWithWarnings = 1,
        InvalidData = 2
    }

    /// <summary>The kinds of download whose raw bytes are stored.</summary>
    public enum StoredTherapyDataTypes
    {
        SmartCard = 0,
        UDF = 1,
        XML = 2,
        EDI = 3
    }

    /// <summary>Device properties a download reports; Capabilities are comma-separated, AutoTrialActive is "1" during a trial.</summary>
    public enum DevicePropertyNames
    {
        BlowerHours = 0,
        Capabilities = 1,
        AutoTrialActive = 2
    }
}

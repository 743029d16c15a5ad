namespace Encore.DataContainers.SR
{
    /// <summary>
    /// A patient's answers to the questions Medicare asks before supplies are refilled.
    /// </summary>
    public class SRMedicareSurveyResponse
    {
        public bool StillUsingTherapy { get; set; }
        public bool SuppliesNearlyExhausted { get; set; }
    }
}

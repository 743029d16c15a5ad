namespace Encore.EDI.DataContainers.Types.People
{
    /// <summary>A user in the role of a clinical assistant.</summary>
    public class ClinicalAssistant : User
    {
    }
}

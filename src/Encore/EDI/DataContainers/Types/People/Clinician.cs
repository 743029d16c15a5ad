namespace Encore.EDI.DataContainers.Types.People
{
    /// <summary>A user in the role of a clinician.</summary>
    public class Clinician : User
    {
    }
}

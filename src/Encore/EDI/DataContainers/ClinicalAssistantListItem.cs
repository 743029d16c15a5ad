namespace Encore.EDI.DataContainers
{
    /// <summary>A clinical assistant in an EDI entity list.</summary>
    public class ClinicalAssistantListItem : EntityListItem
    {
    }
}

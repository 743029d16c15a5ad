/*
 * A clinical assistant in an EDI entity list, with no members beyond EntityListItem.
 */
namespace Encore.EDI.DataContainers
{
    public class ClinicalAssistantListItem : EntityListItem
    {
    }
}

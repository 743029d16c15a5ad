/*
 * A clinical assistant exchanged by EDI, carrying only User's fields.
 */
namespace Encore.EDI.DataContainers.Types.People
{
    public class ClinicalAssistant : User
    {
    }
}

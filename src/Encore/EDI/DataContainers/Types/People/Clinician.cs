/*
 * A clinician exchanged by EDI, carrying only the fields of User.
 */
namespace Encore.EDI.DataContainers.Types.People
{
    public class Clinician : User
    {
    }
}

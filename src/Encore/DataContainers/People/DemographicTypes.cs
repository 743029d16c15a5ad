/*
 * Code lists for a patient's gender, marital status and preferred contact method; each starts at 0
 * for unknown or none.
 */
namespace Encore.DataContainers.People
{
    public enum GenderType
    {
        Unknown = 0,
        Male = 1,
        Female = 2
    }

    public enum MaritalStatusType
    {
        Unknown = 0,
        Single = 1,
        Married = 2,
        Divorced = 3,
        Widowed = 4
    }

    public enum PreferredContactMethods
    {
        None = 0,
        Phone = 1,
        Email = 2,
        Mail = 3
    }
}

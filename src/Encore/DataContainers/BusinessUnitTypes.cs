/*
 * Kinds of company and office, each with Unassigned as 0; UserDataAccess sends an OfficeTypes
 * value to SQL as its int.
 */
namespace Encore.DataContainers
{
    public enum CompanyTypes
    {
        Unassigned = 0,
        DME = 1,
        ASP = 2,
        SPC = 3,
        Production = 4,
        Simulation = 5,
        SiteSpecific = 6,
        Trial = 7
    }

    public enum OfficeTypes
    {
        Unassigned = 0,
        DME = 1,
        SleepCenter = 2,
        Production = 3
    }
}

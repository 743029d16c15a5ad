using System;

namespace Encore.DataContainers.SR
{
    /// <summary>
    /// An insurance provider with its resupply setting: the months between the mask replacements it pays for.
    /// </summary>
    public class SRInsuranceProvider
    {
        public Guid InsuranceProviderGUID { get; set; }
        public string Name { get; set; }
        public int? ReplacementMonths { get; set; }
    }
}

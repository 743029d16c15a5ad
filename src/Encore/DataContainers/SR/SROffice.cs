using System;

namespace Encore.DataContainers.SR
{
    /// <summary>
    /// An office with its resupply setting: the phone number patients are given to call back.
    /// </summary>
    public class SROffice
    {
        public Guid OfficeGUID { get; set; }
        public string Name { get; set; }
        public string ContactPhone { get; set; }
    }
}

namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// One parameter of a device model in a country, e.g. its maximum pressure there.
    /// </summary>
    public class CountryParameter
    {
        /// <summary>The numeric (ISO 3166) country code.</summary>
        public int Country { get; set; }

        public string Name { get; set; }

        /// <summary>The parameter's value in the country.</summary>
        public string Value { get; set; }
    }
}

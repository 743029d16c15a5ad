namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// One prescribed device setting: its name and value.
    /// </summary>
    public class Setting
    {
        public string Name { get; set; }
        /// <summary>
        /// Untyped; readers must convert CurrentValue to the type they expect.
        /// </summary>
        public object CurrentValue { get; set; }
    }
}

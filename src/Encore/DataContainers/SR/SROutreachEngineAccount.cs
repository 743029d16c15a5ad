namespace Encore.DataContainers.SR
{
    /// <summary>
    /// An account of the outreach engine that contacts patients for supply replacement.
    /// </summary>
    public class SROutreachEngineAccount
    {
        public int AccountId { get; set; }
        public string Name { get; set; }
    }
}

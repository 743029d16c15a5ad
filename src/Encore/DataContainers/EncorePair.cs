namespace Encore.DataContainers
{
    /// <summary>
    /// Two values that belong together, e.g. a list item's id and name.
    /// </summary>
    public class EncorePair<TFirst, TSecond>
    {
        public TFirst First { get; set; }
        public TSecond Second { get; set; }
    }
}

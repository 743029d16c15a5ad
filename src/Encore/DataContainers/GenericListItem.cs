namespace Encore.DataContainers
{
    /// <summary>
    /// An id and the text a pick list shows for it.
    /// </summary>
    public class GenericListItem
    {
        public int Id { get; set; }
        public string DataValue { get; set; }
    }
}

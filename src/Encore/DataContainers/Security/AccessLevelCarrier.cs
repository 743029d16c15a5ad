namespace Encore.DataContainers.Security
{
    /// <summary>
    /// An item with what the signed-in user may do with it.
    /// </summary>
    public class AccessLevelCarrier<T>
    {
        public AccessLevelCarrier(T item, AccessLevelTypes accessLevel)
        {
            Item = item;
            AccessLevel = accessLevel;
        }

        public T Item { get; private set; }
        public AccessLevelTypes AccessLevel { get; set; }
    }
}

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

    /// <summary>
    /// What a user may do with an item, each level allowing the ones before it.
    /// </summary>
    public enum AccessLevelTypes
    {
        None = 0,
        View = 1,
        Edit = 2,
        Delete = 3
    }
}

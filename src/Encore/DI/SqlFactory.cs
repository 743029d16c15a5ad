namespace Encore.DI
{
    /// <summary>
    /// Creates data access objects by their interface: IXxx is the object registered as "Xxx".
    /// </summary>
    public static class SqlFactory
    {
        /// <summary>A new object registered under the interface's name without its leading I.</summary>
        public static T GetObject<T>()
        {
            return (T)DIContext.GetObject(typeof(T).Name.Substring(1));
        }
    }
}

namespace Encore.EDI.DataContainers.Import
{
    /// <summary>The outcome of a user an EDI client sent, with the first password Encore gave it.</summary>
    public class ImportedUserEntity : ImportedEntity
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}

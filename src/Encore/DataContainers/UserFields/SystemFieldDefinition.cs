namespace Encore.DataContainers.UserFields
{
    /// <summary>
    /// A field Encore itself keeps for a kind of record, with the default value a company gives it.
    /// </summary>
    public class SystemFieldDefinition
    {
        public int CompanyId { get; set; }
        public UserFieldDefinitionEntity Entity { get; set; }
        public string FieldName { get; set; }
        public string DefaultValue { get; set; }
    }
}

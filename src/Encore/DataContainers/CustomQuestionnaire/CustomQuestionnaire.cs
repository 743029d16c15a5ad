namespace Encore.DataContainers.CustomQuestionnaire
{
    /// <summary>
    /// A questionnaire template a company writes for its patients.
    /// </summary>
    public class CustomQuestionnaire
    {
        /// <summary>The template's id; 0 for a template not stored yet.</summary>
        public int QuestionnaireTemplateID { get; set; }

        public int CompanyId { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; } = true;
    }

    /// <summary>
    /// A question of a questionnaire template.
    /// </summary>
    public class CustomQuestion
    {
        public int QuestionId { get; set; }
        public int QuestionnaireTemplateID { get; set; }
        public string Text { get; set; }
        public int Order { get; set; }
    }
}

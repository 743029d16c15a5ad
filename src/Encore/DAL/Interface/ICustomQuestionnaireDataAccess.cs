using System.Collections.Generic;
using Encore.DataContainers.CustomQuestionnaire;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// A company's questionnaire templates and their ordered questions.
    /// </summary>
    public interface ICustomQuestionnaireDataAccess
    {
        /// <summary>A company's templates by name, only the active ones when asked.</summary>
        IList<CustomQuestionnaire> GetTemplates(int companyId, bool activeOnly);

        /// <summary>Stores a new template (id 0) or its changes, and replaces its questions; sets the ids.</summary>
        void SaveTemplate(CustomQuestionnaire template, IList<CustomQuestion> questions);

        /// <summary>A template's questions in order.</summary>
        IList<CustomQuestion> GetQuestions(int questionnaireTemplateID);

        /// <summary>
        /// Changes only the active flag. GetTemplates with activeOnly leaves out templates switched
        /// off here.
        /// </summary>
        void SetTemplateActive(int questionnaireTemplateID, bool active);
    }
}

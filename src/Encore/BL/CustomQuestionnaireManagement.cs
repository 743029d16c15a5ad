/*
 * Reads and stores a company's questionnaire templates through a single shared instance. Reads
 * pick the company either from a patient or from the signed-in user, and saving always stamps the
 * signed-in user's company on the template.
 */
using System.Collections.Generic;
using Encore.DAL.Interface;
using Encore.DataContainers.CustomQuestionnaire;
using Encore.DI;
using Encore.Security;

namespace Encore.BL
{
    /// <summary>
    /// The questionnaire templates a company writes for its patients.
    /// </summary>
    public class CustomQuestionnaireManagement
    {
        /// <summary>
        /// Created eagerly once; GetInstance always returns this same object.
        /// </summary>
        private static readonly CustomQuestionnaireManagement _instance = new CustomQuestionnaireManagement();

        /// <summary>
        /// Resolved once when the instance is built and then shared by every caller of the
        /// instance.
        /// </summary>
        private readonly ICustomQuestionnaireDataAccess _dataAccess = (ICustomQuestionnaireDataAccess)DIContext.GetObject("CustomQuestionnaireDataAccess");

        public static CustomQuestionnaireManagement GetInstance()
        {
            return _instance;
        }

        /// <summary>The active templates of the patient's company.</summary>
        public IList<CustomQuestionnaire> GetActiveTemplates(int patientID)
        {
            // The company is looked up from the patient, and true limits the result to active
            // templates.
            return _dataAccess.GetTemplates(((IPatientDataAccess)DIContext.GetObject("PatientDataAccess")).GetPatientCompanyId(patientID), true);
        }

        /// <summary>All templates of the signed-in user's company.</summary>
        public IList<CustomQuestionnaire> GetQuestionnaireTemplates()
        {
            // false returns active and inactive templates alike.
            return _dataAccess.GetTemplates(SecurityFactory.GetSecurityBaseInstance().CurrentUserCompanyID, false);
        }

        /// <summary>Stores a template of the signed-in user's company with its questions.</summary>
        public void SaveQuestionnaireTemplate(CustomQuestionnaire customQuestionnaire, IList<CustomQuestion> questions)
        {
            // Any company id the caller set is overwritten, so a template can only be saved under
            // the signed-in user's own company.
            customQuestionnaire.CompanyId = SecurityFactory.GetSecurityBaseInstance().CurrentUserCompanyID;
            _dataAccess.SaveTemplate(customQuestionnaire, questions);
        }

        public IList<CustomQuestion> GetTemplateQuestions(int questionnaireTemplateID)
        {
            return _dataAccess.GetQuestions(questionnaireTemplateID);
        }

        public void UpdateQuestionnaireTemplateStatus(int questionnaireTemplateID, bool active)
        {
            _dataAccess.SetTemplateActive(questionnaireTemplateID, active);
        }
    }
}

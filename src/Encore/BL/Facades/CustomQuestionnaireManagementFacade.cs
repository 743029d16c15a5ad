/*
 * Exposes the questionnaire template operations as static calls that go to one shared
 * CustomQuestionnaireManagement instance, fetched once by the static constructor. Every method
 * passes its arguments straight through and returns that instance's result unchanged, so no checks
 * or conversions happen here.
 */
using System.Collections.Generic;

namespace Encore.BL.Facades
{
    public static class CustomQuestionnaireManagementFacade
    {
        /// <summary>
        /// Set once, when the class is first used, and then reused by every call on every thread;
        /// whatever GetInstance returns at that moment stays in use from then on.
        /// </summary>
        private static Encore.BL.CustomQuestionnaireManagement _custQuestBO;

        static CustomQuestionnaireManagementFacade()
        {
            _custQuestBO = Encore.BL.CustomQuestionnaireManagement.GetInstance();
        }

        #region Call-through methods

        public static IList<Encore.DataContainers.CustomQuestionnaire.CustomQuestionnaire> GetActiveTemplates(int patientID)
        {
            // passes the result from the Encore.BL.CustomQuestionnaireManagement 
            return _custQuestBO.GetActiveTemplates(patientID);
        }
        
        public static IList<Encore.DataContainers.CustomQuestionnaire.CustomQuestionnaire> GetQuestionnaireTemplates()
        {
            // passes the result from the Encore.BL.CustomQuestionnaireManagement 
            return _custQuestBO.GetQuestionnaireTemplates();
        }

        /// <summary>
        /// The template and its question list are handed over together in a single call to the
        /// business object.
        /// </summary>
        public static void SaveQuestionnaireTemplate(Encore.DataContainers.CustomQuestionnaire.CustomQuestionnaire customQuestionnaire,
            IList<Encore.DataContainers.CustomQuestionnaire.CustomQuestion> questions)
        {
            _custQuestBO.SaveQuestionnaireTemplate(customQuestionnaire, questions);
        }
        
        public static IList<Encore.DataContainers.CustomQuestionnaire.CustomQuestion> GetTemplateQuestions(int questionnaireTemplateID)
        {
            return _custQuestBO.GetTemplateQuestions(questionnaireTemplateID);
        }

        public static void UpdateQuestionnaireTemplateStatus(int questionnaireTemplateID, bool active)
        {
            _custQuestBO.UpdateQuestionnaireTemplateStatus(questionnaireTemplateID, active);
        }

        #endregion
    }
}

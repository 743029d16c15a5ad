using System.Linq;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DI;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Questionnaires
{
    /// <summary>
    /// Checks, scores and stores questionnaires.
    /// </summary>
    internal static class QuestionnaireScoring
    {
        /// <summary>
        /// Stores the questionnaire when it has the number of answers its type asks, each in range; the score is
        /// the FOSQ score (the mean of the subscale means of the answered questions, times 5) when subscale sizes
        /// are given, else the sum of the answers (ESS).
        /// </summary>
        internal static ValidationResults Save(QuestionnaireData data, string type, int minimum, int maximum, int[] subscaleSizes, int questionCount)
        {
            ValidationResults results = new ValidationResults();
            if (data.Answers == null || data.Answers.Length != questionCount)
            {
                results.AddResult(new ValidationResult("errQuestionnaireIncomplete", data, "errQuestionnaireIncomplete", null, null));
                return results;
            }
            if (data.Answers.Any(a => a < minimum || a > maximum))
            {
                results.AddResult(new ValidationResult("errQuestionnaireAnswerOutOfRange", data, "errQuestionnaireAnswerOutOfRange", null, null));
                return results;
            }
            if (subscaleSizes == null)
            {
                data.Score = data.Answers.Sum();
            }
            else
            {
                // 0 answers "not applicable": left out of the subscale means; subscales without answers are left out of the score
                int start = 0;
                var subscaleMeans = subscaleSizes.Select(size =>
                {
                    int[] answered = data.Answers.Skip(start).Take(size).Where(a => a > 0).ToArray();
                    start += size;
                    return answered.Length > 0 ? answered.Average() : (double?)null;
                }).Where(m => m.HasValue).ToList();
                if (subscaleMeans.Count == 0)
                {
                    results.AddResult(new ValidationResult("errQuestionnaireIncomplete", data, "errQuestionnaireIncomplete", null, null));
                    return results;
                }
                data.Score = subscaleMeans.Average().Value * 5;
            }
            ((IPatientDataAccess)DIContext.GetObject("PatientDataAccess")).AddQuestionnaire(data, type);
            return results;
        }
    }
}

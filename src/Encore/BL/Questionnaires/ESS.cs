using Encore.BL.Interface.ESS;
using Encore.DataContainers;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Questionnaires
{
    /// <summary>
    /// The Epworth Sleepiness Scale: 8 situations each answered 0 to 3; the score is their sum (0 to 24).
    /// </summary>
    public class ESS : IESS
    {
        public ESSData Data { get; set; }

        public ValidationResults Save()
        {
            return QuestionnaireScoring.Save(Data, "ESS", 0, 3, null, 8);
        }
    }
}

using Encore.BL.Interface.FOSQ;
using Encore.DataContainers;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Questionnaires
{
    /// <summary>
    /// The 30-question FOSQ: subscales general productivity (8), social outcome (2), activity level (9),
    /// vigilance (7) and intimacy (4), in question order.
    /// </summary>
    public class FOSQ : IFOSQ
    {
        public FOSQData Data { get; set; }

        public ValidationResults Save()
        {
            return QuestionnaireScoring.Save(Data, "FOSQ", 0, 4, new[] { 8, 2, 9, 7, 4 }, 30);
        }
    }
}

using Encore.BL.Interface.ShortFOSQ;
using Encore.DataContainers;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Questionnaires
{
    /// <summary>
    /// The 10-question FOSQ: subscales general productivity (2), social outcome (1), activity level (3),
    /// vigilance (3) and intimacy (1), in question order.
    /// </summary>
    public class ShortFOSQ : IShortFOSQ
    {
        public ShortFOSQData Data { get; set; }

        public ValidationResults Save()
        {
            return QuestionnaireScoring.Save(Data, "ShortFOSQ", 0, 4, new[] { 2, 1, 3, 3, 1 }, 10);
        }
    }
}

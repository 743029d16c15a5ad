using System;

namespace Encore.DataContainers
{
    /// <summary>
    /// A questionnaire a patient answered: the answers in question order and the score they give.
    /// </summary>
    public abstract class QuestionnaireData
    {
        public int QuestionnaireId { get; set; }
        public int PatientID { get; set; }
        public DateTime DateTaken { get; set; }
        public int[] Answers { get; set; }

        /// <summary>The score, set when the questionnaire is saved.</summary>
        public double Score { get; set; }
    }

    /// <summary>The Functional Outcomes of Sleep Questionnaire, 30 questions answered 1 to 4, or 0 when not applicable.</summary>
    public class FOSQData : QuestionnaireData
    {
    }

    /// <summary>The short Functional Outcomes of Sleep Questionnaire, 10 questions answered 1 to 4, or 0 when not applicable.</summary>
    public class ShortFOSQData : QuestionnaireData
    {
    }

    /// <summary>The Epworth Sleepiness Scale, 8 situations each answered 0 to 3.</summary>
    public class ESSData : QuestionnaireData
    {
    }
}

using Encore.DataContainers;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Interface.FOSQ
{
    public interface IFOSQ
    {
        /// <summary>
        /// The answers that Save checks, scores and stores.
        /// </summary>
        FOSQData Data { get; set; }

        /// <summary>Checks and scores the answers, and stores them when they are complete and in range.</summary>
        ValidationResults Save();
    }
}

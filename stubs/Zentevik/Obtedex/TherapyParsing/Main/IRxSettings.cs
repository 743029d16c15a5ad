// Stand-in for the prescription-settings interface of the maker's encoder (Zentevik.Obtedex.TherapyParsing),
// which no package registry serves: what the encoder reads of a prescription, written from Encore's callers.
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyParsing.Main
{
    /// <summary>
    /// A prescription as the encoder reads it: setting names and values in the invariant culture.
    /// </summary>
    public interface IRxSettings
    {
        IEnumerable<KeyValuePair<string, string>> RxSettings { get; }
    }
}

/*
 * Indexable, countable and enumerable list of parameter values of any type.
 */
using System.Collections.Generic;

namespace EvtBaseLibrary
{
    public interface IParamList : IEnumerable<object>
    {
        object this[int index] { get; set; }

        int Count { get; }
    }
}

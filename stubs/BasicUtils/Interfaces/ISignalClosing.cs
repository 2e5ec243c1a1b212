// Stands in for the maker's BasicUtils library: only the members the program uses.
using System;

namespace BasicUtils.Interfaces
{
    /// <summary>
    /// A panel that asks its host to close it.
    /// </summary>
    public interface ISignalClosing
    {
        event EventHandler ClosingSignal;
    }
}

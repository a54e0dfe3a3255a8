using System;

namespace App
{
    /// <summary>
    /// Progress of one kind of data (contacts, photos...) in a backup, recovery or transfer: the
    /// status and notices of IProcessReporter, and the share of the current file through
    /// IProgress (0..1).
    /// </summary>
    public interface DataItemProgress : IProcessReporter, IProgress<double>
    {
    }
}

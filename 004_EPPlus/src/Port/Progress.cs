/*
 * Adds nothing to System.Progress; both constructors just forward to the base.
 */
using System;

namespace EPPlus.Port;

public class Progress<T> : System.Progress<T>, IProgress<T>
{
    public Progress()
    {
    }

    public Progress(Action<T> handler)
        : base(handler)
    {
    }
}

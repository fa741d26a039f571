// Stand-in for the maker's DATK toolkit (Microsoft.WindowsCE.Datk, not served): its exceptions.
using System;

namespace Microsoft.WindowsCE.Datk
{
    /// <summary>
    /// A DATK call failed, e.g. the window-tree file is missing or malformed.
    /// </summary>
    public class DatkException : Exception
    {
        public DatkException(string message) : base(message) { }
        public DatkException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// No window matched a WindowFinder (FindControls(true), FindForms(true)).
    /// </summary>
    public class WindowNotFoundException : DatkException
    {
        public WindowNotFoundException(string message, Control window) : base(message)
        {
            Window = window;
        }

        /// <summary>
        /// The window under which the missing one was looked for; null when it was looked for among all windows.
        /// </summary>
        public Control Window { get; private set; }
    }
}

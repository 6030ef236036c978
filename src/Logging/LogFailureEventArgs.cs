/*
 * Event arguments that carry one error message, set once in the constructor.
 */
using System;

namespace wellevia.Logging
{
    public class LogFailureEventArgs : EventArgs
    {
        public LogFailureEventArgs(string error)
        {
            Error = error;
        }

        public string Error { get; private set; }
    }
}

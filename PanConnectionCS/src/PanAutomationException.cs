using System;

namespace PanConnectionCS
{
    /// <summary>
    /// Ends a run with the error code that it carries.
    /// </summary>
    public class PanAutomationException : Exception
    {
        public PanAutomationException(RC rc)
            : base(rc.ToString())
        {
            RC = rc;
        }

        public RC RC { get; }
    }
}

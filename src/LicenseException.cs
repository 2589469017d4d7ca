using System;

namespace GalvoRix
{
    /// <summary>Thrown when the licence check fails; the message is HTML shown in the web part.</summary>
    public class LicenseException : Exception
    {
        public LicenseException(string message)
            : base(message)
        {
        }
    }
}

/*
 * Tells handlers whether authentication succeeded and, optionally, why.
 */
using System;

namespace Gem.Jabber
{
    public class AuthentificateEventArgs : EventArgs
    {
        public AuthentificateEventArgs(bool result, string reason = "")
        {
            Result = result;
            Reason = reason;
        }

        /// <summary>
        /// results authentification
        /// </summary>
        public bool Result { get; internal set; }

        /// <summary>
        /// Internal setters mean only this assembly can change the outcome after construction.
        /// </summary>
        public string Reason { get; internal set; }
    }
}

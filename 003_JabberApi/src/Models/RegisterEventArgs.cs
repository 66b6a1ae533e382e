/*
 * Carries a registration outcome to handlers as a string, read-only outside this assembly.
 */
using System;

namespace Gem.Jabber
{
    public class RegisterEventArgs : EventArgs
    {
        public RegisterEventArgs(string result)
        {
            Result = result;
        }

        public string Result { get; internal set; }
    }
}

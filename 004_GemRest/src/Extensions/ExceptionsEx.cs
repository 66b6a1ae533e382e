/*
 * Network exceptions with fixed messages. The timeout exception derives from
 * OperationCanceledException, so handlers for cancellation also catch it.
 */
using System;

namespace Gem.Rest {
    public class ConnectionTimeoutException : OperationCanceledException {
        private string msg = "Internet connection error." + Environment.NewLine + "Please check connection and rty again.";

        public ConnectionTimeoutException() {}

        public override string Message {
            get {
                return msg;
            }
        }

/// <summary>
/// Returns only the message, leaving out the type name and stack trace.
/// </summary>
public override string ToString() {
return Message;
}
    }

    public class ConnectionLostException : System.Net.WebException {
        private string msg = "Internet connection lost.";

        public ConnectionLostException() {}

        public override string Message {
            get {
                return msg;
            }
        }

public override string ToString() {
return Message;
}
    }
}

/*
 * Wraps a linked CancellationTokenSource with a retry budget. Each use of the -- operator spends
 * one retry, and once the count drops below zero the linked token is cancelled. Cancelling the
 * outer token also cancels it.
 */
using System.Threading;

namespace Gem.Rest {
    public class Cancellation {
        CancellationTokenSource cts;
        int retry;

        Cancellation(CancellationToken ct, int retry) {
            cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            this.retry = retry;
        }

        public CancellationToken Token {
            get {
                return cts.Token;
            }
        }

        /// <summary>
        /// Changes and returns the same instance, so both c-- and --c spend a retry on the shared
        /// object.
        /// </summary>
        public static Cancellation operator --(Cancellation cancell) {
            cancell.Tick();
            return cancell;
        }

        public static Cancellation Create(CancellationToken ct, int retry = 5) {
            return new Cancellation(ct, retry);
        }

        /// <summary>
        /// With the default of 5, the sixth tick brings retry to -1 and cancels the source.
        /// </summary>
        void Tick() {
            retry--;
            if (retry < 0) {
                cts.Cancel();
            }
        }
    }
    public static class CancellationEx {
        public static Cancellation GetCancellation(this CancellationToken ct, int retry = 5){
            return Cancellation.Create(ct, retry);
        }
    }
}

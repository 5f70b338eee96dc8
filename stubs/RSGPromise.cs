// Stand-in for RSG Promise (namespace RSG): a promise settles once; handlers attached before or
// after it settles run once, and a rejection skips Then handlers and reaches Catch.
using System;
using System.Collections.Generic;

namespace RSG {
    public interface IPromise {
        IPromise Then(Action onResolved);
        IPromise Catch(Action<Exception> onRejected);
    }

    public class Promise : IPromise {
        private enum State { Pending, Resolved, Rejected }

        private State state;
        private Exception rejection;
        private readonly List<(Action resolved, Action<Exception> rejected)> handlers = new List<(Action, Action<Exception>)>();

        public void Resolve() => Settle(State.Resolved, null);

        public void Reject(Exception exception) => Settle(State.Rejected, exception);

        private void Settle(State settled, Exception exception) {
            if (state != State.Pending) throw new InvalidOperationException($"Attempt to settle a promise that is already {state}");
            state = settled;
            rejection = exception;
            foreach (var handler in handlers) Run(handler);
            handlers.Clear();
        }

        private void Run((Action resolved, Action<Exception> rejected) handler) {
            if (state == State.Resolved) handler.resolved();
            else handler.rejected(rejection);
        }

        private void Subscribe(Action resolved, Action<Exception> rejected) {
            if (state == State.Pending) handlers.Add((resolved, rejected));
            else Run((resolved, rejected));
        }

        public IPromise Then(Action onResolved) {
            var next = new Promise();
            Subscribe(() => {
                try {
                    onResolved();
                } catch (Exception e) {
                    next.Reject(e);
                    return;
                }
                next.Resolve();
            }, next.Reject);
            return next;
        }

        public IPromise Catch(Action<Exception> onRejected) {
            var next = new Promise();
            Subscribe(next.Resolve, exception => {
                try {
                    onRejected(exception);
                } catch (Exception e) {
                    next.Reject(e);
                    return;
                }
                next.Resolve();
            });
            return next;
        }
    }
}

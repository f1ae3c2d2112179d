// Stand-in for RSG C# Promises (namespace RSG): Promise<T>/IPromise<T> and the non-generic Promise/IPromise.
// A promise is resolved or rejected once; handlers added before that run when it settles, handlers added
// after run at once. Then returns a new promise that settles with the handler's outcome (an exception thrown
// by a handler rejects it); rejections pass along a chain until a Catch or an onRejected handler takes them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RSG
{
    public enum PromiseState
    {
        Pending,
        Rejected,
        Resolved
    }

    public interface IPromiseInfo
    {
        int Id { get; }
        string Name { get; }
    }

    public class ExceptionEventArgs : EventArgs
    {
        internal ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public interface IRejectable
    {
        void Reject(Exception ex);
    }

    public interface IPendingPromise : IRejectable
    {
        int Id { get; }
        void Resolve();
        void ReportProgress(float progress);
    }

    public interface IPendingPromise<PromisedT> : IRejectable
    {
        int Id { get; }
        void Resolve(PromisedT value);
        void ReportProgress(float progress);
    }

    public interface IPromise
    {
        int Id { get; }
        IPromise WithName(string name);
        void Done(Action onResolved, Action<Exception> onRejected);
        void Done(Action onResolved);
        void Done();
        IPromise Catch(Action<Exception> onRejected);
        IPromise<ConvertedT> Then<ConvertedT>(Func<IPromise<ConvertedT>> onResolved);
        IPromise Then(Func<IPromise> onResolved);
        IPromise Then(Action onResolved);
        IPromise<ConvertedT> Then<ConvertedT>(Func<IPromise<ConvertedT>> onResolved, Func<Exception, IPromise<ConvertedT>> onRejected);
        IPromise Then(Func<IPromise> onResolved, Action<Exception> onRejected);
        IPromise Then(Action onResolved, Action<Exception> onRejected);
        IPromise ThenAll(Func<IEnumerable<IPromise>> chain);
        IPromise<IEnumerable<ConvertedT>> ThenAll<ConvertedT>(Func<IEnumerable<IPromise<ConvertedT>>> chain);
        IPromise ThenSequence(Func<IEnumerable<Func<IPromise>>> chain);
        IPromise ThenRace(Func<IEnumerable<IPromise>> chain);
        IPromise Finally(Action onComplete);
        IPromise ContinueWith(Func<IPromise> onResolved);
        IPromise Progress(Action<float> onProgress);
    }

    public interface IPromise<PromisedT>
    {
        int Id { get; }
        IPromise<PromisedT> WithName(string name);
        void Done(Action<PromisedT> onResolved, Action<Exception> onRejected);
        void Done(Action<PromisedT> onResolved);
        void Done();
        IPromise Catch(Action<Exception> onRejected);
        IPromise<PromisedT> Catch(Func<Exception, PromisedT> onRejected);
        IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved);
        IPromise Then(Func<PromisedT, IPromise> onResolved);
        IPromise Then(Action<PromisedT> onResolved);
        IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved, Func<Exception, IPromise<ConvertedT>> onRejected);
        IPromise Then(Func<PromisedT, IPromise> onResolved, Action<Exception> onRejected);
        IPromise Then(Action<PromisedT> onResolved, Action<Exception> onRejected);
        IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, ConvertedT> transform);
        IPromise<IEnumerable<ConvertedT>> ThenAll<ConvertedT>(Func<PromisedT, IEnumerable<IPromise<ConvertedT>>> chain);
        IPromise ThenAll(Func<PromisedT, IEnumerable<IPromise>> chain);
        IPromise<ConvertedT> ThenRace<ConvertedT>(Func<PromisedT, IEnumerable<IPromise<ConvertedT>>> chain);
        IPromise<PromisedT> Finally(Action onComplete);
        IPromise ContinueWith(Func<IPromise> onComplete);
        IPromise<ConvertedT> ContinueWith<ConvertedT>(Func<IPromise<ConvertedT>> onComplete);
        IPromise<PromisedT> Progress(Action<float> onProgress);
    }

    // Shared bookkeeping: ids, and the event raised for rejections that reach Done() unhandled.
    public static class PromiseHelpers
    {
        private static int s_nextId;

        internal static int NextId()
        {
            return ++s_nextId;
        }

        internal static void PropagateUnhandled(object sender, Exception ex)
        {
            EventHandler<ExceptionEventArgs> handler = Promise.UnhandledExceptionHandler;
            if (handler != null)
            {
                handler(sender, new ExceptionEventArgs(ex));
            }
        }
    }

    public class Promise : IPromise, IPendingPromise, IPromiseInfo
    {
        private readonly List<Action> m_resolveHandlers = new List<Action>();
        private readonly List<Action<Exception>> m_rejectHandlers = new List<Action<Exception>>();
        private readonly List<Action<float>> m_progressHandlers = new List<Action<float>>();
        private Exception m_rejectionException;

        /// <summary>
        /// Rejections that reach Done() unhandled are passed to this internal field, while RSG
        /// raises its public static Promise.UnhandledException event for them; when nothing has set
        /// the field, PropagateUnhandled drops the exception.
        /// </summary>
        internal static EventHandler<ExceptionEventArgs> UnhandledExceptionHandler;

        public Promise()
        {
            CurState = PromiseState.Pending;
            Id = PromiseHelpers.NextId();
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public PromiseState CurState { get; private set; }

        public IPromise WithName(string name)
        {
            Name = name;
            return this;
        }

        public void Resolve()
        {
            if (CurState != PromiseState.Pending)
            {
                throw new InvalidOperationException("Attempt to resolve a promise that is already in state: " + CurState + ", a promise can only be resolved when it is still in state: " + PromiseState.Pending);
            }
            CurState = PromiseState.Resolved;
            Action[] handlers = m_resolveHandlers.ToArray();
            _clearHandlers();
            foreach (Action handler in handlers)
            {
                handler();
            }
        }

        public void Reject(Exception ex)
        {
            if (CurState != PromiseState.Pending)
            {
                throw new InvalidOperationException("Attempt to reject a promise that is already in state: " + CurState + ", a promise can only be rejected when it is still in state: " + PromiseState.Pending);
            }
            m_rejectionException = ex;
            CurState = PromiseState.Rejected;
            Action<Exception>[] handlers = m_rejectHandlers.ToArray();
            _clearHandlers();
            foreach (Action<Exception> handler in handlers)
            {
                handler(ex);
            }
        }

        public void ReportProgress(float progress)
        {
            if (CurState != PromiseState.Pending)
            {
                throw new InvalidOperationException("Attempt to report progress on a promise that is already in state: " + CurState);
            }
            foreach (Action<float> handler in m_progressHandlers.ToArray())
            {
                handler(progress);
            }
        }

        private void _clearHandlers()
        {
            m_resolveHandlers.Clear();
            m_rejectHandlers.Clear();
            m_progressHandlers.Clear();
        }

        // Runs onResolved/onRejected when this promise settles (at once when it has already settled).
        internal void Subscribe(Action onResolved, Action<Exception> onRejected)
        {
            if (CurState == PromiseState.Resolved)
            {
                onResolved();
            }
            else if (CurState == PromiseState.Rejected)
            {
                onRejected(m_rejectionException);
            }
            else
            {
                m_resolveHandlers.Add(onResolved);
                m_rejectHandlers.Add(onRejected);
            }
        }

        internal void SubscribeProgress(Action<float> onProgress)
        {
            if (CurState == PromiseState.Pending)
            {
                m_progressHandlers.Add(onProgress);
            }
        }

        public void Done(Action onResolved, Action<Exception> onRejected)
        {
            Then(onResolved, onRejected).Catch(ex => PromiseHelpers.PropagateUnhandled(this, ex));
        }

        public void Done(Action onResolved)
        {
            Then(onResolved).Catch(ex => PromiseHelpers.PropagateUnhandled(this, ex));
        }

        public void Done()
        {
            Catch(ex => PromiseHelpers.PropagateUnhandled(this, ex));
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            Promise result = new Promise();
            Subscribe(
                () => result.Resolve(),
                ex =>
                {
                    try
                    {
                        onRejected(ex);
                        result.Resolve();
                    }
                    catch (Exception cbEx)
                    {
                        result.Reject(cbEx);
                    }
                });
            return result;
        }

        public IPromise<ConvertedT> Then<ConvertedT>(Func<IPromise<ConvertedT>> onResolved)
        {
            return Then(onResolved, null);
        }

        public IPromise Then(Func<IPromise> onResolved)
        {
            return Then(onResolved, null);
        }

        public IPromise Then(Action onResolved)
        {
            return Then(onResolved, null);
        }

        public IPromise<ConvertedT> Then<ConvertedT>(Func<IPromise<ConvertedT>> onResolved, Func<Exception, IPromise<ConvertedT>> onRejected)
        {
            Promise<ConvertedT> result = new Promise<ConvertedT>();
            Subscribe(
                () =>
                {
                    try
                    {
                        PromiseChain.Forward(onResolved(), result);
                    }
                    catch (Exception ex)
                    {
                        result.Reject(ex);
                    }
                },
                ex =>
                {
                    if (onRejected == null)
                    {
                        result.Reject(ex);
                        return;
                    }
                    try
                    {
                        PromiseChain.Forward(onRejected(ex), result);
                    }
                    catch (Exception cbEx)
                    {
                        result.Reject(cbEx);
                    }
                });
            return result;
        }

        public IPromise Then(Func<IPromise> onResolved, Action<Exception> onRejected)
        {
            Promise result = new Promise();
            Subscribe(
                () =>
                {
                    try
                    {
                        PromiseChain.Forward(onResolved(), result);
                    }
                    catch (Exception ex)
                    {
                        result.Reject(ex);
                    }
                },
                ex => PromiseChain.HandleRejection(ex, onRejected, result));
            return result;
        }

        public IPromise Then(Action onResolved, Action<Exception> onRejected)
        {
            Promise result = new Promise();
            Subscribe(
                () =>
                {
                    try
                    {
                        if (onResolved != null)
                        {
                            onResolved();
                        }
                        result.Resolve();
                    }
                    catch (Exception ex)
                    {
                        result.Reject(ex);
                    }
                },
                ex => PromiseChain.HandleRejection(ex, onRejected, result));
            return result;
        }

        public IPromise ThenAll(Func<IEnumerable<IPromise>> chain)
        {
            return Then(() => All(chain()));
        }

        public IPromise<IEnumerable<ConvertedT>> ThenAll<ConvertedT>(Func<IEnumerable<IPromise<ConvertedT>>> chain)
        {
            return Then(() => Promise<ConvertedT>.All(chain()));
        }

        public IPromise ThenSequence(Func<IEnumerable<Func<IPromise>>> chain)
        {
            return Then(() => Sequence(chain()));
        }

        public IPromise ThenRace(Func<IEnumerable<IPromise>> chain)
        {
            return Then(() => Race(chain()));
        }

        public IPromise Finally(Action onComplete)
        {
            Promise result = new Promise();
            Subscribe(
                () =>
                {
                    try
                    {
                        onComplete();
                        result.Resolve();
                    }
                    catch (Exception ex)
                    {
                        result.Reject(ex);
                    }
                },
                ex =>
                {
                    try
                    {
                        onComplete();
                        result.Reject(ex);
                    }
                    catch (Exception cbEx)
                    {
                        result.Reject(cbEx);
                    }
                });
            return result;
        }

        public IPromise ContinueWith(Func<IPromise> onComplete)
        {
            Promise result = new Promise();
            Action next = () =>
            {
                try
                {
                    PromiseChain.Forward(onComplete(), result);
                }
                catch (Exception ex)
                {
                    result.Reject(ex);
                }
            };
            Subscribe(next, ex => next());
            return result;
        }

        /// <summary>
        /// In this stub, progress only reaches handlers attached to the promise that reports it;
        /// RSG also passes progress on to the promises that Then, Catch, Finally and ContinueWith
        /// return. All, Race and Sequence here also report no combined progress.
        /// </summary>
        public IPromise Progress(Action<float> onProgress)
        {
            if (onProgress != null)
            {
                SubscribeProgress(onProgress);
            }
            return this;
        }

        public static IPromise Resolved()
        {
            Promise promise = new Promise();
            promise.Resolve();
            return promise;
        }

        // Resolves when every promise has resolved; rejects with the first rejection.
        public static IPromise All(IEnumerable<IPromise> promises)
        {
            IPromise[] array = promises.ToArray();
            if (array.Length == 0)
            {
                return Resolved();
            }
            int remaining = array.Length;
            Promise result = new Promise();
            foreach (IPromise promise in array)
            {
                promise.Then(
                    () =>
                    {
                        --remaining;
                        if (remaining <= 0 && result.CurState == PromiseState.Pending)
                        {
                            result.Resolve();
                        }
                    },
                    ex =>
                    {
                        if (result.CurState == PromiseState.Pending)
                        {
                            result.Reject(ex);
                        }
                    });
            }
            return result;
        }

        // Settles like the first of the promises to settle.
        public static IPromise Race(IEnumerable<IPromise> promises)
        {
            IPromise[] array = promises.ToArray();
            if (array.Length == 0)
            {
                throw new InvalidOperationException("At least 1 input promise must be provided for Race");
            }
            Promise result = new Promise();
            foreach (IPromise promise in array)
            {
                promise.Then(
                    () =>
                    {
                        if (result.CurState == PromiseState.Pending)
                        {
                            result.Resolve();
                        }
                    },
                    ex =>
                    {
                        if (result.CurState == PromiseState.Pending)
                        {
                            result.Reject(ex);
                        }
                    });
            }
            return result;
        }

        // Runs each function after the promise of the previous one resolved.
        public static IPromise Sequence(IEnumerable<Func<IPromise>> fns)
        {
            IPromise chain = Resolved();
            foreach (Func<IPromise> fn in fns)
            {
                Func<IPromise> step = fn;
                chain = chain.Then(step);
            }
            return chain;
        }
    }

    // Helpers that connect a handler's promise to the promise that Then returned.
    internal static class PromiseChain
    {
        /// <summary>
        /// When a handler returns null, this stub resolves the chained promise (the typed overload
        /// below resolves it with default(T)); in RSG, calling Then on the null result throws a
        /// NullReferenceException, which rejects the chained promise.
        /// </summary>
        internal static void Forward(IPromise source, Promise target)
        {
            if (source == null)
            {
                target.Resolve();
                return;
            }
            source.Then(() => target.Resolve(), ex => target.Reject(ex));
        }

        internal static void Forward<T>(IPromise<T> source, Promise<T> target)
        {
            if (source == null)
            {
                target.Resolve(default(T));
                return;
            }
            source.Then(value => target.Resolve(value), ex => target.Reject(ex));
        }

        internal static void HandleRejection(Exception ex, Action<Exception> onRejected, Promise target)
        {
            if (onRejected == null)
            {
                target.Reject(ex);
                return;
            }
            try
            {
                onRejected(ex);
                target.Resolve();
            }
            catch (Exception cbEx)
            {
                target.Reject(cbEx);
            }
        }
    }
}

// Stand-in for RSG C# Promises: the generic Promise<PromisedT>, a promise of a value (see Promise.cs).
using System;
using System.Collections.Generic;
using System.Linq;

namespace RSG
{
    public class Promise<PromisedT> : IPromise<PromisedT>, IPendingPromise<PromisedT>, IPromiseInfo
    {
        private readonly List<Action<PromisedT>> m_resolveHandlers = new List<Action<PromisedT>>();
        private readonly List<Action<Exception>> m_rejectHandlers = new List<Action<Exception>>();
        private readonly List<Action<float>> m_progressHandlers = new List<Action<float>>();
        private PromisedT m_resolveValue;
        private Exception m_rejectionException;

        public Promise()
        {
            CurState = PromiseState.Pending;
            Id = PromiseHelpers.NextId();
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public PromiseState CurState { get; private set; }

        /// <summary>
        /// In this stub, the name stays on this promise alone and is never copied to the promises
        /// that Then and the other chaining methods return, whereas RSG names those results after
        /// their source.
        /// </summary>
        public IPromise<PromisedT> WithName(string name)
        {
            Name = name;
            return this;
        }

        public void Resolve(PromisedT value)
        {
            if (CurState != PromiseState.Pending)
            {
                throw new InvalidOperationException("Attempt to resolve a promise that is already in state: " + CurState + ", a promise can only be resolved when it is still in state: " + PromiseState.Pending);
            }
            m_resolveValue = value;
            CurState = PromiseState.Resolved;
            Action<PromisedT>[] handlers = m_resolveHandlers.ToArray();
            _clearHandlers();
            foreach (Action<PromisedT> handler in handlers)
            {
                handler(value);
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
        internal void Subscribe(Action<PromisedT> onResolved, Action<Exception> onRejected)
        {
            if (CurState == PromiseState.Resolved)
            {
                onResolved(m_resolveValue);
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

        public void Done(Action<PromisedT> onResolved, Action<Exception> onRejected)
        {
            Then(onResolved, onRejected).Catch(ex => PromiseHelpers.PropagateUnhandled(this, ex));
        }

        public void Done(Action<PromisedT> onResolved)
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
                value => result.Resolve(),
                ex => PromiseChain.HandleRejection(ex, onRejected, result));
            return result;
        }

        public IPromise<PromisedT> Catch(Func<Exception, PromisedT> onRejected)
        {
            Promise<PromisedT> result = new Promise<PromisedT>();
            Subscribe(
                value => result.Resolve(value),
                ex =>
                {
                    try
                    {
                        result.Resolve(onRejected(ex));
                    }
                    catch (Exception cbEx)
                    {
                        result.Reject(cbEx);
                    }
                });
            return result;
        }

        public IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved)
        {
            return Then(onResolved, null);
        }

        public IPromise Then(Func<PromisedT, IPromise> onResolved)
        {
            return Then(onResolved, null);
        }

        public IPromise Then(Action<PromisedT> onResolved)
        {
            return Then(onResolved, null);
        }

        public IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved, Func<Exception, IPromise<ConvertedT>> onRejected)
        {
            Promise<ConvertedT> result = new Promise<ConvertedT>();
            Subscribe(
                value =>
                {
                    try
                    {
                        PromiseChain.Forward(onResolved(value), result);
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

        public IPromise Then(Func<PromisedT, IPromise> onResolved, Action<Exception> onRejected)
        {
            Promise result = new Promise();
            Subscribe(
                value =>
                {
                    try
                    {
                        PromiseChain.Forward(onResolved(value), result);
                    }
                    catch (Exception ex)
                    {
                        result.Reject(ex);
                    }
                },
                ex => PromiseChain.HandleRejection(ex, onRejected, result));
            return result;
        }

        public IPromise Then(Action<PromisedT> onResolved, Action<Exception> onRejected)
        {
            Promise result = new Promise();
            Subscribe(
                value =>
                {
                    try
                    {
                        if (onResolved != null)
                        {
                            onResolved(value);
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

        public IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, ConvertedT> transform)
        {
            Promise<ConvertedT> result = new Promise<ConvertedT>();
            Subscribe(
                value =>
                {
                    try
                    {
                        result.Resolve(transform(value));
                    }
                    catch (Exception ex)
                    {
                        result.Reject(ex);
                    }
                },
                ex => result.Reject(ex));
            return result;
        }

        public IPromise<IEnumerable<ConvertedT>> ThenAll<ConvertedT>(Func<PromisedT, IEnumerable<IPromise<ConvertedT>>> chain)
        {
            return Then(value => Promise<ConvertedT>.All(chain(value)));
        }

        public IPromise ThenAll(Func<PromisedT, IEnumerable<IPromise>> chain)
        {
            return Then(value => Promise.All(chain(value)));
        }

        public IPromise<ConvertedT> ThenRace<ConvertedT>(Func<PromisedT, IEnumerable<IPromise<ConvertedT>>> chain)
        {
            return Then(value => Promise<ConvertedT>.Race(chain(value)));
        }

        public IPromise<PromisedT> Finally(Action onComplete)
        {
            Promise<PromisedT> result = new Promise<PromisedT>();
            Subscribe(
                value =>
                {
                    try
                    {
                        onComplete();
                        result.Resolve(value);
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
            Subscribe(value => next(), ex => next());
            return result;
        }

        public IPromise<ConvertedT> ContinueWith<ConvertedT>(Func<IPromise<ConvertedT>> onComplete)
        {
            Promise<ConvertedT> result = new Promise<ConvertedT>();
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
            Subscribe(value => next(), ex => next());
            return result;
        }

        /// <summary>
        /// In this stub, progress stays on the promise it is reported to: the promises that Then,
        /// Catch, Finally, All and Race return never report any. In RSG, a promise made by Then
        /// passes on the progress of its source, and All reports the average progress of its
        /// inputs. Handlers that code registers on a derived promise therefore never run here.
        /// </summary>
        public IPromise<PromisedT> Progress(Action<float> onProgress)
        {
            if (onProgress != null && CurState == PromiseState.Pending)
            {
                m_progressHandlers.Add(onProgress);
            }
            return this;
        }

        public static IPromise<PromisedT> Resolved(PromisedT promisedValue)
        {
            Promise<PromisedT> promise = new Promise<PromisedT>();
            promise.Resolve(promisedValue);
            return promise;
        }

        // Resolves with every value, in the order of the promises, once all resolved; rejects with the first rejection.
        public static IPromise<IEnumerable<PromisedT>> All(IEnumerable<IPromise<PromisedT>> promises)
        {
            IPromise<PromisedT>[] array = promises.ToArray();
            if (array.Length == 0)
            {
                return Promise<IEnumerable<PromisedT>>.Resolved(Enumerable.Empty<PromisedT>());
            }
            int remaining = array.Length;
            PromisedT[] results = new PromisedT[array.Length];
            Promise<IEnumerable<PromisedT>> result = new Promise<IEnumerable<PromisedT>>();
            for (int i = 0; i < array.Length; i++)
            {
                int index = i;
                array[i].Then(
                    value =>
                    {
                        results[index] = value;
                        --remaining;
                        if (remaining <= 0 && result.CurState == PromiseState.Pending)
                        {
                            result.Resolve(results);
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
        public static IPromise<PromisedT> Race(IEnumerable<IPromise<PromisedT>> promises)
        {
            IPromise<PromisedT>[] array = promises.ToArray();
            if (array.Length == 0)
            {
                throw new InvalidOperationException("At least 1 input promise must be provided for Race");
            }
            Promise<PromisedT> result = new Promise<PromisedT>();
            foreach (IPromise<PromisedT> promise in array)
            {
                promise.Then(
                    value =>
                    {
                        if (result.CurState == PromiseState.Pending)
                        {
                            result.Resolve(value);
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
    }
}

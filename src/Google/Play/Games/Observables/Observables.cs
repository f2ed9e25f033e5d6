/*
 * Provides an async observable value: MutableObservable keeps the current state and a list of
 * subscriber callbacks. A single lock on that list guards both the state and the list. Commit
 * swaps the state and takes a snapshot of the subscribers under the lock, then calls them outside
 * it and returns a task that completes when all of them finish.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Google.Play.Games.Observables
{
    /// <summary>
    /// A value that changes over time; each subscriber is called with every committed value.
    /// </summary>
    public interface IAsyncObservable<out T>
    {
        T GetCurrentState();

        IDisposable Subscribe(Func<T, Task> observer);
    }

    /// <summary>
    /// Holds the current value and hands each new one to the subscribers, in subscription order.
    /// </summary>
    public class MutableObservable<T> : IAsyncObservable<T>
    {
        private readonly List<Func<T, Task>> _observers = new List<Func<T, Task>>();
        private T _state;

        public MutableObservable(T initialState)
        {
            _state = initialState;
        }

        public T GetCurrentState()
        {
            lock (_observers)
            {
                return _state;
            }
        }

        public IDisposable Subscribe(Func<T, Task> observer)
        {
            lock (_observers)
            {
                _observers.Add(observer);
            }

            // Disposing removes the first matching delegate; a delegate subscribed twice needs two
            // disposals to stop both calls.
            return new Subscription(() =>
            {
                lock (_observers)
                {
                    _observers.Remove(observer);
                }
            });
        }

        /// <summary>
        /// The observers run on the caller's thread up to their first await. One that throws
        /// synchronously makes Commit throw, and the observers after it in the snapshot are not
        /// called. A subscriber added after the snapshot misses this value.
        /// </summary>
        public Task Commit(T newState)
        {
            Func<T, Task>[] observers;
            lock (_observers)
            {
                _state = newState;
                observers = _observers.ToArray();
            }

            return Task.WhenAll(Array.ConvertAll(observers, observer => observer(newState)));
        }

        private sealed class Subscription : IDisposable
        {
            private Action? _unsubscribe;

            public Subscription(Action unsubscribe)
            {
                _unsubscribe = unsubscribe;
            }

            /// <summary>
            /// Clearing the delegate makes a second Dispose do nothing.
            /// </summary>
            public void Dispose()
            {
                _unsubscribe?.Invoke();
                _unsubscribe = null;
            }
        }
    }
}

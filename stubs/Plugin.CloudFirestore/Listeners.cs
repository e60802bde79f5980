// Stand-in for the Plugin.CloudFirestore package (not served here): live listeners on a document
// or a query, which emit after every commit that changes what they watch.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Plugin.CloudFirestore
{
    /// <summary>
    /// A listener's emissions are worked out while the store is locked and queued; the queue is
    /// emptied after the lock is released: posted in order to the SynchronizationContext the
    /// subscriber was on (the app's main thread, as on a phone), or without one run by the
    /// committing thread, one thread at a time, in order. Disposing stops it.
    /// </summary>
    internal abstract class Watcher : IDisposable
    {
        private readonly Queue<Action> _pending = new Queue<Action>();
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private bool _draining;
        private volatile bool _disposed;

        /// <summary>
        /// Called with the store locked, after a commit that wrote these document paths, or with
        /// null when the listener starts. Returns whether something was queued.
        /// </summary>
        public abstract bool Check(ICollection<string> writtenPaths);

        public void Drain()
        {
            if (_context != null)
            {
                List<Action> emits;
                lock (_pending)
                {
                    emits = _pending.ToList();
                    _pending.Clear();
                }

                foreach (var emit in emits)
                {
                    _context.Post(_ =>
                    {
                        if (!_disposed)
                        {
                            emit();
                        }
                    }, null);
                }

                return;
            }

            lock (_pending)
            {
                if (_draining)
                {
                    return;
                }

                _draining = true;
            }

            try
            {
                while (true)
                {
                    Action emit;
                    lock (_pending)
                    {
                        if (_pending.Count == 0 || _disposed)
                        {
                            _pending.Clear();
                            _draining = false;
                            return;
                        }

                        emit = _pending.Dequeue();
                    }

                    emit();
                }
            }
            catch
            {
                lock (_pending)
                {
                    _draining = false;
                }

                throw;
            }
        }

        public void Dispose()
        {
            _disposed = true;
            Store.Instance.Unwatch(this);
        }

        protected void Post(Action emit)
        {
            lock (_pending)
            {
                _pending.Enqueue(emit);
            }
        }
    }

    /// <summary>
    /// Emits the document when it starts and whenever a commit changes it (created, changed,
    /// deleted).
    /// </summary>
    internal sealed class DocumentWatcher : Watcher
    {
        private readonly DocumentReference _document;
        private readonly IObserver<IDocumentSnapshot> _observer;
        private Dictionary<string, object> _last;

        public DocumentWatcher(DocumentReference document, IObserver<IDocumentSnapshot> observer)
        {
            _document = document;
            _observer = observer;
        }

        public override bool Check(ICollection<string> writtenPaths)
        {
            var current = Store.Instance.Get(_document.Path);
            if (writtenPaths != null && (!writtenPaths.Contains(_document.Path) || Values.SameFields(current, _last)))
            {
                return false;
            }

            _last = current;
            var snapshot = new DocumentSnapshot(_document, current);
            Post(() => _observer.OnNext(snapshot));
            return true;
        }
    }

    /// <summary>
    /// Runs the query when it starts and after each commit to its collection, and emits what
    /// <c>changes</c> makes of the result before (null at the start) and now.
    /// </summary>
    internal sealed class QueryWatcher<T> : Watcher
    {
        private readonly Query _query;
        private readonly Func<List<DocumentSnapshot>, List<DocumentSnapshot>, IEnumerable<T>> _changes;
        private readonly IObserver<T> _observer;
        private List<DocumentSnapshot> _last;

        public QueryWatcher(Query query, Func<List<DocumentSnapshot>, List<DocumentSnapshot>, IEnumerable<T>> changes, IObserver<T> observer)
        {
            _query = query;
            _changes = changes;
            _observer = observer;
        }

        public override bool Check(ICollection<string> writtenPaths)
        {
            if (writtenPaths != null && !writtenPaths.Any(p => Store.ParentOf(p) == _query.CollectionPath))
            {
                return false;
            }

            var before = _last;
            _last = _query.Run();
            var emissions = _changes(before, _last).ToList();
            foreach (var emission in emissions)
            {
                Post(() => _observer.OnNext(emission));
            }

            return emissions.Count > 0;
        }
    }

    /// <summary>
    /// What a query listener emits, from the result before (null at the start) and now.
    /// </summary>
    internal static class ResultChanges
    {
        /// <summary>
        /// The whole result, at the start and whenever a document joins, leaves, moves or changes.
        /// </summary>
        public static IEnumerable<IQuerySnapshot> Snapshots(List<DocumentSnapshot> before, List<DocumentSnapshot> now)
        {
            var same = before != null && before.Count == now.Count
                && before.Zip(now, (a, b) => a.Id == b.Id && Values.SameFields(a.Data, b.Data)).All(x => x);
            return same ? Enumerable.Empty<IQuerySnapshot>() : new[] { new QuerySnapshot(now) };
        }

        /// <summary>
        /// Documents that joined the result; at the start, every document in it.
        /// </summary>
        public static IEnumerable<IDocumentChange> Added(List<DocumentSnapshot> before, List<DocumentSnapshot> now)
        {
            var ids = new HashSet<string>((before ?? new List<DocumentSnapshot>()).Select(d => d.Id));
            return now.Where(d => !ids.Contains(d.Id)).Select(d => new DocumentChange(d));
        }

        /// <summary>
        /// Documents still in the result whose fields changed.
        /// </summary>
        public static IEnumerable<IDocumentChange> Modified(List<DocumentSnapshot> before, List<DocumentSnapshot> now)
        {
            var old = (before ?? new List<DocumentSnapshot>()).ToDictionary(d => d.Id);
            return now.Where(d => old.TryGetValue(d.Id, out var was) && !Values.SameFields(was.Data, d.Data)).Select(d => new DocumentChange(d));
        }

        /// <summary>
        /// Documents that left the result (deleted or no longer matching), as last seen.
        /// </summary>
        public static IEnumerable<IDocumentChange> Removed(List<DocumentSnapshot> before, List<DocumentSnapshot> now)
        {
            var ids = new HashSet<string>(now.Select(d => d.Id));
            return (before ?? new List<DocumentSnapshot>()).Where(d => !ids.Contains(d.Id)).Select(d => new DocumentChange(d));
        }
    }

    internal sealed class StoreObservable<T> : IObservable<T>
    {
        private readonly Func<IObserver<T>, Watcher> _watch;

        public StoreObservable(Func<IObserver<T>, Watcher> watch)
        {
            _watch = watch;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            var watcher = _watch(observer);
            Store.Instance.Watch(watcher);
            return watcher;
        }
    }
}

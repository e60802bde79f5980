// Stand-in for the Plugin.CloudFirestore package (not served here): the observable listeners on
// documents and queries (Plugin.CloudFirestore.Extensions).
using System;

namespace Plugin.CloudFirestore.Extensions
{
    /// <summary>
    /// Each subscription is its own listener. Emissions come after the write is stored, on the
    /// subscriber's SynchronizationContext when it had one; disposing the subscription stops them.
    /// </summary>
    public static class FirestoreObservableExtensions
    {
        /// <summary>
        /// The document now, then again after every write that changes it.
        /// </summary>
        public static IObservable<IDocumentSnapshot> AsObservable(this IDocumentReference document)
        {
            return new StoreObservable<IDocumentSnapshot>(o => new DocumentWatcher((DocumentReference)document, o));
        }

        /// <summary>
        /// The query's result now, then again after every write that changes it.
        /// </summary>
        public static IObservable<IQuerySnapshot> AsObservable(this IQuery query)
        {
            return new StoreObservable<IQuerySnapshot>(o => new QueryWatcher<IQuerySnapshot>((Query)query, ResultChanges.Snapshots, o));
        }

        /// <summary>
        /// Each document in the result now, then each document that joins it later.
        /// </summary>
        public static IObservable<IDocumentChange> ObserveAdded(this IQuery query)
        {
            return new StoreObservable<IDocumentChange>(o => new QueryWatcher<IDocumentChange>((Query)query, ResultChanges.Added, o));
        }

        /// <summary>
        /// Each later change to a document that stays in the result.
        /// </summary>
        public static IObservable<IDocumentChange> ObserveModified(this IQuery query)
        {
            return new StoreObservable<IDocumentChange>(o => new QueryWatcher<IDocumentChange>((Query)query, ResultChanges.Modified, o));
        }

        /// <summary>
        /// Each document that later leaves the result (deleted or no longer matching).
        /// </summary>
        public static IObservable<IDocumentChange> ObserveRemoved(this IQuery query)
        {
            return new StoreObservable<IDocumentChange>(o => new QueryWatcher<IDocumentChange>((Query)query, ResultChanges.Removed, o));
        }
    }
}

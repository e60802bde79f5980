// Stand-in for the Plugin.CloudFirestore package (not served here): the entry point and the
// interfaces the app programs against (Firestore, references, queries, snapshots, batches).
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.CloudFirestore
{
    public sealed class CrossCloudFirestore
    {
        public static CrossCloudFirestore Current { get; } = new CrossCloudFirestore();

        /// <summary>
        /// Every instance reads and writes the one in-memory store of this process.
        /// </summary>
        public IFirestore Instance { get; } = new Firestore();

        /// <summary>
        /// The server refuses the next get with this reason, as its rules would; only a test sets
        /// it.
        /// </summary>
        public void RefuseNextGet(string reason) => Store.Instance.Refusal = reason;

        /// <summary>
        /// The server refuses the next write or batch commit with this reason; only a test sets
        /// it.
        /// </summary>
        public void RefuseNextWrite(string reason) => Store.Instance.WriteRefusal = reason;
    }

    public interface IFirestore
    {
        ICollectionReference GetCollection(string collectionPath);

        IWriteBatch CreateBatch();
    }

    /// <summary>
    /// A query description; every method returns a new query and leaves this one unchanged.
    /// </summary>
    public interface IQuery
    {
        IQuery WhereEqualsTo(string field, object value);

        IQuery WhereEqualsTo(FieldPath field, object value);

        IQuery WhereGreaterThan(string field, object value);

        IQuery WhereGreaterThan(FieldPath field, object value);

        IQuery WhereGreaterThanOrEqualsTo(string field, object value);

        IQuery WhereGreaterThanOrEqualsTo(FieldPath field, object value);

        IQuery OrderBy(string field, bool descending = false);

        IQuery OrderBy(FieldPath field, bool descending = false);

        IQuery LimitTo(int limit);

        /// <summary>
        /// Starts after the document's values for the order-by fields (and its id), as they were
        /// when the snapshot was taken.
        /// </summary>
        IQuery StartAfter(IDocumentSnapshot document);

        /// <summary>
        /// Starts after these values, compared with the order-by fields in turn.
        /// </summary>
        IQuery StartAfter(params object[] fieldValues);

        /// <summary>
        /// Ends at the document's values for the order-by fields (and its id), inclusive.
        /// </summary>
        IQuery EndAt(IDocumentSnapshot document);

        Task<IQuerySnapshot> GetDocumentsAsync();
    }

    public interface ICollectionReference : IQuery
    {
        IDocumentReference GetDocument(string documentPath);

        /// <summary>
        /// A reference with a new unique id; nothing is written.
        /// </summary>
        IDocumentReference CreateDocument();

        Task<IDocumentReference> AddDocumentAsync(object data);
    }

    public interface IDocumentReference
    {
        string Id { get; }

        ICollectionReference GetCollection(string collectionPath);

        Task<IDocumentSnapshot> GetDocumentAsync();

        /// <summary>
        /// Creates the document or replaces all of its fields.
        /// </summary>
        Task SetDataAsync(object documentData);

        /// <summary>
        /// Sets the object's top-level fields; fails with CloudFirestoreException when the
        /// document does not exist.
        /// </summary>
        Task UpdateDataAsync(object fields);

        /// <summary>
        /// Sets the field, then each further (FieldPath or string, value) pair; fails with
        /// CloudFirestoreException when the document does not exist.
        /// </summary>
        Task UpdateDataAsync(FieldPath field, object value, params object[] moreFieldsAndValues);

        Task DeleteDocumentAsync();
    }

    public interface ISnapshotMetadata
    {
        bool IsFromCache { get; }
    }

    public interface IDocumentSnapshot
    {
        bool Exists { get; }

        string Id { get; }

        IDocumentReference Reference { get; }

        ISnapshotMetadata Metadata { get; }

        /// <summary>
        /// The document as a new T, or default(T) when the document does not exist.
        /// </summary>
        T ToObject<T>();
    }

    public interface IQuerySnapshot
    {
        bool IsEmpty { get; }

        int Count { get; }

        IEnumerable<IDocumentSnapshot> Documents { get; }

        IEnumerable<T> ToObjects<T>();
    }

    public interface IDocumentChange
    {
        IDocumentSnapshot Document { get; }
    }

    /// <summary>
    /// Writes are converted (and so copied) when queued and applied together on CommitAsync:
    /// all of them or, when one fails, none.
    /// </summary>
    public interface IWriteBatch
    {
        void SetData(IDocumentReference document, object documentData);

        void UpdateData(IDocumentReference document, object fields);

        void UpdateData(IDocumentReference document, string field, object value, params object[] moreFieldsAndValues);

        void UpdateData(IDocumentReference document, FieldPath field, object value, params object[] moreFieldsAndValues);

        void DeleteDocument(IDocumentReference document);

        Task CommitAsync();
    }
}

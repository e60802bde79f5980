// Stand-in for the Plugin.CloudFirestore package (not served here): the Firestore entry object,
// document references, snapshots and write batches.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.CloudFirestore
{
    internal sealed class Firestore : IFirestore
    {
        public ICollectionReference GetCollection(string collectionPath)
        {
            return new CollectionReference(CheckName(collectionPath));
        }

        public IWriteBatch CreateBatch()
        {
            return new WriteBatch();
        }

        /// <summary>
        /// A name containing '/' throws here, unlike Firestore, which accepts a slash-separated
        /// path with an odd number of segments as a collection path.
        /// </summary>
        internal static string CheckName(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Contains("/"))
            {
                throw new ArgumentException($"Invalid collection or document name: '{name}'.");
            }

            return name;
        }

        /// <summary>
        /// Runs the writes on the store; a failure comes back as a faulted task.
        /// </summary>
        internal static Task Commit(Func<IEnumerable<Write>> writes)
        {
            try
            {
                Store.Instance.CheckWrite();
                Store.Instance.Commit(writes().ToList());
                // The task is already complete when returned because the writes are applied in
                // memory first, unlike Firestore, whose write task completes only after the server
                // acknowledges it.
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }
    }

    internal sealed class DocumentReference : IDocumentReference
    {
        public DocumentReference(string path)
        {
            Path = path;
        }

        /// <summary>
        /// "collection/id", or deeper for a document in a subcollection.
        /// </summary>
        public string Path { get; }

        public string Id => Store.IdOf(Path);

        public ICollectionReference GetCollection(string collectionPath)
        {
            return new CollectionReference($"{Path}/{Firestore.CheckName(collectionPath)}");
        }

        public Task<IDocumentSnapshot> GetDocumentAsync()
        {
            Store.Instance.CheckGet();
            // The snapshot is read from memory and the task is already complete, unlike Firestore,
            // which may have to fetch the document from the server.
            return Task.FromResult<IDocumentSnapshot>(new DocumentSnapshot(this, Store.Instance.Get(Path)));
        }

        public Task SetDataAsync(object documentData)
        {
            return Firestore.Commit(() => new[] { Write.Set(this, documentData) });
        }

        public Task UpdateDataAsync(object fields)
        {
            return Firestore.Commit(() => new[] { Write.Update(this, fields) });
        }

        public Task UpdateDataAsync(FieldPath field, object value, params object[] moreFieldsAndValues)
        {
            return Firestore.Commit(() => new[] { Write.Update(this, field, value, moreFieldsAndValues) });
        }

        public Task DeleteDocumentAsync()
        {
            return Firestore.Commit(() => new[] { Write.Delete(this) });
        }
    }

    internal sealed class SnapshotMetadata : ISnapshotMetadata
    {
        public static SnapshotMetadata Server { get; } = new SnapshotMetadata();

        /// <summary>
        /// Always false: every snapshot comes from the store itself.
        /// </summary>
        public bool IsFromCache => false;
    }

    internal sealed class DocumentSnapshot : IDocumentSnapshot
    {
        private readonly DocumentReference _reference;

        public DocumentSnapshot(DocumentReference reference, Dictionary<string, object> data)
        {
            _reference = reference;
            Data = data;
        }

        /// <summary>
        /// The fields as stored when the snapshot was taken; null when the document is missing.
        /// </summary>
        public Dictionary<string, object> Data { get; }

        public bool Exists => Data != null;

        public string Id => _reference.Id;

        public IDocumentReference Reference => _reference;

        public ISnapshotMetadata Metadata => SnapshotMetadata.Server;

        public T ToObject<T>()
        {
            return Exists ? Mapper.ToObject<T>(Data, Id) : default;
        }
    }

    internal sealed class QuerySnapshot : IQuerySnapshot
    {
        private readonly List<DocumentSnapshot> _documents;

        public QuerySnapshot(List<DocumentSnapshot> documents)
        {
            _documents = documents;
        }

        public bool IsEmpty => _documents.Count == 0;

        public int Count => _documents.Count;

        public IEnumerable<IDocumentSnapshot> Documents => _documents;

        public IEnumerable<T> ToObjects<T>()
        {
            return _documents.Select(d => d.ToObject<T>()).ToList();
        }
    }

    internal sealed class DocumentChange : IDocumentChange
    {
        public DocumentChange(IDocumentSnapshot document)
        {
            Document = document;
        }

        public IDocumentSnapshot Document { get; }
    }

    internal sealed class WriteBatch : IWriteBatch
    {
        private readonly List<Write> _writes = new List<Write>();

        public void SetData(IDocumentReference document, object documentData)
        {
            _writes.Add(Write.Set(document, documentData));
        }

        public void UpdateData(IDocumentReference document, object fields)
        {
            _writes.Add(Write.Update(document, fields));
        }

        public void UpdateData(IDocumentReference document, string field, object value, params object[] moreFieldsAndValues)
        {
            _writes.Add(Write.Update(document, field, value, moreFieldsAndValues));
        }

        public void UpdateData(IDocumentReference document, FieldPath field, object value, params object[] moreFieldsAndValues)
        {
            _writes.Add(Write.Update(document, field, value, moreFieldsAndValues));
        }

        public void DeleteDocument(IDocumentReference document)
        {
            _writes.Add(Write.Delete(document));
        }

        public Task CommitAsync()
        {
            return Firestore.Commit(() => _writes);
        }
    }
}

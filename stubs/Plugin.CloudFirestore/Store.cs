// Stand-in for the Plugin.CloudFirestore package (not served here): the server side, one
// in-memory store of documents per process, and the writes applied to it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.CloudFirestore
{
    /// <summary>
    /// Documents by collection path ("users/u1/partners") and id. A stored field map is never
    /// changed in place (a write stores a new one), so snapshots can share it.
    /// </summary>
    internal sealed class Store
    {
        public static Store Instance { get; } = new Store();

        private readonly object _lock = new object();
        private readonly Dictionary<string, SortedDictionary<string, Dictionary<string, object>>> _collections =
            new Dictionary<string, SortedDictionary<string, Dictionary<string, object>>>();
        private readonly List<Watcher> _watchers = new List<Watcher>();

        public string Refusal;

        /// <summary>
        /// Throws the refusal set for the next get, once.
        /// </summary>
        public void CheckGet()
        {
            var refusal = System.Threading.Interlocked.Exchange(ref Refusal, null);
            if (refusal != null)
                throw new CloudFirestoreException(refusal);
        }

        public string WriteRefusal;

        /// <summary>
        /// Throws the refusal set for the next write, once.
        /// </summary>
        public void CheckWrite()
        {
            var refusal = System.Threading.Interlocked.Exchange(ref WriteRefusal, null);
            if (refusal != null)
                throw new CloudFirestoreException(refusal);
        }

        public static string ParentOf(string path)
        {
            return path.Substring(0, path.LastIndexOf('/'));
        }

        public static string IdOf(string path)
        {
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// The document's fields, or null when it does not exist.
        /// </summary>
        public Dictionary<string, object> Get(string path)
        {
            lock (_lock)
            {
                return _collections.TryGetValue(ParentOf(path), out var documents) && documents.TryGetValue(IdOf(path), out var fields)
                    ? fields
                    : null;
            }
        }

        /// <summary>
        /// The collection's documents by id, in id order.
        /// </summary>
        public List<KeyValuePair<string, Dictionary<string, object>>> List(string collectionPath)
        {
            lock (_lock)
            {
                return _collections.TryGetValue(collectionPath, out var documents)
                    ? documents.ToList()
                    : new List<KeyValuePair<string, Dictionary<string, object>>>();
            }
        }

        /// <summary>
        /// Applies the writes in order, all or (when one throws) none, then lets the listeners
        /// whose document or query result changed emit, after the lock is released.
        /// </summary>
        public void Commit(IEnumerable<Write> writes)
        {
            var notified = new List<Watcher>();
            lock (_lock)
            {
                var staged = new Dictionary<string, Dictionary<string, object>>();
                foreach (var write in writes)
                {
                    staged[write.Path] = write.ApplyTo(staged.TryGetValue(write.Path, out var fields) ? fields : Get(write.Path));
                }

                foreach (var document in staged)
                {
                    Put(document.Key, document.Value);
                }

                notified.AddRange(_watchers.Where(w => w.Check(staged.Keys)).ToList());
            }

            foreach (var watcher in notified)
            {
                watcher.Drain();
            }
        }

        /// <summary>
        /// Starts a listener: it sees the current state now and every commit from now on.
        /// </summary>
        public void Watch(Watcher watcher)
        {
            lock (_lock)
            {
                _watchers.Add(watcher);
                watcher.Check(null);
            }

            watcher.Drain();
        }

        public void Unwatch(Watcher watcher)
        {
            lock (_lock)
            {
                _watchers.Remove(watcher);
            }
        }

        private void Put(string path, Dictionary<string, object> fields)
        {
            var collectionPath = ParentOf(path);
            if (!_collections.TryGetValue(collectionPath, out var documents))
            {
                documents = new SortedDictionary<string, Dictionary<string, object>>(StringComparer.Ordinal);
                _collections[collectionPath] = documents;
            }

            if (fields == null)
            {
                documents.Remove(IdOf(path));
            }
            else
            {
                documents[IdOf(path)] = fields;
            }
        }
    }

    /// <summary>
    /// One queued write: the values are converted when it is made, so later changes to the
    /// objects passed in do not reach the store.
    /// </summary>
    internal sealed class Write
    {
        private readonly Dictionary<string, object> _data;
        private readonly List<KeyValuePair<string[], object>> _fields;

        private Write(IDocumentReference document, Dictionary<string, object> data, List<KeyValuePair<string[], object>> fields)
        {
            Path = ((DocumentReference)document).Path;
            _data = data;
            _fields = fields;
        }

        public string Path { get; }

        public static Write Set(IDocumentReference document, object data)
        {
            return new Write(document, Mapper.ToFields(data), null);
        }

        public static Write Update(IDocumentReference document, object data)
        {
            return new Write(document, null, Mapper.ToFields(data).Select(f => new KeyValuePair<string[], object>(new[] { f.Key }, f.Value)).ToList());
        }

        /// <summary>
        /// Fields are strings (dotted for nested fields) or FieldPaths, each followed by its value.
        /// </summary>
        public static Write Update(IDocumentReference document, object field, object value, object[] moreFieldsAndValues)
        {
            if (moreFieldsAndValues.Length % 2 != 0)
            {
                throw new ArgumentException("Fields and values must come in pairs.", nameof(moreFieldsAndValues));
            }

            var pairs = new[] { field, value }.Concat(moreFieldsAndValues).ToList();
            var fields = Enumerable.Range(0, pairs.Count / 2)
                .Select(i => new KeyValuePair<string[], object>(FieldPath.Parse(pairs[2 * i]), Mapper.ToValue(pairs[2 * i + 1])))
                .ToList();
            return new Write(document, null, fields);
        }

        public static Write Delete(IDocumentReference document)
        {
            return new Write(document, null, null);
        }

        /// <summary>
        /// The document's fields after this write (null: deleted), from those before it.
        /// </summary>
        public Dictionary<string, object> ApplyTo(Dictionary<string, object> current)
        {
            if (_fields == null)
            {
                return _data;
            }

            if (current == null)
            {
                throw new CloudFirestoreException($"No document to update: {Path}");
            }

            var updated = (Dictionary<string, object>)Values.Clone(current);
            foreach (var field in _fields)
            {
                Values.Set(updated, field.Key, field.Value);
            }

            return updated;
        }
    }
}

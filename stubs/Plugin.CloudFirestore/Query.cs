// Stand-in for the Plugin.CloudFirestore package (not served here): collection references and
// queries (where ==, >, >=, order by, limit, start after, end at) run against the store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.CloudFirestore
{
    internal class Query : IQuery
    {
        private enum Operator
        {
            EqualTo,
            GreaterThan,
            GreaterThanOrEqualTo
        }

        private sealed class Filter
        {
            public string[] Path;
            public Operator Operator;
            public object Value;
        }

        private sealed class Order
        {
            public string[] Path;
            public bool Descending;
        }

        /// <summary>
        /// Either a document (its order-by values and id) or values for the first order-bys.
        /// </summary>
        private sealed class Cursor
        {
            public DocumentSnapshot Document;
            public object[] Values;
        }

        private List<Filter> _filters = new List<Filter>();
        private List<Order> _orders = new List<Order>();
        private int? _limit;
        private Cursor _startAfter;
        private Cursor _endAt;

        public Query(string collectionPath)
        {
            CollectionPath = collectionPath;
        }

        public string CollectionPath { get; }

        public IQuery WhereEqualsTo(string field, object value)
        {
            return Where(field, Operator.EqualTo, value);
        }

        public IQuery WhereEqualsTo(FieldPath field, object value)
        {
            return Where(field, Operator.EqualTo, value);
        }

        public IQuery WhereGreaterThan(string field, object value)
        {
            return Where(field, Operator.GreaterThan, value);
        }

        public IQuery WhereGreaterThan(FieldPath field, object value)
        {
            return Where(field, Operator.GreaterThan, value);
        }

        public IQuery WhereGreaterThanOrEqualsTo(string field, object value)
        {
            return Where(field, Operator.GreaterThanOrEqualTo, value);
        }

        public IQuery WhereGreaterThanOrEqualsTo(FieldPath field, object value)
        {
            return Where(field, Operator.GreaterThanOrEqualTo, value);
        }

        public IQuery OrderBy(string field, bool descending = false)
        {
            return With(q => q._orders.Add(new Order { Path = FieldPath.Parse(field), Descending = descending }));
        }

        public IQuery OrderBy(FieldPath field, bool descending = false)
        {
            return With(q => q._orders.Add(new Order { Path = FieldPath.Parse(field), Descending = descending }));
        }

        /// <summary>
        /// A zero or negative limit just yields an empty result here through Take, whereas
        /// Firestore rejects a limit that is not positive.
        /// </summary>
        public IQuery LimitTo(int limit)
        {
            return With(q => q._limit = limit);
        }

        public IQuery StartAfter(IDocumentSnapshot document)
        {
            var snapshot = (DocumentSnapshot)document ?? throw new ArgumentNullException(nameof(document));
            return With(q => q._startAfter = new Cursor { Document = snapshot });
        }

        /// <summary>
        /// CompareTo ignores values beyond the number of order-bys in this stub, whereas Firestore
        /// rejects a cursor with more values than order-by clauses.
        /// </summary>
        public IQuery StartAfter(params object[] fieldValues)
        {
            var values = fieldValues.Select(Mapper.ToValue).ToArray();
            return With(q => q._startAfter = new Cursor { Values = values });
        }

        public IQuery EndAt(IDocumentSnapshot document)
        {
            var snapshot = (DocumentSnapshot)document ?? throw new ArgumentNullException(nameof(document));
            return With(q => q._endAt = new Cursor { Document = snapshot });
        }

        /// <summary>
        /// In this stub the query runs on the in-memory store and comes back as an already
        /// completed task, where Firestore queries a server; a refusal set on the store is thrown
        /// here synchronously, before any task exists, rather than faulting the returned task.
        /// </summary>
        public Task<IQuerySnapshot> GetDocumentsAsync()
        {
            Store.Instance.CheckGet();
            return Task.FromResult<IQuerySnapshot>(new QuerySnapshot(Run()));
        }

        /// <summary>
        /// The matching documents in query order. Documents without an order-by field are left
        /// out. Without an order by, a range filter's field orders the result (as in Firestore);
        /// ties, and queries with neither, go by document id.
        /// </summary>
        internal List<DocumentSnapshot> Run()
        {
            var orders = _orders.Count > 0
                ? _orders
                : _filters.Where(f => f.Operator != Operator.EqualTo).Take(1).Select(f => new Order { Path = f.Path }).ToList();
            var documents = Store.Instance.List(CollectionPath)
                .Select(d => new DocumentSnapshot(new DocumentReference($"{CollectionPath}/{d.Key}"), d.Value))
                .Where(d => _filters.All(f => Matches(f, d.Data)))
                .Where(d => orders.All(o => Values.TryGet(d.Data, o.Path, out _)))
                .ToList();
            documents.Sort((a, b) => CompareAt(a, b, orders));

            IEnumerable<DocumentSnapshot> result = documents;
            if (_startAfter != null)
            {
                result = result.Where(d => CompareTo(d, _startAfter, orders) > 0);
            }

            if (_endAt != null)
            {
                result = result.Where(d => CompareTo(d, _endAt, orders) <= 0);
            }

            if (_limit != null)
            {
                result = result.Take(_limit.Value);
            }

            return result.ToList();
        }

        private IQuery Where(object field, Operator comparison, object value)
        {
            var filter = new Filter { Path = FieldPath.Parse(field), Operator = comparison, Value = Mapper.ToValue(value) };
            return With(q => q._filters.Add(filter));
        }

        /// <summary>
        /// A copy of this query (as a plain Query, even from a collection) with one change.
        /// </summary>
        private IQuery With(Action<Query> change)
        {
            var query = new Query(CollectionPath)
            {
                _filters = _filters.ToList(),
                _orders = _orders.ToList(),
                _limit = _limit,
                _startAfter = _startAfter,
                _endAt = _endAt
            };
            change(query);
            return query;
        }

        /// <summary>
        /// A range filter only matches values of the same type (numbers with numbers, times with
        /// times, ...), as in Firestore.
        /// </summary>
        private static bool Matches(Filter filter, Dictionary<string, object> fields)
        {
            if (!Values.TryGet(fields, filter.Path, out var value) || Values.Rank(value) != Values.Rank(filter.Value))
            {
                return false;
            }

            var comparison = Values.Compare(value, filter.Value);
            return filter.Operator == Operator.EqualTo ? comparison == 0
                : filter.Operator == Operator.GreaterThan ? comparison > 0
                : comparison >= 0;
        }

        private static object ValueAt(DocumentSnapshot document, Order order)
        {
            Values.TryGet(document.Data, order.Path, out var value);
            return value;
        }

        private static int CompareAt(DocumentSnapshot a, DocumentSnapshot b, List<Order> orders)
        {
            foreach (var order in orders)
            {
                var comparison = Values.Compare(ValueAt(a, order), ValueAt(b, order));
                if (comparison != 0)
                {
                    return order.Descending ? -comparison : comparison;
                }
            }

            return CompareIds(a.Id, b.Id, orders);
        }

        /// <summary>
        /// Below zero: the document comes before the cursor; zero: at it.
        /// </summary>
        private static int CompareTo(DocumentSnapshot document, Cursor cursor, List<Order> orders)
        {
            var values = cursor.Document != null
                ? orders.Select(o => ValueAt(cursor.Document, o)).ToArray()
                : cursor.Values;
            for (var i = 0; i < values.Length && i < orders.Count; i++)
            {
                var comparison = Values.Compare(ValueAt(document, orders[i]), values[i]);
                if (comparison != 0)
                {
                    return orders[i].Descending ? -comparison : comparison;
                }
            }

            return cursor.Document != null ? CompareIds(document.Id, cursor.Document.Id, orders) : 0;
        }

        /// <summary>
        /// Ids go in the direction of the last order by.
        /// </summary>
        private static int CompareIds(string a, string b, List<Order> orders)
        {
            var comparison = string.CompareOrdinal(a, b);
            return orders.Count > 0 && orders[orders.Count - 1].Descending ? -comparison : comparison;
        }
    }

    internal sealed class CollectionReference : Query, ICollectionReference
    {
        public CollectionReference(string collectionPath)
            : base(collectionPath)
        {
        }

        public IDocumentReference GetDocument(string documentPath)
        {
            return new DocumentReference($"{CollectionPath}/{Firestore.CheckName(documentPath)}");
        }

        public IDocumentReference CreateDocument()
        {
            // Ids here are 20 lowercase hexadecimal characters cut from a GUID, while Firestore's
            // automatic ids are 20 characters drawn from upper- and lowercase letters and digits.
            return new DocumentReference($"{CollectionPath}/{Guid.NewGuid().ToString("N").Substring(0, 20)}");
        }

        public async Task<IDocumentReference> AddDocumentAsync(object data)
        {
            var document = CreateDocument();
            await document.SetDataAsync(data).ConfigureAwait(false);
            return document;
        }
    }
}

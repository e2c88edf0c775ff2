// Stand-in for Firebase Realtime Database: a small working database in memory. It starts empty, or
// from the JSON export named by the setting FIREBASE_DATABASE_JSON. Values come back the way
// Firebase gives them (whole numbers as long, maps as Dictionary<string, object>, a node keyed 0..n-1
// as List<object>), and ValueChanged handlers are raised on the engine's loop, as are the
// continuations given to ContinueWithOnMainThread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public class FirebaseException : Exception
    {
        public FirebaseException(string message) : base(message)
        {
        }
    }
}

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        /// <summary>Runs the continuation on the engine's loop, as Firebase runs it on Unity's main thread.</summary>
        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            return task.ContinueWith(continuation, Engine.MainThread);
        }
    }
}

namespace Firebase.Unity.Editor
{
    /// <summary>Holds nothing that the game calls; it lets the scripts' `using` line resolve.</summary>
    public static class FirebaseEditorExtensions
    {
    }
}

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        public const string SeedSetting = "FIREBASE_DATABASE_JSON";

        private static FirebaseDatabase instance;

        private Dictionary<string, object> root = new Dictionary<string, object>();
        private readonly List<KeyValuePair<string, EventHandler<ValueChangedEventArgs>>> handlers = new List<KeyValuePair<string, EventHandler<ValueChangedEventArgs>>>();

        public static FirebaseDatabase DefaultInstance => instance ?? (instance = new FirebaseDatabase(Environment.GetEnvironmentVariable(SeedSetting)));

        private FirebaseDatabase(string seedFile)
        {
            if (!string.IsNullOrEmpty(seedFile))
            {
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(seedFile)))
                {
                    Write(new string[0], FromJson(document.RootElement));
                }
            }
        }

        public DatabaseReference RootReference => new DatabaseReference(this, new string[0]);

        public DatabaseReference GetReference(string path)
        {
            return new DatabaseReference(this, Split(path));
        }

        internal static void Reset()
        {
            instance = null;
        }

        internal static string[] Split(string path)
        {
            return (path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static object FromJson(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    return element.EnumerateObject().ToDictionary(p => p.Name, p => FromJson(p.Value));
                case JsonValueKind.Array:
                    return element.EnumerateArray().Select(FromJson).ToList();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.TryGetInt64(out long whole) ? (object)whole : element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        internal object Read(string[] path)
        {
            object node = root;
            foreach (string key in path)
            {
                if (!(node is Dictionary<string, object> map) || !map.TryGetValue(key, out node))
                {
                    return null;
                }
            }
            return node;
        }

        /// <summary>Sets the node at path (null deletes it), then raises the handlers whose value changed.</summary>
        internal void Write(string[] path, object value)
        {
            List<KeyValuePair<string, EventHandler<ValueChangedEventArgs>>> related = handlers.FindAll(h => IsRelated(Split(h.Key), path));
            List<string> before = related.ConvertAll(h => Json(Read(Split(h.Key))));
            if (path.Length == 0)
            {
                root = Normalize(value) as Dictionary<string, object> ?? new Dictionary<string, object>();
            }
            else
            {
                Store(root, path, 0, Normalize(value));
            }
            for (int i = 0; i < related.Count; i++)
            {
                if (Json(Read(Split(related[i].Key))) != before[i])
                {
                    Raise(related[i]);
                }
            }
        }

        static bool IsRelated(string[] a, string[] b)
        {
            int shorter = Math.Min(a.Length, b.Length);
            return a.Take(shorter).SequenceEqual(b.Take(shorter));
        }

        static string Json(object node)
        {
            return JsonSerializer.Serialize(Export(node));
        }

        static void Store(Dictionary<string, object> map, string[] path, int depth, object value)
        {
            if (depth == path.Length - 1)
            {
                if (value == null)
                {
                    map.Remove(path[depth]);
                }
                else
                {
                    map[path[depth]] = value;
                }
                return;
            }
            if (!(map.TryGetValue(path[depth], out object child) && child is Dictionary<string, object> childMap))
            {
                if (value == null)
                {
                    return;
                }
                childMap = new Dictionary<string, object>();
                map[path[depth]] = childMap;
            }
            Store(childMap, path, depth + 1, value);
            // A node left with no children no longer exists.
            if (childMap.Count == 0)
            {
                map.Remove(path[depth]);
            }
        }

        /// <summary>Turns a written value into what the database keeps: numbers as long or double, lists as maps keyed 0..n-1.</summary>
        static object Normalize(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string _:
                case bool _:
                    return value;
                case int _:
                case long _:
                case short _:
                case byte _:
                case uint _:
                    return Convert.ToInt64(value);
                case float _:
                case double _:
                case decimal _:
                    double number = Convert.ToDouble(value);
                    return number == Math.Floor(number) && Math.Abs(number) < 9e15 ? (object)(long)number : number;
                case IDictionary map:
                    Dictionary<string, object> node = new Dictionary<string, object>();
                    foreach (DictionaryEntry entry in map)
                    {
                        object child = Normalize(entry.Value);
                        if (child != null)
                        {
                            node[entry.Key.ToString()] = child;
                        }
                    }
                    return node.Count == 0 ? null : node;
                case IEnumerable list:
                    Dictionary<string, object> indexed = new Dictionary<string, object>();
                    int index = 0;
                    foreach (object item in list)
                    {
                        object child = Normalize(item);
                        if (child != null)
                        {
                            indexed[index.ToString()] = child;
                        }
                        index++;
                    }
                    return indexed.Count == 0 ? null : indexed;
                default:
                    throw new DatabaseException("Unable to store a value of type " + value.GetType());
            }
        }

        internal void AddHandler(string[] path, EventHandler<ValueChangedEventArgs> handler)
        {
            KeyValuePair<string, EventHandler<ValueChangedEventArgs>> entry = new KeyValuePair<string, EventHandler<ValueChangedEventArgs>>(string.Join("/", path), handler);
            handlers.Add(entry);
            Raise(entry);
        }

        // Handlers belong to the path, so one added through one reference is removed through
        // another.
        internal void RemoveHandler(string[] path, EventHandler<ValueChangedEventArgs> handler)
        {
            int index = handlers.FindIndex(h => h.Key == string.Join("/", path) && h.Value == handler);
            if (index >= 0)
            {
                handlers.RemoveAt(index);
            }
        }

        void Raise(KeyValuePair<string, EventHandler<ValueChangedEventArgs>> entry)
        {
            string[] path = Split(entry.Key);
            // The snapshot is built without OrderByValue, so a handler added through an ordered
            // query gets its children in key order. Firebase gives a ValueChanged snapshot in the
            // order of its query.
            DataSnapshot snapshot = new DataSnapshot(path, Read(path), false);
            Engine.Post(() =>
            {
                if (handlers.Contains(entry))
                {
                    entry.Value(this, new ValueChangedEventArgs(snapshot));
                }
            });
        }

        /// <summary>Firebase's order of keys: those that are 32-bit integers first, by number, then the rest by text.</summary>
        internal static int CompareKeys(string a, string b)
        {
            bool aNumber = int.TryParse(a, out int x);
            bool bNumber = int.TryParse(b, out int y);
            if (aNumber && bNumber)
            {
                return x.CompareTo(y);
            }
            if (aNumber != bNumber)
            {
                return aNumber ? -1 : 1;
            }
            return string.CompareOrdinal(a, b);
        }

        /// <summary>Firebase's order of values: missing, false, true, numbers ascending, text, then maps.</summary>
        internal static int CompareValues(object a, object b)
        {
            int rank = Rank(a).CompareTo(Rank(b));
            if (rank != 0)
            {
                return rank;
            }
            switch (a)
            {
                case long _:
                case double _:
                    return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
                case string text:
                    return string.CompareOrdinal(text, (string)b);
                default:
                    return 0;
            }
        }

        static int Rank(object value)
        {
            switch (value)
            {
                case null:
                    return 0;
                case bool flag:
                    return flag ? 2 : 1;
                case long _:
                case double _:
                    return 3;
                case string _:
                    return 4;
                default:
                    return 5;
            }
        }

        /// <summary>What a snapshot gives: a node keyed 0..n-1 as a list, another map as a dictionary.</summary>
        internal static object Export(object node)
        {
            if (!(node is Dictionary<string, object> map))
            {
                return node;
            }
            List<string> keys = map.Keys.ToList();
            keys.Sort(CompareKeys);
            // Here only keys that are exactly 0..n-1 become a list, and an empty map, such as the
            // root of an empty database, becomes an empty list. Firebase also turns a node into a
            // list when more than half of the indexes up to its largest key are present, filling
            // the gaps with null. An empty location gives null in Firebase.
            if (keys.Select((key, i) => key == i.ToString()).All(isIndex => isIndex))
            {
                return keys.Select(key => Export(map[key])).ToList();
            }
            Dictionary<string, object> exported = new Dictionary<string, object>();
            foreach (string key in keys)
            {
                exported[key] = Export(map[key]);
            }
            return exported;
        }
    }

    public class DatabaseException : Exception
    {
        public DatabaseException(string message) : base(message)
        {
        }
    }

    public class DatabaseError
    {
        public DatabaseError(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(DataSnapshot snapshot)
        {
            Snapshot = snapshot;
        }

        public DataSnapshot Snapshot { get; }
        /// <summary>
        /// This is never set here, so it is always null. Firebase sets it when a listener is
        /// cancelled, for example when reading is denied.
        /// </summary>
        public DatabaseError DatabaseError { get; }
    }

    public class DataSnapshot
    {
        private readonly string[] path;
        private readonly object node;
        private readonly bool orderByValue;

        internal DataSnapshot(string[] path, object node, bool orderByValue)
        {
            this.path = path;
            this.node = node;
            this.orderByValue = orderByValue;
        }

        public string Key => path.Length == 0 ? null : path[path.Length - 1];
        public object Value => FirebaseDatabase.Export(node);

        /// <summary>In key order, or by value after OrderByValue (ties by key).</summary>
        public IEnumerable<DataSnapshot> Children
        {
            get
            {
                if (!(node is Dictionary<string, object> map))
                {
                    return new DataSnapshot[0];
                }
                List<string> keys = map.Keys.ToList();
                keys.Sort((a, b) =>
                {
                    int byValue = orderByValue ? FirebaseDatabase.CompareValues(map[a], map[b]) : 0;
                    return byValue != 0 ? byValue : FirebaseDatabase.CompareKeys(a, b);
                });
                return keys.ConvertAll(key => new DataSnapshot(path.Concat(new[] { key }).ToArray(), map[key], false));
            }
        }
    }

    public class Query
    {
        internal readonly FirebaseDatabase database;
        internal readonly string[] path;
        private readonly bool orderByValue;

        internal Query(FirebaseDatabase database, string[] path, bool orderByValue)
        {
            this.database = database;
            this.path = path;
            this.orderByValue = orderByValue;
        }

        public Task<DataSnapshot> GetValueAsync()
        {
            return Task.FromResult(new DataSnapshot(path, database.Read(path), orderByValue));
        }

        public Query OrderByValue()
        {
            return new Query(database, path, true);
        }

        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add { database.AddHandler(path, value); }
            remove { database.RemoveHandler(path, value); }
        }
    }

    public class DatabaseReference : Query
    {
        internal DatabaseReference(FirebaseDatabase database, string[] path) : base(database, path, false)
        {
        }

        public DatabaseReference Child(string pathString)
        {
            // Any text is accepted as a key here. Firebase throws DatabaseException for a path
            // that holds '.', '#', '$', '[' or ']'.
            return new DatabaseReference(database, path.Concat(FirebaseDatabase.Split(pathString)).ToArray());
        }

        public Task SetValueAsync(object value)
        {
            try
            {
                database.Write(path, value);
                // The write, and the posting of changed handlers, finish before this returns, so
                // the task is already complete. Firebase completes it only when the server
                // confirms the write.
                return Task.CompletedTask;
            }
            catch (DatabaseException e)
            {
                return Task.FromException(e);
            }
        }

        /// <summary>Runs the transaction on the current value and stores what it returns, unless it throws.</summary>
        public Task<DataSnapshot> RunTransaction(Func<MutableData, TransactionResult> transaction)
        {
            // The transaction runs once, on the stored value. Firebase may run it several times,
            // often first with a locally cached value that can be null.
            MutableData data = new MutableData(FirebaseDatabase.Export(database.Read(path)));
            try
            {
                database.Write(path, transaction(data).Data.Value);
            }
            catch (Exception e)
            {
                return Task.FromException<DataSnapshot>(e);
            }
            return GetValueAsync();
        }
    }

    public class MutableData
    {
        internal MutableData(object value)
        {
            Value = value;
        }

        public object Value { get; set; }
    }

    public class TransactionResult
    {
        private TransactionResult(MutableData data)
        {
            Data = data;
        }

        internal MutableData Data { get; }

        public static TransactionResult Success(MutableData resultData)
        {
            return new TransactionResult(resultData);
        }
    }
}

// Stand-in for the backend server's database: named collections of JSON documents, seeded from Seed/*.json
// (each file an object whose properties are collections: arrays of documents), kept in memory while the server runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DALSAFEN.StubServer
{
    public class Store
    {
        private readonly Dictionary<string, List<JObject>> _collections = new Dictionary<string, List<JObject>>();
        private int _nextId = 1000;

        public static Store Load(string seedFolder)
        {
            var store = new Store();
            if (Directory.Exists(seedFolder))
                foreach (var file in Directory.GetFiles(seedFolder, "*.json").OrderBy(f => f))
                    foreach (var collection in JObject.Parse(File.ReadAllText(file)).Properties())
                        store.Collection(collection.Name).AddRange(collection.Value.Children<JObject>());
            return store;
        }

        /// <summary>A new id, unique in this store.</summary>
        public int NextId()
        {
            lock (_collections)
                return ++_nextId;
        }

        public IReadOnlyList<JObject> All(string collection)
        {
            lock (_collections)
                return Collection(collection).ToList();
        }

        public IReadOnlyList<JObject> Where(string collection, Func<JObject, bool> match)
        {
            lock (_collections)
                return Collection(collection).Where(match).ToList();
        }

        public JObject Find(string collection, Func<JObject, bool> match) => Where(collection, match).FirstOrDefault();

        public JObject Add(string collection, JObject document)
        {
            lock (_collections)
                Collection(collection).Add(document);
            return document;
        }

        /// <summary>Replaces the documents that match with the given one, or adds it when none matches.</summary>
        public JObject Upsert(string collection, Func<JObject, bool> match, JObject document)
        {
            lock (_collections)
            {
                var list = Collection(collection);
                list.RemoveAll(d => match(d));
                list.Add(document);
            }
            return document;
        }

        public int Remove(string collection, Func<JObject, bool> match)
        {
            lock (_collections)
                return Collection(collection).RemoveAll(d => match(d));
        }

        private List<JObject> Collection(string name)
        {
            if (!_collections.TryGetValue(name, out var list))
                _collections[name] = list = new List<JObject>();
            return list;
        }
    }
}

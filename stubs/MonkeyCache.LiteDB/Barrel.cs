// Stand-in for MonkeyCache.LiteDB's Barrel: each entry is stored as JSON with its expiry in a LiteDB
// file under the user's local application data folder, in a folder named by ApplicationId.
using System;
using System.IO;
using LiteDB;
using Newtonsoft.Json;

namespace MonkeyCache.LiteDB
{
    public class Barrel
    {
        public static string ApplicationId { get; set; }

        public static Barrel Current => current.Value;
        private static readonly Lazy<Barrel> current = new Lazy<Barrel>(() => new Barrel());

        private readonly ILiteCollection<BsonDocument> entries;

        private Barrel()
        {
            // This stub falls back to a "barrel" folder when ApplicationId is unset, unlike
            // MonkeyCache, which throws.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationId ?? "barrel");
            Directory.CreateDirectory(folder);
            entries = new LiteDatabase(Path.Combine(folder, "Barrel.db")).GetCollection("Banana");
        }

        public void Add<T>(string key, T data, TimeSpan expireIn)
        {
            entries.Upsert(new BsonDocument
            {
                ["_id"] = key,
                ["Contents"] = JsonConvert.SerializeObject(data),
                ["ExpirationDate"] = DateTime.UtcNow.Add(expireIn).Ticks
            });
        }

        public T Get<T>(string key)
        {
            var entry = entries.FindById(key);
            return entry == null ? default : JsonConvert.DeserializeObject<T>(entry["Contents"].AsString);
        }

        public bool Exists(string key) => entries.FindById(key) != null;

        public bool IsExpired(string key)
        {
            var entry = entries.FindById(key);
            return entry == null || DateTime.UtcNow.Ticks > entry["ExpirationDate"].AsInt64;
        }

        public void EmptyAll() => entries.DeleteAll();
    }
}

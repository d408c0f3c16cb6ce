// Stand-in for Firebase's Unity SDK (Firebase, Firebase.Database), which can't be had here. The Realtime
// Database is a local folder: a value set at a path is written as <folder>/<path>.json, replacing what was
// there. FIREBASE_DATABASE_DIR names the folder; "firebase-database" in the working directory by default.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();

        // Nothing to install here: every dependency is at hand.
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

        public DatabaseReference RootReference => new DatabaseReference("");
    }

    public class DatabaseReference
    {
        readonly string path;

        internal DatabaseReference(string path)
        {
            this.path = path;
        }

        public DatabaseReference Child(string pathString) => new DatabaseReference(Path.Combine(path, pathString));

        public Task SetRawJsonValueAsync(string jsonValue)
        {
            string file = Path.Combine(Environment.GetEnvironmentVariable("FIREBASE_DATABASE_DIR") ?? "firebase-database", path + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, jsonValue);
            return Task.CompletedTask;
        }
    }
}

// Stand-ins for Firebase (App, Auth, Realtime Database, the editor's database-URL setting) and Google Play
// Games sign-in. Sign-in signs the one local player in; the database keeps its JSON tree in a file in
// the data folder, so a save made in one run is read in the next. Tasks complete at once; as with the
// real SDK, a continuation runs off the main thread (Engine.Workers) unless it is given the main
// thread's context.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus { Available = 0, UnavailableDisabled, UnavailableInvalid, UnavilableMissing, UnavailablePermission, UnavailableUpdaterequired, UnavailableUpdating, UnavailableOther }
    public sealed class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();
        public string DatabaseUrl { get; internal set; }
        /// <summary>
        /// Always reports Available at once, without checking anything on the device as the
        /// Firebase SDK does.
        /// </summary>
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string databaseUrl) => app.DatabaseUrl = databaseUrl;
    }
}

namespace Firebase.Auth
{
    public class Credential { internal string code; }
    public sealed class PlayGamesAuthProvider
    {
        public static Credential GetCredential(string serverAuthCode) => new Credential { code = serverAuthCode };
    }
    public sealed class FirebaseUser
    {
        public string DisplayName { get; internal set; }
    }
    public sealed class FirebaseAuth
    {
        public static FirebaseAuth DefaultInstance { get; } = new FirebaseAuth();
        public FirebaseUser CurrentUser { get; private set; }
        public event EventHandler StateChanged;
        Task<FirebaseUser> SignIn(string name)
        {
            CurrentUser = new FirebaseUser { DisplayName = name };
            Debug.Log("FirebaseAuth: signed in " + name);
            StateChanged?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(CurrentUser);
        }
        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential) =>
            credential == null || string.IsNullOrEmpty(credential.code) ? Task.FromException<FirebaseUser>(new InvalidOperationException("no credential")) : SignIn(Social.localUser.userName);
        public Task<FirebaseUser> SignInAnonymouslyAsync() => SignIn("anonymous");
        public void SignOut() { CurrentUser = null; StateChanged?.Invoke(this, EventArgs.Empty); }
    }
}

namespace Firebase.Database
{
    public sealed class FirebaseDatabase
    {
        /// <summary>The file the tree is kept in (set by the start to a file in the data folder).</summary>
        public static string File = Path.Combine(Path.GetTempPath(), "firebase.json");
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();
        public DatabaseReference RootReference => new DatabaseReference("");
        public DatabaseReference GetReference(string path) => new DatabaseReference(path);

        internal static JObject Load() => System.IO.File.Exists(File) ? JObject.Parse(System.IO.File.ReadAllText(File)) : new JObject();
        internal static void Store(JObject root) => System.IO.File.WriteAllText(File, root.ToString(Formatting.None));
        internal static string[] Parts(string path) => path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        internal static JToken Get(JObject root, string path)
        {
            JToken t = root;
            foreach (var p in Parts(path)) { t = (t as JObject)?[p]; if (t == null) return null; }
            return t;
        }
    }

    public class Query
    {
        protected readonly string path;
        internal Query(string path) { this.path = path; }
        public Task<DataSnapshot> GetValueAsync() => Task.FromResult(new DataSnapshot(FirebaseDatabase.Get(FirebaseDatabase.Load(), path)?.DeepClone()));
    }

    public sealed class DatabaseReference : Query
    {
        internal DatabaseReference(string path) : base(path) { }
        public string Key => FirebaseDatabase.Parts(path).LastOrDefault();
        public DatabaseReference Child(string pathString) => new DatabaseReference(path + "/" + pathString);

        Task Write(JToken value)
        {
            var root = FirebaseDatabase.Load();
            var parts = FirebaseDatabase.Parts(path);
            JObject node = root;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (!(node[parts[i]] is JObject next)) node[parts[i]] = next = new JObject();
                node = next;
            }
            if (value == null || value.Type == JTokenType.Null) node.Remove(parts.Last());
            else node[parts.Last()] = value;
            FirebaseDatabase.Store(root);
            return Task.CompletedTask;
        }
        public Task SetValueAsync(object value) => Write(value == null ? null : JToken.FromObject(value));
        public Task RemoveValueAsync() => Write(null);
    }

    public sealed class DataSnapshot
    {
        readonly JToken token;
        internal DataSnapshot(JToken token) { this.token = token; }
        public bool Exists => token != null && token.Type != JTokenType.Null;
        /// <summary>
        /// Key is the Json.NET path of the token inside the snapshot's detached copy. A snapshot
        /// read straight from a reference gets an empty key, and a child several levels down gets a
        /// dotted path. Firebase gives the last segment of the location instead.
        /// </summary>
        public string Key => token?.Path;
        public DataSnapshot Child(string path)
        {
            JToken t = token;
            foreach (var p in FirebaseDatabase.Parts(path)) t = (t as JObject)?[p];
            return new DataSnapshot(t);
        }
        public object Value => token == null ? null : UnityEngine.Purchasing.MiniJSON.Json.Deserialize(token.ToString(Formatting.None));
        public string GetRawJsonValue() => Exists ? token.ToString(Formatting.None) : null;
    }
}

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder RequestEmail() => this;
            public Builder RequestIdToken() => this;
            public Builder RequestServerAuthCode(bool forceRefresh) => this;
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

namespace GooglePlayGames
{
    /// <summary>Play Games sign-in: the one local player of Social.localUser.</summary>
    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled { get; set; }
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();
        public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration) { }
        public static PlayGamesPlatform Activate() => Instance;
        /// <summary>
        /// A fixed code stands for any signed-in player, in place of one issued by the Play Games
        /// server. The configuration's requests change nothing.
        /// </summary>
        public string GetServerAuthCode() => Social.localUser.authenticated ? "local-auth-code" : null;
    }
}

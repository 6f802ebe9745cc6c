// Stand-in for the NCMB (NIFCLOUD mobile backend) SDK and its server, not their code: an in-process store of rows per
// class kept in ncmb.json in the working directory (made from seed.json when absent). Work is done at call time;
// callbacks run on a later frame, as replies of the network SDK do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace NCMB
{
    public class NCMBException : Exception
    {
        public NCMBException(string message) : base(message) { }
        public string ErrorMessage { get { return Message; } }
    }

    public class NCMBObject
    {
        internal readonly string m_className;
        internal readonly Dictionary<string, object> m_fields = new Dictionary<string, object>();
        internal string m_objectId;

        public NCMBObject(string className) { m_className = className; }

        public object this[string key] { get { return m_fields[key]; } set { m_fields[key] = value; } }
        public void Add(string key, object value) { m_fields.Add(key, value); }

        // Copies the fields at call time into this object's row, a new row the first time.
        public void Save()
        {
            // Rows get only an objectId here, while the NCMB server also stamps createDate and
            // updateDate on each saved row, which this stub never sets.
            JsonArray rows = NCMBStore.Rows(m_className);
            JsonObject row = rows.OfType<JsonObject>().FirstOrDefault(r => m_objectId != null && (string)r["objectId"] == m_objectId);
            if (row == null)
            {
                m_objectId = Guid.NewGuid().ToString("N");
                rows.Add(row = new JsonObject { ["objectId"] = m_objectId });
            }
            foreach (KeyValuePair<string, object> field in m_fields)
                row[field.Key] = NCMBStore.ToNode(field.Value);
            NCMBStore.Write();
        }

        public void SaveAsync(NCMBCallback callback)
        {
            Save();
            NCMBStore.Later(() => callback(null));
        }
    }

    public class NCMBUser : NCMBObject
    {
        public NCMBUser() : base("user") { }

        public static NCMBUser CurrentUser { get; private set; }
        public string UserName { get { return (string)this["userName"]; } set { this["userName"] = value; } }
        public string Password { set { this["password"] = value; } }
        public string Email { set { this["mailAddress"] = value; } }

        public void SignUpAsync(NCMBCallback callback)
        {
            NCMBException error = null;
            if (NCMBStore.Rows(m_className).Any(r => (string)r["userName"] == UserName))
                error = new NCMBException("This id is already in use.");
            else
            {
                Save();
                CurrentUser = this;
            }
            NCMBStore.Later(() => callback(error));
        }

        public static void LogInAsync(string name, string password, NCMBCallback callback)
        {
            JsonObject row = NCMBStore.Rows("user").OfType<JsonObject>().FirstOrDefault(r => (string)r["userName"] == name && (string)r["password"] == password);
            if (row != null)
                CurrentUser = (NCMBUser)NCMBStore.Load(new NCMBUser(), row);
            NCMBStore.Later(() => callback(row == null ? new NCMBException("Wrong id or password.") : null));
        }

        public static void LogOutAsync(NCMBCallback callback)
        {
            CurrentUser = null;
            NCMBStore.Later(() => callback(null));
        }
    }

    public class NCMBQuery<T> where T : NCMBObject
    {
        readonly string m_className;
        readonly List<(string, Func<object, bool>)> m_where = new List<(string, Func<object, bool>)>();
        string m_descending;

        public NCMBQuery(string className) { m_className = className; }
        public int Limit { get; set; }

        public void WhereEqualTo(string key, object value) { m_where.Add((key, v => v == null ? value == null : NCMBStore.Compare(v, value) == 0)); }
        public void WhereGreaterThan(string key, object value) { m_where.Add((key, v => v != null && NCMBStore.Compare(v, value) > 0)); }
        public void AddDescendingOrder(string key) { m_descending = key; }

        public void FindAsync(NCMBQueryCallback<T> callback)
        {
            IEnumerable<NCMBObject> rows = NCMBStore.Rows(m_className).OfType<JsonObject>().Select(r => NCMBStore.Load(new NCMBObject(m_className), r))
                .Where(o => m_where.All(w => w.Item2(o.m_fields.GetValueOrDefault(w.Item1)))).ToList();
            if (m_descending != null)
                rows = rows.OrderByDescending(o => o.m_fields.GetValueOrDefault(m_descending), Comparer<object>.Create(NCMBStore.Compare));
            // With Limit left at 0 this stub returns every matching row, while the NCMB server
            // returns at most 100 rows by default.
            if (Limit > 0)
                rows = rows.Take(Limit);
            List<T> list = rows.Cast<T>().ToList();
            NCMBStore.Later(() => callback(list, null));
        }

        public void Find(NCMBQueryCallback<T> callback) { FindAsync(callback); }
    }

    static class NCMBStore
    {
        const string c_file = "ncmb.json";
        static JsonObject s_data;

        internal static JsonArray Rows(string className)
        {
            if (s_data == null)
            {
                s_data = JsonNode.Parse(File.ReadAllText(File.Exists(c_file) ? c_file : Path.Combine(AppContext.BaseDirectory, "seed.json"))).AsObject();
                foreach (JsonObject row in s_data.SelectMany(c => c.Value.AsArray()).OfType<JsonObject>())
                    row["objectId"] ??= Guid.NewGuid().ToString("N");
            }
            if (s_data[className] == null)
                s_data[className] = new JsonArray();
            return s_data[className].AsArray();
        }

        internal static void Write() { File.WriteAllText(c_file, s_data.ToJsonString()); }

        internal static NCMBObject Load(NCMBObject obj, JsonObject row)
        {
            obj.m_objectId = (string)row["objectId"];
            foreach (KeyValuePair<string, JsonNode> field in row)
                if (field.Key != "objectId") obj.m_fields[field.Key] = FromNode(field.Value);
            return obj;
        }

        internal static JsonNode ToNode(object value)
        {
            switch (value)
            {
                case null: return null;
                case string s: return s;
                case bool b: return b;
                case IEnumerable e: return new JsonArray(e.Cast<object>().Select(ToNode).ToArray());
                default: return JsonNode.Parse(Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            }
        }

        // Arrays come back as ArrayList and numbers as long or double, as the SDK gives them.
        static object FromNode(JsonNode node)
        {
            if (node == null) return null;
            if (node is JsonArray a) return new ArrayList(a.Select(FromNode).ToList());
            switch (node.GetValueKind())
            {
                case JsonValueKind.String: return (string)node;
                case JsonValueKind.Number:
                    string s = node.ToJsonString();
                    return long.TryParse(s, out long l) ? l : (object)double.Parse(s, CultureInfo.InvariantCulture);
                default: return (bool)node;
            }
        }

        // Numbers compare by value, anything else by its text.
        internal static int Compare(object a, object b)
        {
            if (a == null || b == null) return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            if (a is string || b is string) return string.CompareOrdinal(a.ToString(), b.ToString());
            return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
        }

        internal static void Later(Action reply)
        {
            if (NCMBReplies.s_inst == null)
                NCMBReplies.s_inst = new GameObject("NCMB").AddComponent<NCMBReplies>();
            NCMBReplies.s_inst.m_queue.Add((Time.frameCount, reply));
        }
    }

    // Hidden object that hands the backend's replies to the game on a later frame.
    class NCMBReplies : MonoBehaviour
    {
        internal static NCMBReplies s_inst;
        internal readonly List<(int, Action)> m_queue = new List<(int, Action)>();

        void Update()
        {
            List<(int, Action)> due = m_queue.Where(q => q.Item1 < Time.frameCount).ToList();
            m_queue.RemoveAll(due.Contains);
            foreach ((int, Action) q in due)
                q.Item2();
        }
    }
}

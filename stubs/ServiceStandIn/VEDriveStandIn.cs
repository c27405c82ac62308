// Stand-in for the VE Drive web service (SharePointASMX) that UnifiedGUI calls: searches the
// files of <data>/vedrive and answers with the DataSets the VE Drive client reads.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace ServiceStandIn
{
    internal sealed class VEDriveStandIn
    {
        public const string Ns = "http://tempuri.org/";

        private readonly StandInServer _server;
        private readonly string _root;
        private readonly Dictionary<int, VEDriveQuery> _queries = new Dictionary<int, VEDriveQuery>();
        private readonly Dictionary<string, string> _formats = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private int _lastId;

        public VEDriveStandIn(StandInServer server)
        {
            _server = server;
            _root = Path.Combine(server.DataFolder, "vedrive");
            Directory.CreateDirectory(_root);
        }

        public void Handle(SoapCall call)
        {
            string user = SignedInUser(call);
            if (user == null)
            {
                call.Status(401, "Negotiate");
                return;
            }
            lock (_queries)
            {
                switch (call.Operation)
                {
                    case "SetFormat":
                        string format = call.Text("format");
                        if (!string.IsNullOrWhiteSpace(format))
                            _formats[user] = format;
                        call.Reply(Ns, !string.IsNullOrWhiteSpace(format));
                        break;
                    case "Query":
                        int id = ++_lastId;
                        string userFormat;
                        _formats.TryGetValue(user, out userFormat);
                        string text = call.Text("query");
                        var query = new VEDriveQuery(id, user, text, text ?? "", _root, id + ".xml", userFormat);
                        _queries.Add(id, query);
                        call.Reply(Ns, query.Info());
                        break;
                    case "GetCachedQueries":
                        call.Reply(Ns, CachedQueries(user));
                        break;
                    case "QueryCompletion":
                        call.Reply(Ns, Find(call, user).Percent);
                        break;
                    case "EstimatedQueryCompTime":
                        call.Reply(Ns, Find(call, user).TimeLeft);
                        break;
                    case "RemoveCachedQueries":
                        _queries.Remove(Find(call, user).Id);
                        call.Reply(Ns, (object)null);
                        break;
                    case "GetContent":
                        call.Reply(Ns, Find(call, user).Content(call.Text("reference")));
                        break;
                    default:
                        call.Fault("Unknown operation: " + call.Operation);
                        break;
                }
            }
        }

        private VEDriveQuery Find(SoapCall call, string user)
        {
            VEDriveQuery query;
            int id = call.Int("queryID");
            if (!_queries.TryGetValue(id, out query) || !string.Equals(query.Owner, user, StringComparison.OrdinalIgnoreCase))
                throw new Exception("Unknown query: " + id);
            return query;
        }

        private DataSet CachedQueries(string user)
        {
            var ds = new DataSet("CachedQueries");
            var table = ds.Tables.Add("Query_Cache");
            table.Columns.Add("Query_ID", typeof(int));
            table.Columns.Add("Query_String");
            table.Columns.Add("Query_File");
            table.Columns.Add("Query_Status", typeof(int));
            table.Columns.Add("Est_Completion_Time");
            table.Columns.Add("Date_Submitted");
            foreach (var query in _queries.Values.Where(q => string.Equals(q.Owner, user, StringComparison.OrdinalIgnoreCase)))
                table.Rows.Add(query.Id, query.Text, query.RefFile, query.Percent, query.TimeLeft, query.Date);
            return ds;
        }

        /// <summary>
        /// Windows (Negotiate) sign-in: on Windows the listener has checked the user's Windows
        /// account; elsewhere the stand-in sees "Negotiate " + base64("name:password"), the token
        /// that NegotiateClientStandIn sends (Mono has no Negotiate client of its own).
        /// </summary>
        private string SignedInUser(SoapCall call)
        {
            if (call.User != null && call.User.Identity.IsAuthenticated)
                return call.User.Identity.Name;
            string header = call.Request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Negotiate ", StringComparison.OrdinalIgnoreCase))
                return null;
            try
            {
                // A real Negotiate header carries an SPNEGO (Kerberos or NTLM) token, not a
                // readable pair. Here the token is simply Base64-decoded and checked against
                // users.txt, in a single round with no continuation challenge. Text that is not
                // Base64 yields no user and therefore a 401.
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(10).Trim()));
                int colon = pair.IndexOf(':');
                string name = colon > 0 ? pair.Substring(0, colon) : null;
                return name != null && _server.IsUser(name, pair.Substring(colon + 1)) ? name : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// A cached query: the files under the root's folders (each top folder a data silo) whose
    /// name or content holds the keyword (direct matches), or that lie in a folder whose name
    /// holds it (indirect matches). The scan runs in the background and reports its progress.
    /// </summary>
    internal sealed class VEDriveQuery
    {
        private static readonly string[] DocumentExtensions =
            { ".pdf", ".doc", ".docx", ".txt", ".rtf", ".xls", ".xlsx", ".ppt", ".pptx", ".htm", ".html", ".jpg", ".png", ".bmp", ".gif" };

        private readonly string _root;
        private readonly string _keyword;
        private readonly string _modelType;
        private readonly string[] _files;
        private readonly Dictionary<string, bool> _hits = new Dictionary<string, bool>(); // path -> direct
        private readonly DateTime _started = DateTime.Now;
        private readonly ManualResetEvent _done = new ManualResetEvent(false);
        private int _scanned;

        /// <param name="keyword">The text searched for; null matches every file.</param>
        /// <param name="modelType">Type given to model files; null gives their extension.</param>
        public VEDriveQuery(int id, string owner, string text, string keyword, string root, string refFile, string modelType)
        {
            Id = id;
            Owner = owner;
            Text = text;
            _keyword = keyword;
            RefFile = refFile;
            Date = _started.ToString("yyyy-MM-dd HH:mm:ss");
            _root = root;
            _modelType = modelType;
            _files = Silos().SelectMany(s => Directory.GetFiles(s, "*", SearchOption.AllDirectories))
                            .Where(f => !Path.GetFileName(f).StartsWith(".")).ToArray();
            ThreadPool.QueueUserWorkItem(_ => Scan());
        }

        public int Id { get; private set; }
        public string Owner { get; private set; }
        public string Text { get; private set; }
        public string RefFile { get; private set; }
        public string Date { get; private set; }

        public int Percent
        {
            get { return _done.WaitOne(0) ? 100 : Math.Min(99, _scanned * 100 / Math.Max(1, _files.Length)); }
        }

        public string TimeLeft
        {
            get
            {
                int scanned = _scanned;
                if (_done.WaitOne(0))
                    return TimeSpan.Zero.ToString();
                if (scanned == 0)
                    return "Unknown";
                var left = TimeSpan.FromTicks((DateTime.Now - _started).Ticks / scanned * (_files.Length - scanned));
                return TimeSpan.FromSeconds(Math.Ceiling(left.TotalSeconds)).ToString();
            }
        }

        public void Wait()
        {
            _done.WaitOne();
        }

        private IEnumerable<string> Silos()
        {
            return Directory.GetDirectories(_root).Where(d => !Path.GetFileName(d).StartsWith(".")).OrderBy(d => d, StringComparer.OrdinalIgnoreCase);
        }

        private void Scan()
        {
            foreach (string file in _files)
            {
                bool? match = Match(file);
                if (match.HasValue)
                    lock (_hits) _hits[file] = match.Value;
                Interlocked.Increment(ref _scanned);
            }
            _done.Set();
        }

        private bool? Match(string file)
        {
            if (_keyword == null || Holds(Path.GetFileName(file)))
                return true;
            try
            {
                if (Holds(File.ReadAllText(file)))
                    return true;
            }
            catch (IOException)
            {
            }
            // Indirect: a folder from the silo down to the file holds the keyword.
            for (string dir = Path.GetDirectoryName(file); dir.Length > _root.Length; dir = Path.GetDirectoryName(dir))
            {
                if (Holds(Path.GetFileName(dir)))
                    return false;
            }
            return null;
        }

        private bool Holds(string text)
        {
            return text.IndexOf(_keyword, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        #region Content

        public DataSet Info()
        {
            var ds = new DataSet("Query");
            var info = ds.Tables.Add("Query_Info");
            info.Columns.Add("Query_ID", typeof(int));
            info.Columns.Add("Query_String");
            info.Columns.Add("Date_Submitted");
            info.Rows.Add(Id, Text, Date);
            return ds;
        }

        /// <summary>
        /// Answers a reference: the query file gives the silos, a silo file ("name.xml") or a
        /// folder name gives a list, a file name gives the file (a .csv one as a table).
        /// </summary>
        public DataSet Content(string reference)
        {
            Dictionary<string, bool> hits;
            lock (_hits) hits = new Dictionary<string, bool>(_hits);

            if (reference == RefFile)
                return Root(hits);
            foreach (string silo in Silos())
            {
                if (reference == Path.GetFileName(silo) + ".xml")
                    return List(silo, hits);
            }
            foreach (string hit in hits.Keys)
            {
                for (string dir = Path.GetDirectoryName(hit); dir.Length > _root.Length; dir = Path.GetDirectoryName(dir))
                {
                    if (Path.GetFileName(dir) == reference)
                        return List(dir, hits);
                }
            }
            // A file: one of the hits, else any file of that name (a component an assembly names).
            string name = StandInServer.FileName(reference);
            string file = hits.Keys.FirstOrDefault(h => Path.GetFileName(h) == name) ?? _files.FirstOrDefault(f => Path.GetFileName(f) == name);
            if (file == null)
                return null;
            return Path.GetExtension(file).Equals(".csv", StringComparison.OrdinalIgnoreCase) ? Table(file) : FileContent(file, (string)Kind(file)[1]);
        }

        private DataSet Root(Dictionary<string, bool> hits)
        {
            var ds = new DataSet("Query");
            var info = ds.Tables.Add("Query_Info");
            info.Columns.Add("Query_ID", typeof(int));
            info.Columns.Add("Query_String");
            info.Rows.Add(Id, Text);
            var silos = ds.Tables.Add("Data_Silo");
            silos.Columns.Add("Name");
            silos.Columns.Add("File");
            silos.Columns.Add("Query_matches", typeof(int));
            silos.Columns.Add("Indirect_Query_matches", typeof(int));
            foreach (string silo in Silos())
            {
                var inSilo = hits.Where(h => h.Key.StartsWith(silo + Path.DirectorySeparatorChar)).ToList();
                silos.Rows.Add(Path.GetFileName(silo), Path.GetFileName(silo) + ".xml", inSilo.Count(h => h.Value), inSilo.Count(h => !h.Value));
            }
            return ds;
        }

        private DataSet List(string folder, Dictionary<string, bool> hits)
        {
            var ds = new DataSet("Query_List");
            var info = ds.Tables.Add("Query_Info");
            info.Columns.Add("Query_ID", typeof(int));
            info.Columns.Add("Query_String");
            info.Columns.Add("Query_Container");
            info.Rows.Add(Id, Text, Path.GetFileName(folder));
            var files = ds.Tables.Add("File");
            files.Columns.Add("Name");
            files.Columns.Add("Type");
            files.Columns.Add("SubType");
            foreach (string dir in Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
            {
                if (hits.Keys.Any(h => h.StartsWith(dir + Path.DirectorySeparatorChar)))
                    files.Rows.Add(Path.GetFileName(dir), "XML", "List");
            }
            foreach (string hit in hits.Keys.Where(h => Path.GetDirectoryName(h) == folder).OrderBy(h => h, StringComparer.OrdinalIgnoreCase))
                files.Rows.Add(Kind(hit));
            return ds;
        }

        /// <summary>
        /// Name, Type and SubType of a file row: .psobject an assembly structure, .csv a table,
        /// .url a web link (named by its URL), documents by extension, anything else a model.
        /// </summary>
        private object[] Kind(string file)
        {
            string name = Path.GetFileName(file);
            string extension = Path.GetExtension(file).ToLowerInvariant();
            if (extension == ".psobject")
                return new object[] { name, "PSObject", null };
            if (extension == ".csv")
                return new object[] { name, "XML", "Table" };
            if (extension == ".url")
            {
                string url = File.ReadAllLines(file).Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith("URL=", StringComparison.OrdinalIgnoreCase));
                return new object[] { url != null ? url.Substring(4) : name, "DOCUMENT", "URL" };
            }
            if (DocumentExtensions.Contains(extension))
                return new object[] { name, "DOCUMENT", null };
            return new object[] { name, _modelType ?? extension.TrimStart('.').ToUpperInvariant(), null };
        }

        private DataSet Table(string file)
        {
            var ds = new DataSet("Query_Table");
            var info = ds.Tables.Add("Query_Info");
            info.Columns.Add("Query_ID", typeof(int));
            info.Columns.Add("Query_String");
            info.Columns.Add("Query_Container");
            info.Rows.Add(Id, Text, Path.GetFileName(file));
            var rows = ds.Tables.Add("Row");
            string[] lines = File.ReadAllLines(file).Where(l => l.Trim().Length > 0).ToArray();
            if (lines.Length > 0)
            {
                foreach (string column in lines[0].Split(','))
                    rows.Columns.Add(column.Trim());
                foreach (string line in lines.Skip(1))
                {
                    var row = rows.NewRow();
                    string[] cells = line.Split(',');
                    for (int i = 0; i < rows.Columns.Count; i++)
                        row[i] = i < cells.Length ? cells[i].Trim() : "";
                    rows.Rows.Add(row);
                }
            }
            return ds;
        }

        /// <summary>
        /// One file as the clients read it: a "File" row with Name, Type and the content as Base64.
        /// </summary>
        public static DataSet FileContent(string file, string type)
        {
            var ds = new DataSet("Content");
            var table = ds.Tables.Add("File");
            table.Columns.Add("Name");
            table.Columns.Add("Type");
            table.Columns.Add("Base64");
            table.Rows.Add(Path.GetFileName(file), type, Convert.ToBase64String(File.ReadAllBytes(file)));
            return ds;
        }

        #endregion
    }
}

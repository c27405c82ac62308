// Stand-in for the SharePoint-style Authentication service and the PDM-Exchange web service that
// UnifiedGUI calls: projects are the folders under <data>/pdmexchange, their files the files in them.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace ServiceStandIn
{
    internal sealed class PDMExchangeStandIn
    {
        public const string Ns = "http://tempuri.org/";
        public const string AuthenticationNs = "http://schemas.microsoft.com/sharepoint/soap/";
        public const string CookieName = "PDMExchangeAuth";
        private const int TimeoutSeconds = 1800;

        private readonly StandInServer _server;
        private readonly string _root;
        private readonly Dictionary<string, Tuple<string, DateTime>> _tokens = new Dictionary<string, Tuple<string, DateTime>>();
        private readonly Dictionary<string, VEDriveQuery> _projectQueries = new Dictionary<string, VEDriveQuery>();
        private int _lastQueryId;

        public PDMExchangeStandIn(StandInServer server)
        {
            _server = server;
            _root = Path.Combine(server.DataFolder, "pdmexchange");
            Directory.CreateDirectory(_root);
        }

        #region Authentication

        /// <summary>
        /// Mode answers Forms; Login checks users.txt and sets the cookie that PDM-Exchange requires.
        /// </summary>
        public void HandleAuthentication(SoapCall call)
        {
            if (call.Operation == "Mode")
            {
                // Mode always answers Forms in this stub, whatever the caller asks. SharePoint's
                // Authentication service instead reports the authentication mode that the site is
                // set up with, such as Windows or Forms.
                call.Reply(AuthenticationNs, "Forms");
            }
            else if (call.Operation == "Login")
            {
                bool ok = _server.IsUser(call.Text("username"), call.Text("password"));
                if (ok)
                {
                    string token = Guid.NewGuid().ToString("N");
                    lock (_tokens)
                        _tokens[token] = Tuple.Create(call.Text("username"), DateTime.UtcNow.AddSeconds(TimeoutSeconds));
                    call.Response.AppendHeader("Set-Cookie", CookieName + "=" + token + "; path=/");
                }
                call.Reply(AuthenticationNs, w =>
                {
                    w.WriteElementString("CookieName", AuthenticationNs, CookieName);
                    w.WriteElementString("ErrorCode", AuthenticationNs, ok ? "NoError" : "PasswordNotMatch");
                    // TimeoutSeconds is the fixed 1800 of this stub, which is also the lifetime
                    // given to each token in _tokens. SharePoint instead reports the forms sign-in
                    // timeout that the site is configured with.
                    w.WriteElementString("TimeoutSeconds", AuthenticationNs, XmlConvert.ToString(TimeoutSeconds));
                });
            }
            else
            {
                call.Fault("Unknown operation: " + call.Operation);
            }
        }

        private string SignedInUser(SoapCall call)
        {
            string token = call.Cookie(CookieName);
            Tuple<string, DateTime> entry;
            lock (_tokens)
                return token != null && _tokens.TryGetValue(token, out entry) && entry.Item2 > DateTime.UtcNow ? entry.Item1 : null;
        }

        #endregion

        public void Handle(SoapCall call)
        {
            string user = SignedInUser(call);
            if (user == null)
            {
                call.Status(401);
                return;
            }
            lock (_projectQueries)
            {
                switch (call.Operation)
                {
                    case "GetProjectStructure":
                        call.Reply(Ns, Structure());
                        break;
                    case "GetProjectsLastModifiedDate":
                        call.Reply(Ns, AllProjects().SelectMany(p => new[] { Directory.GetLastWriteTimeUtc(p.Folder), File.GetLastWriteTimeUtc(Path.Combine(p.Folder, ".project")) })
                                                    .Concat(new[] { Directory.GetLastWriteTimeUtc(_root) }).Max());
                        break;
                    case "GetProjectContentLastModifiedDate":
                        var folder = Find(call.Text("projectId")).Folder;
                        call.Reply(Ns, Directory.GetFiles(folder).Select(File.GetLastWriteTimeUtc).Concat(new[] { Directory.GetLastWriteTimeUtc(folder) }).Max());
                        break;
                    case "GetContent":
                        call.Reply(Ns, Content(user, Find(call.Text("projectId")), call.Text("fileName")));
                        break;
                    case "SendContent":
                        call.Reply(Ns, Store(call.Text("projectId"), call.Text("fileName"), call.Bytes("fileBytes")));
                        break;
                    case "SendUpdatedPsobject":
                        call.Reply(Ns, FindOrNull(call.Text("originalId")) == null
                            ? "Error: unknown original project " + call.Text("originalId")
                            : Store(call.Text("projectId"), call.Text("fileName"), call.Bytes("fileBytes")));
                        break;
                    case "CreateProject":
                        call.Reply(Ns, CreateProject(call.Text("parentId"), call.Text("name"), call.Text("description")));
                        break;
                    case "RenameProject":
                        call.Reply(Ns, RenameProject(call.Text("projectId"), call.Text("name"), call.Text("description"), call.Bool("isURLRenamed")));
                        break;
                    case "DeleteProject":
                        var doomed = FindOrNull(call.Text("projectId"));
                        if (doomed != null)
                            Directory.Delete(doomed.Folder, true);
                        call.Reply(Ns, doomed == null ? "Error: unknown project " + call.Text("projectId") : doomed.Id);
                        break;
                    case "ShapeSpaceFunctionParameterInfo":
                        call.Reply(Ns, ParameterInfo(call.Text("functionName")));
                        break;
                    case "ShapeSpaceRunFunction":
                        var options = new List<KeyValuePair<string, string>>();
                        var list = call.Element("options");
                        if (list != null)
                            foreach (XmlElement pair in list.ChildNodes.OfType<XmlElement>())
                                options.Add(new KeyValuePair<string, string>(call.Text("Key", pair), call.Text("Value", pair)));
                        call.Reply(Ns, RunFunction(call.Text("projectId"), call.Text("functionName"), options));
                        break;
                    default:
                        call.Fault("Unknown operation: " + call.Operation);
                        break;
                }
            }
        }

        #region Projects

        private sealed class Project
        {
            public string Folder, Id, Name, Description, ParentId;
            public bool ShapeSearch;
            public Dictionary<string, string> Values;

            public bool IsQuery { get { return Name.StartsWith("Query"); } }

            /// <summary>
            /// .project in the project's folder holds id=, name= (when it differs from the
            /// folder's), description= and shapesearch= lines.
            /// </summary>
            public void Save()
            {
                File.WriteAllLines(Path.Combine(Folder, ".project"), Values.Select(kv => kv.Key + "=" + kv.Value));
            }
        }

        private static Project Load(string folder, string parentId)
        {
            var values = new Dictionary<string, string>();
            string file = Path.Combine(folder, ".project");
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file).Where(l => l.Contains("=")))
                    values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
            }
            string name, description, shapeSearch;
            var project = new Project
            {
                Folder = folder,
                ParentId = parentId,
                Name = values.TryGetValue("name", out name) ? name : Path.GetFileName(folder),
                Description = values.TryGetValue("description", out description) ? description : "",
                ShapeSearch = !values.TryGetValue("shapesearch", out shapeSearch) || shapeSearch != "false",
                Values = values
            };
            if (!values.ContainsKey("id"))
            {
                values["id"] = Guid.NewGuid().ToString();
                project.Save();
            }
            project.Id = values["id"];
            return project;
        }

        /// <summary>
        /// Every project, parents before their children. A "Query..." project holds a VE Drive
        /// query result: its sub-folders are data silos, not projects.
        /// </summary>
        private List<Project> AllProjects()
        {
            var list = new List<Project>();
            AddProjects(list, _root, null);
            return list;
        }

        private static void AddProjects(List<Project> list, string folder, string parentId)
        {
            foreach (string dir in Directory.GetDirectories(folder).Where(d => !Path.GetFileName(d).StartsWith(".")).OrderBy(d => d, StringComparer.CurrentCulture))
            {
                var project = Load(dir, parentId);
                list.Add(project);
                if (!project.IsQuery)
                    AddProjects(list, dir, project.Id);
            }
        }

        private Project FindOrNull(string id)
        {
            return AllProjects().FirstOrDefault(p => p.Id == id);
        }

        private Project Find(string id)
        {
            var project = FindOrNull(id);
            if (project == null)
                throw new Exception("Unknown project: " + id);
            return project;
        }

        private DataSet Structure()
        {
            var ds = new DataSet("Projects");
            var table = ds.Tables.Add("Project");
            table.Columns.Add("Project_Id");
            table.Columns.Add("Project_Name");
            table.Columns.Add("Project_Description");
            table.Columns.Add("ShapeSearchEnabled", typeof(bool));
            table.Columns.Add("Parent_Project_id");
            foreach (var project in AllProjects())
                table.Rows.Add(project.Id, project.Name, project.Description, project.ShapeSearch, project.ParentId);
            return ds;
        }

        private string CreateProject(string parentId, string name, string description)
        {
            string parentFolder = string.IsNullOrEmpty(parentId) ? _root : (FindOrNull(parentId) ?? new Project()).Folder;
            if (parentFolder == null)
                return "Error: unknown parent project " + parentId;
            if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.StartsWith("."))
                return "Error: invalid project name";
            string folder = Path.Combine(parentFolder, name);
            if (Directory.Exists(folder))
                return "Error: a project named " + name + " already exists";
            Directory.CreateDirectory(folder);
            var project = Load(folder, parentId);
            project.Values["description"] = description ?? "";
            project.Save();
            return project.Id;
        }

        /// <summary>
        /// Changes the name and description; with isURLRenamed the folder (the project's URL) too.
        /// </summary>
        private string RenameProject(string projectId, string name, string description, bool isURLRenamed)
        {
            var project = FindOrNull(projectId);
            if (project == null)
                return "Error: unknown project " + projectId;
            if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.StartsWith("."))
                return "Error: invalid project name";
            if (isURLRenamed)
            {
                string folder = Path.Combine(Path.GetDirectoryName(project.Folder), name);
                if (folder != project.Folder)
                {
                    if (Directory.Exists(folder))
                        return "Error: a project named " + name + " already exists";
                    Directory.Move(project.Folder, folder);
                    project.Folder = folder;
                }
                project.Values.Remove("name");
            }
            else
            {
                project.Values["name"] = name;
            }
            project.Values["description"] = description ?? "";
            project.Save();
            return project.Id;
        }

        #endregion

        #region Files

        /// <summary>
        /// No file name: the project's files (Name, Type, Viewable). A file name: that file as Base64.
        /// In a "Query..." project the names are VE Drive references into the project's query.
        /// </summary>
        private DataSet Content(string user, Project project, string fileName)
        {
            if (project.IsQuery)
            {
                string rootReference = project.Name.Substring(5) + ".xml";
                VEDriveQuery query;
                if (fileName == rootReference || !_projectQueries.TryGetValue(project.Id, out query))
                {
                    query = new VEDriveQuery(++_lastQueryId, user, project.Name, null, project.Folder, rootReference, null);
                    query.Wait();
                    _projectQueries[project.Id] = query;
                }
                return query.Content(fileName);
            }
            if (string.IsNullOrEmpty(fileName))
            {
                var ds = new DataSet("Contents");
                var table = ds.Tables.Add("File");
                table.Columns.Add("Name");
                table.Columns.Add("Type");
                table.Columns.Add("Viewable", typeof(bool));
                foreach (string file in Files(project))
                    table.Rows.Add(Path.GetFileName(file), TypeOf(file), IsViewable(file));
                return ds;
            }
            string path = Path.Combine(project.Folder, StandInServer.FileName(fileName));
            return File.Exists(path) ? VEDriveQuery.FileContent(path, TypeOf(path)) : null;
        }

        private static IEnumerable<string> Files(Project project)
        {
            // A file's picture (<file>.png beside it) is its search thumbnail, not a file of its own.
            return Directory.GetFiles(project.Folder).Where(f => !Path.GetFileName(f).StartsWith(".") && !(f.EndsWith(".png") && File.Exists(f.Remove(f.Length - 4))))
                            .OrderBy(f => f, StringComparer.CurrentCulture);
        }

        private static string TypeOf(string file)
        {
            return IsViewable(file) ? "PSObject" : Path.GetExtension(file).TrimStart('.').ToUpperInvariant();
        }

        /// <summary>
        /// Assembly structures (.psobject) are what the viewer opens.
        /// </summary>
        private static bool IsViewable(string file)
        {
            return Path.GetExtension(file).Equals(".psobject", StringComparison.OrdinalIgnoreCase);
        }

        private static string FileId(Project project, string name)
        {
            using (var md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(project.Id + "/" + name))).ToString();
        }

        private string Store(string projectId, string fileName, byte[] bytes)
        {
            var project = FindOrNull(projectId);
            string name = StandInServer.FileName(fileName);
            if (project == null)
                return "Error: unknown project " + projectId;
            if (name.Length == 0 || name.StartsWith(".") || bytes == null)
                return "Error: no file";
            File.WriteAllBytes(Path.Combine(project.Folder, name), bytes);
            return FileId(project, name);
        }

        #endregion

        #region Shape search

        /// <summary>
        /// The stand-in's shape search works on file names and contents only: filter (name, type),
        /// findsimilars (same type, or size within 10%), findduplicates (same bytes).
        /// </summary>
        private static DataTable ParameterInfo(string function)
        {
            var table = new DataTable("Parameters");
            foreach (string column in new[] { "Name", "Displayame", "Description", "ExampleValue", "IncompatableWith" })
                table.Columns.Add(column);
            table.Columns.Add("FixedValues", typeof(bool));
            table.Columns.Add("FixedValueChoices");
            switch (function)
            {
                case "filter":
                    table.Rows.Add("name", "Name", "Text the file name holds", "bolt", "", false, "");
                    table.Rows.Add("type", "Type", "File extension", "vwr", "", false, "");
                    break;
                case "findsimilars":
                    table.Rows.Add("uri", "File", "The file to compare with", "", "", false, "");
                    table.Rows.Add("profile", "Profile", "What makes files similar", "type", "", true, "type, size");
                    break;
                default:
                    throw new Exception("Unknown function: " + function);
            }
            return table;
        }

        private DataSet RunFunction(string projectId, string function, List<KeyValuePair<string, string>> options)
        {
            var ds = new DataSet("Search");
            try
            {
                var project = Find(projectId);
                Func<string, bool> isMatch;
                string uri = options.Where(o => o.Key == "uri").Select(o => o.Value).FirstOrDefault();
                string profile = options.Where(o => o.Key == "profile").Select(o => o.Value).FirstOrDefault() ?? "type";
                string other = function == "filter" ? null : FromUri(uri);
                switch (function)
                {
                    case "filter":
                        isMatch = f => options.All(o =>
                            o.Key == "name" ? Path.GetFileName(f).IndexOf(o.Value, StringComparison.OrdinalIgnoreCase) >= 0
                            : o.Key == "type" ? Path.GetExtension(f).TrimStart('.').Equals(o.Value.TrimStart('.'), StringComparison.OrdinalIgnoreCase)
                            : Fail("Unknown option: " + o.Key));
                        break;
                    case "findsimilars":
                        long size = new FileInfo(other).Length;
                        isMatch = profile == "size" ? (Func<string, bool>)(f => Math.Abs(new FileInfo(f).Length - size) <= size / 10)
                            : profile == "type" ? f => Path.GetExtension(f).Equals(Path.GetExtension(other), StringComparison.OrdinalIgnoreCase)
                            : f => Fail("Unknown profile: " + profile);
                        break;
                    case "findduplicates":
                        byte[] bytes = File.ReadAllBytes(other);
                        isMatch = f => File.ReadAllBytes(f).SequenceEqual(bytes);
                        break;
                    default:
                        throw new Exception("Unknown function: " + function);
                }
                var results = ds.Tables.Add("Results");
                foreach (string column in new[] { "FileName", "Uri", "Thumbnail", "IV" })
                    results.Columns.Add(column);
                foreach (string file in Files(project).Where(f => f != other && isMatch(f)))
                    results.Rows.Add(Path.GetFileName(file), "pdmexchange:" + project.Id + "/" + Path.GetFileName(file),
                        File.Exists(file + ".png") ? PageUrl("thumbnail", project, file) : "", PageUrl("iv", project, file));
            }
            catch (Exception ex)
            {
                ds = new DataSet("Search");
                ds.Tables.Add("Error").Columns.Add("message");
                ds.Tables[0].Rows.Add(ex.Message);
            }
            return ds;
        }

        private string PageUrl(string kind, Project project, string file)
        {
            return _server.BaseUrl + "pdmexchange/" + kind + "/" + project.Id + "/" + Uri.EscapeDataString(Path.GetFileName(file));
        }

        /// <summary>
        /// GET pdmexchange/iv/projectId/fileName: a page naming the file, its project and size (in
        /// place of a remote rendering); pdmexchange/thumbnail/projectId/fileName: the picture beside
        /// the file (fileName.png). The browser and the image loader send no sign-in cookie.
        /// </summary>
        public void HandlePage(SoapCall call, string[] parts)
        {
            lock (_projectQueries)
            {
                var project = parts.Length == 5 ? FindOrNull(parts[3]) : null;
                string file = project == null ? null : Files(project).FirstOrDefault(f => Path.GetFileName(f) == Uri.UnescapeDataString(parts[4]));
                if (file != null && parts[2] == "thumbnail" && File.Exists(file + ".png"))
                    call.Send(200, "image/png", File.ReadAllBytes(file + ".png"));
                else if (file != null && parts[2] == "iv")
                    call.Send(200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(string.Format(
                        "<html><head><title>{0}</title></head><body><h1>{0}</h1><p>Project: {1}</p><p>Size: {2} bytes</p></body></html>",
                        WebUtility.HtmlEncode(Path.GetFileName(file)), WebUtility.HtmlEncode(project.Name), new FileInfo(file).Length)));
                else
                    call.Status(404);
            }
        }

        private static bool Fail(string message)
        {
            throw new Exception(message);
        }

        /// <summary>
        /// "pdmexchange:projectId/fileName", as the search results give it, to the file's path.
        /// </summary>
        private string FromUri(string uri)
        {
            int slash = uri == null ? -1 : uri.IndexOf('/');
            if (slash < 0 || !uri.StartsWith("pdmexchange:"))
                throw new Exception("Invalid uri: " + uri);
            string path = Path.Combine(Find(uri.Substring(12, slash - 12)).Folder, Path.GetFileName(uri.Substring(slash + 1)));
            if (!File.Exists(path))
                throw new Exception("No such file: " + uri);
            return path;
        }

        #endregion
    }
}

/*
 * Loads and saves a PDN structure XML file as a tree of PSOObject objects linked by PSOInstance
 * children, filling the root object passed in, using one BackgroundWorker for both directions.
 * Load attaches LoadFile, starts the worker and blocks until the root's own element has been read,
 * while the rest keeps loading; GetSaveWorker attaches SaveFile and leaves starting to the caller,
 * and Stop requests cancellation of either. Saving writes the root, then level by level instances
 * before the objects they name, an order the single forward pass of LoadFile relies on. Loading
 * registers names with the two NameHelpers, and GetComponents lists names without building a tree.
 */
using System;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;

namespace UnifiedGUI.TALLANEX.Model
{
    /// <summary>
    /// A class for representing a PDN structure file with PDN object design, object instance, 
    /// and file references.
    /// </summary>
    internal class StructureFile
    {
        #region Private Members

        /// <summary>
        /// Path read by LoadFile and written by SaveFile; saving also uses this path with ".bak"
        /// appended for the previous copy.
        /// </summary>
        private readonly string _fileName;
        /// <summary>
        /// Object that loading fills in place and saving starts from; during loading it is keyed by
        /// the name attribute of the file's top-level element, not by its own Name.
        /// </summary>
        private readonly PSOObject _root;
        /// <summary>
        /// One worker serves load and save, so handlers added by Load and GetSaveWorker accumulate
        /// on its DoWork event and every later run invokes all of them.
        /// </summary>
        private readonly BackgroundWorker _worker;
        /// <summary>
        /// Receives the id of each new instance during loading and one reference per visit from the
        /// root afterwards; LoadFile calls Clear on it, so Load needs it passed in.
        /// </summary>
        private readonly NameHelper _instanceNameHelper;
        /// <summary>
        /// Same role as the instance helper, but for object names, starting with the root's name.
        /// </summary>
        private readonly NameHelper _objectNameHelper;
        /// <summary>
        /// Starts unset; Load blocks on it, and LoadFile sets it when the root's own element is
        /// finished, at the end of the file, on a stop or when the read throws.
        /// </summary>
        private readonly ManualResetEventSlim _rootReady = new ManualResetEventSlim(false);

        #endregion

        #region Constructors

        /// <summary>
        /// The worker is created with cancellation enabled; completedAction, when given, is
        /// attached to RunWorkerCompleted and so fires after each run of the worker, load or save.
        /// </summary>
        public StructureFile(string fileName, PSOObject root, NameHelper instanceNameHelper = null, NameHelper objectNameHelper = null, 
            RunWorkerCompletedEventHandler completedAction = null)
        {
            _fileName = fileName;
            _root = root;
            _worker = new BackgroundWorker();
            _worker.WorkerSupportsCancellation = true;
            if (completedAction != null)
            {
                _worker.RunWorkerCompleted += completedAction;
            }
            _instanceNameHelper = instanceNameHelper;
            _objectNameHelper = objectNameHelper;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Method to quickly parse out and return the components names contained within the passed 
        /// structure file.
        /// </summary>
        public static IEnumerable<string> GetComponents(string fileName)
        {
            // Collects the name attribute of every pdn_design and pdn_object element; the set
            // drops duplicates, so a name used as both appears once, and an element without a name
            // adds null.
            HashSet<string> result = new HashSet<string>();
            try
            {
                string name;
                using (XmlTextReader reader = new XmlTextReader(fileName))
                {
                    reader.WhitespaceHandling = WhitespaceHandling.None;
                    // With no resolver, external DTDs and entities referenced by the file are not
                    // fetched.
                    reader.XmlResolver = null;
                    while (reader.ReadToFollowing("pdn_design"))
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "pdn_design")
                        {
                            name = reader.GetAttribute("name");
                            result.Add(name);
                        }
                    }
                }
                // The reader only moves forward, so the second element kind is found by opening
                // the file again.
                using (XmlTextReader reader = new XmlTextReader(fileName))
                {
                    reader.WhitespaceHandling = WhitespaceHandling.None;
                    reader.XmlResolver = null;
                    while (reader.ReadToFollowing("pdn_object"))
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "pdn_object")
                        {
                            name = reader.GetAttribute("name");
                            result.Add(name);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged, not thrown: the caller gets the names gathered before the
                // failure, or an empty set.
                Services.ServiceLocator.Log.Exception("Failed to load structure file: " + fileName, e);
            }
            return result;
        }

        /// <summary>
        /// Returns as soon as the root's element has been read, while the rest of the file keeps
        /// loading on the worker; the end of the whole load is only reported through
        /// RunWorkerCompleted.
        /// </summary>
        public void Load()
        {
            _worker.DoWork += (s, a) => { LoadFile(a); };
            _worker.RunWorkerAsync();
            _rootReady.Wait();
        }

        /// <summary>
        /// Only attaches SaveFile; the caller starts the returned worker with RunWorkerAsync and
        /// can subscribe to its events first.
        /// </summary>
        public BackgroundWorker GetSaveWorker()
        {
            _worker.DoWork += (s, a) => { SaveFile(a); };
            return _worker;
        }

        /// <summary>
        /// Only requests cancellation and returns at once; the load and save loops notice it at
        /// their next CancellationPending check, so some work may still run after this call.
        /// </summary>
        public void Stop()
        {
            if (_worker.IsBusy)
            {
                _worker.CancelAsync();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs on the worker. The old backup is deleted and the current file renamed to it before
        /// a new one is written, so if writing fails the previous content stays in the ".bak" file.
        /// Exceptions are not caught here and reach RunWorkerCompleted through its Error property.
        /// </summary>
        private void SaveFile(DoWorkEventArgs args)
        {
            Services.ServiceLocator.Log.Debug("Saving XML structure file: " + _fileName);
            // objDone and instDone hold the names already written, so an object or instance
            // reached by several paths is written once.
            HashSet<string> objDone = new HashSet<string>();
            HashSet<string> instDone = new HashSet<string>();
            // toStore holds the instances of the current level and instToStore collects those of
            // the next.
            List<PSOInstance> instToStore = new List<PSOInstance>();
            List<PSOInstance> toStore = new List<PSOInstance>();
            if (File.Exists(_fileName + ".bak"))
            {
                File.Delete(_fileName + ".bak");
            }
            if (File.Exists(_fileName))
            {
                File.Move(_fileName, _fileName + ".bak");
            }

            using (XmlTextWriter writer = new XmlTextWriter(new StreamWriter(_fileName)))
            {
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("psobject");
                writer.WriteAttributeString("version", "1");
                // Uses the current culture's date format.
                writer.WriteAttributeString("date", DateTime.Now.ToString());
                writer.WriteAttributeString("name", _root.Name);
                writer.WriteAttributeString("units", "1.0");
                // Always write the root node.
                WritePSODesign(_root, writer, toStore);
                // Each pass writes the current level's pdn_instance elements, then the pdn_object
                // elements they point to, whose children form the next level. Example: root R has
                // instances a and b of object X, and X has instance c of object Y; pass one writes
                // a, b and X once, queuing c; pass two writes c and Y; nothing is queued and the
                // loop ends. Skipping written objects also keeps their children from being queued
                // again.
                while (toStore.Count > 0 && !_worker.CancellationPending)
                {
                    // Instances are written before objects in each pass, so the first pdn_instance
                    // naming an object precedes that object's element, and every instance id has
                    // appeared in a children list before its own element; LoadFile needs both
                    // orders.
                    foreach (PSOInstance inst in toStore)
                    {
                        if (!instDone.Contains(inst.Name))
                        {
                            WritePSOInstance(inst, writer);
                            instDone.Add(inst.Name);
                        }
                    }
                    instToStore.Clear();
                    foreach (PSOInstance inst in toStore)
                    {
                        if (!objDone.Contains(inst.Child.Name))
                        {
                            WritePSOObject(inst.Child, writer, instToStore);
                            objDone.Add(inst.Child.Name);
                        }
                    }
                    // Moves the collected next level into the current one; an empty next level
                    // ends the loop.
                    toStore.Clear();
                    if (instToStore.Count > 0)
                    {
                        toStore.AddRange(instToStore);
                    }
                }
                // Runs on a stop too, so a cancelled save leaves a well-formed but partial file,
                // with the previous version in the ".bak" file.
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            // Cancel marks the run cancelled in RunWorkerCompleted; success sets Result to the
            // string "True".
            if (_worker.CancellationPending)
            {
                args.Cancel = true;
                Services.ServiceLocator.Log.Debug("Save cancelled: " + _fileName);
            }
            else
            {
                args.Result = Boolean.TrueString;
                Services.ServiceLocator.Log.Debug("Save completed (instances=" + instDone.Count + ") : " + _fileName);
            }
        }

        /// <summary>
        /// Writes the root with its children list, attached files and attributes, and appends each
        /// child instance to the caller's list, which is how SaveFile seeds its first level.
        /// </summary>
        private void WritePSODesign(PSOObject obj, XmlTextWriter writer, List<PSOInstance> instances)
        {
            writer.WriteStartElement("pdn_design");
            writer.WriteAttributeString("name", obj.Name);
            if (obj.File != null)
            {
                writer.WriteAttributeString("file", obj.File);
            }

            // Each child entry pairs the instance's id with the name of the object it points to;
            // LoadFile creates the PSOInstance from the id.
            if (obj.HasChildren())
            {
                writer.WriteStartElement("children");
                foreach (PSOInstance inst in obj.Children)
                {
                    writer.WriteStartElement("child");
                    writer.WriteAttributeString("id", inst.Name);
                    writer.WriteAttributeString("name", inst.ObjectName);
                    writer.WriteEndElement();
                    instances.Add(inst);
                }
                writer.WriteEndElement();
            }

            if (obj.HasAttachedFiles())
            {
                writer.WriteStartElement("files");
                foreach (string file in obj.AttachedFiles)
                {
                    writer.WriteStartElement("file");
                    writer.WriteAttributeString("name", file);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            WriteAttributes(obj.Attributes, writer);
            // A full end tag is written even when the element is empty, because LoadFile reads on
            // until it meets a pdn_design end element and a self-closing tag produces none.
            writer.WriteFullEndElement();
        }

        /// <summary>
        /// Same layout as WritePSODesign except the element name pdn_object, used for every object
        /// below the root.
        /// </summary>
        private void WritePSOObject(PSOObject obj, XmlTextWriter writer, List<PSOInstance> instances)
        {
            writer.WriteStartElement("pdn_object");
            writer.WriteAttributeString("name", obj.Name);
            if (obj.File != null)
            {
                writer.WriteAttributeString("file", obj.File);
            }

            if (obj.HasChildren())
            {
                writer.WriteStartElement("children");
                foreach (PSOInstance inst in obj.Children)
                {
                    writer.WriteStartElement("child");
                    writer.WriteAttributeString("id", inst.Name);
                    writer.WriteAttributeString("name", inst.ObjectName);
                    writer.WriteEndElement();
                    instances.Add(inst);
                }
                writer.WriteEndElement();
            }

            if (obj.HasAttachedFiles())
            {
                writer.WriteStartElement("files");
                foreach (string file in obj.AttachedFiles)
                {
                    writer.WriteStartElement("file");
                    writer.WriteAttributeString("name", file);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            WriteAttributes(obj.Attributes, writer);
            // Full end tag for the same reason as in WritePSODesign: LoadFile looks for a
            // pdn_object end element.
            writer.WriteFullEndElement();
        }

        /// <summary>
        /// Writes nothing for an empty list, so reading back leaves the list empty.
        /// </summary>
        private void WriteAttributes(List<PSOAttribute> attributes, XmlTextWriter writer)
        {
            if (attributes.Count > 0)
            {
                writer.WriteStartElement("attributes");
                foreach (PSOAttribute attr in attributes)
                {
                    writer.WriteStartElement("attribute");
                    // The data type is stored as its integer value, not its name.
                    writer.WriteAttributeString("type", ((int)attr.DataType).ToString());
                    writer.WriteAttributeString("name", attr.Name);
                    writer.WriteAttributeString("value", attr.Value);
                    // Optional parts are written only when they differ from the plain case:
                    // attr_type when ID has text, read_only when set, delim when not a comma; on
                    // reading back, each missing one reaches the PSOAttribute constructor as null.
                    if (!string.IsNullOrWhiteSpace(attr.ID))
                    {
                        writer.WriteAttributeString("attr_type", attr.ID);
                    }
                    if (attr.IsReadOnly) { writer.WriteAttributeString("read_only", Boolean.TrueString); }
                    if (attr.Delimiter != ',') { writer.WriteAttributeString("delim", attr.Delimiter.ToString()); }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes the instance id, its object's name, and the transform split into the nine-value
        /// matrix and the three-value position. Example: an identity matrix moved to (5,0,0) passes
        /// IsIdentityMatrix but fails IsPositionAtOrigin, so only position "5,0,0" is written.
        /// LoadFile also reads a scale attribute, which this method never writes.
        /// </summary>
        private void WritePSOInstance(PSOInstance inst, XmlTextWriter writer)
        {
            writer.WriteStartElement("pdn_instance");
            writer.WriteAttributeString("name", inst.Name);
            writer.WriteAttributeString("child", inst.ObjectName);
            double[] transform = inst.Transform;
            if (!transform.IsIdentityMatrix())
            {
                writer.WriteAttributeString("transform", transform.ToMatrixString());
            }
            if (!transform.IsPositionAtOrigin())
            {
                writer.WriteAttributeString("position", transform.ToPositionString());
            }
            WriteAttributes(inst.Attributes, writer);
            // Full end tag so LoadFile finds the pdn_instance end element.
            writer.WriteFullEndElement();
        }

        /// <summary>
        /// Runs on the worker and reads the file in one forward pass, dispatching on pdn_design,
        /// pdn_object and pdn_instance elements and checking CancellationPending between nodes. Any
        /// exception inside the try is logged and ends the load with a null Result.
        /// </summary>
        private void LoadFile(DoWorkEventArgs args)
        {
            // stored maps object names to objects and instances maps instance ids to instances, so
            // a name seen again resolves to the same object.
            Dictionary<string, PSOObject> stored = new Dictionary<string, PSOObject>();
            Dictionary<string, PSOInstance> instances = new Dictionary<string, PSOInstance>();

            // Cleared first so names from a previous load are dropped.
            _instanceNameHelper.Clear();
            _objectNameHelper.Clear();

            try
            {
                using (XmlTextReader reader = new XmlTextReader(_fileName))
                {
                    reader.WhitespaceHandling = WhitespaceHandling.None;
                    reader.XmlResolver = null;
                    // Moves to the top-level element; its name attribute becomes the key for
                    // _root, so the root's own element must carry that name. A missing name makes
                    // Add throw, which the catch handles.
                    reader.MoveToContent();
                    string name = reader.GetAttribute("name");
                    PSOObject current;
                    PSOInstance instance;
                    stored.Add(name, _root);
                    _objectNameHelper.AddName(name, false);
                    // The nested loops consume each element up to its end tag, so the outer Read
                    // mostly meets the next top-level element.
                    while (reader.Read() && !_worker.CancellationPending)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "pdn_design")
                            {
                                name = reader.GetAttribute("name");
                                // A design or object element can only fill an object already
                                // known: the root, or one created by an earlier pdn_instance; any
                                // other name fails the whole load.
                                if (name == null || !stored.ContainsKey(name))
                                {
                                    throw new Exception("Missing or invalid name attribute for element at line: " + reader.LineNumber);
                                }
                                current = stored[name];
                                string fileName = reader.GetAttribute("file");
                                if (fileName != null)
                                {
                                    current.File = fileName;
                                }
                                // Reads up to the matching end tag, which SaveFile always writes
                                // in full; it also stops when the file ends or a stop is
                                // requested.
                                while (!_worker.CancellationPending && reader.Read() && (reader.NodeType != XmlNodeType.EndElement || reader.Name != "pdn_design"))
                                {
                                    // Empty elements are skipped because they have no end tag, and
                                    // a nested loop entered on one would read on past the section.
                                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                                    {
                                        if (reader.Name == "children")
                                        {
                                            while (!_worker.CancellationPending && reader.Read() && (reader.NodeType != XmlNodeType.EndElement || reader.Name != "children"))
                                            {
                                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "child")
                                                {
                                                    // A second child entry with the same id, under any
                                                    // parent, adds the same PSOInstance, and only the
                                                    // first registers the id with the helper. A missing
                                                    // id makes ContainsKey throw.
                                                    name = reader.GetAttribute("id");
                                                    if (instances.ContainsKey(name))
                                                    {
                                                        instance = instances[name];
                                                    }
                                                    else
                                                    {
                                                        instance = new PSOInstance(name);
                                                        instances.Add(name, instance);
                                                        _instanceNameHelper.AddName(name, false);
                                                    }
                                                    current.Children.Add(instance);
                                                }
                                            }
                                            if (!_worker.CancellationPending)
                                            {
                                                // Children are sorted with the list's own Sort after
                                                // each section, so their order after loading need
                                                // not match the file.
                                                current.Children.Sort();
                                            }
                                        }
                                        else if (reader.Name == "files")
                                        {
                                            // Ends at the first end tag of any name, which is the
                                            // closing files tag as long as every file element is
                                            // self-closing, as SaveFile writes them.
                                            while (!_worker.CancellationPending && reader.Read() && reader.NodeType != XmlNodeType.EndElement)
                                            {
                                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "file")
                                                {
                                                    current.AttachFile(reader.GetAttribute("name"));
                                                }
                                            }
                                        }
                                        else if (reader.Name == "attributes")
                                        {
                                            // Attribute values are passed to PSOAttribute as raw
                                            // strings; those absent from the element arrive as
                                            // null.
                                            while (!_worker.CancellationPending && reader.Read() && (reader.NodeType != XmlNodeType.EndElement || reader.Name != "attributes"))
                                            {
                                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "attribute")
                                                {
                                                    current.Attributes.Add(new PSOAttribute(reader.GetAttribute("type"), reader.GetAttribute("name"), reader.GetAttribute("value"),
                                                        reader.GetAttribute("attr_type"), reader.GetAttribute("read_only"), reader.GetAttribute("delim")));
                                                }
                                            }
                                        }
                                        else if (reader.Name == "documents")
                                        {
                                            // Document entries are read past and their name and
                                            // type contents discarded; nothing from them is
                                            // stored.
                                            while (!_worker.CancellationPending && reader.Read() && reader.NodeType != XmlNodeType.EndElement)
                                            {
                                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "doc")
                                                {
                                                    reader.Read();
                                                    if (reader.Name == "name")
                                                        reader.ReadElementContentAsString();
                                                    if (reader.Name == "type")
                                                        reader.ReadElementContentAsString();
                                                }
                                            }
                                        }
                                    }
                                }
                                // After a stop the object stays in its loading state, and the stop
                                // branch at the end releases Load.
                                if (!_worker.CancellationPending)
                                {
                                    if (current == _root)
                                    {
                                        // Here Load returns to its caller, usually before the rest
                                        // of the file is read.
                                        _rootReady.Set();
                                    }
                                    current.IsLoading = false;
                                }
                            }
                            else if (reader.Name == "pdn_object")
                            {
                                // Parsed the same way as a pdn_design element; if the root's name
                                // appears here, this branch releases Load too.
                                name = reader.GetAttribute("name");
                                if (name == null || !stored.ContainsKey(name))
                                {
                                    throw new Exception("Missing or invalid name attribute for element at line: " + reader.LineNumber);
                                }
                                current = stored[name];
                                string fileName = reader.GetAttribute("file");
                                if (fileName != null)
                                {
                                    current.File = fileName;
                                }
                                while (!_worker.CancellationPending && reader.Read() && (reader.NodeType != XmlNodeType.EndElement || reader.Name != "pdn_object"))
                                {
                                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                                    {
                                        if (reader.Name == "children")
                                        {
                                            while (!_worker.CancellationPending && reader.Read() && (reader.NodeType != XmlNodeType.EndElement || reader.Name != "children"))
                                            {
                                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "child")
                                                {
                                                    name = reader.GetAttribute("id");
                                                    if (instances.ContainsKey(name))
                                                    {
                                                        instance = instances[name];
                                                    }
                                                    else
                                                    {
                                                        instance = new PSOInstance(name);
                                                        instances.Add(name, instance);
                                                        _instanceNameHelper.AddName(name, false);
                                                    }
                                                    current.Children.Add(instance);
                                                }
                                            }
                                            if (!_worker.CancellationPending)
                                            {
                                                current.Children.Sort();
                                            }
                                        }
                                        else if (reader.Name == "files")
                                        {
                                            while (!_worker.CancellationPending && reader.Read() && reader.NodeType != XmlNodeType.EndElement)
                                            {
                                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "file")
                                                {
                                                    current.AttachFile(reader.GetAttribute("name"));
                                                }
                                            }
                                        }
                                        else if (reader.Name == "attributes")
                                        {
                                            while (!_worker.CancellationPending && reader.Read() && (reader.NodeType != XmlNodeType.EndElement || reader.Name != "attributes"))
                                            {
                                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "attribute")
                                                {
                                                    current.Attributes.Add(new PSOAttribute(reader.GetAttribute("type"), reader.GetAttribute("name"), reader.GetAttribute("value"),
                                                        reader.GetAttribute("attr_type"), reader.GetAttribute("read_only"), reader.GetAttribute("delim")));
                                                }
                                            }
                                        }
                                        else if (reader.Name == "documents")
                                        {
                                            while (!_worker.CancellationPending && reader.Read() && reader.NodeType != XmlNodeType.EndElement)
                                            {
                                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "doc")
                                                {
                                                    reader.Read();
                                                    if (reader.Name == "name")
                                                        reader.ReadElementContentAsString();
                                                    if (reader.Name == "type")
                                                        reader.ReadElementContentAsString();
                                                }
                                            }
                                        }
                                    }
                                }
                                if (!_worker.CancellationPending)
                                {
                                    if (current == _root)
                                    {
                                        _rootReady.Set();
                                    }
                                    current.IsLoading = false;
                                }
                            }
                            else if (reader.Name == "pdn_instance")
                            {
                                // The instance must already exist from an earlier child entry; an
                                // unknown id makes the lookup throw and fails the load.
                                name = reader.GetAttribute("name");
                                instance = instances[name];
                                string objName = reader.GetAttribute("child");
                                // The referenced object is created empty on first sight and
                                // registered with the object helper; its content is filled when
                                // its own pdn_object element comes later.
                                if (stored.ContainsKey(objName))
                                {
                                    current = stored[objName];
                                }
                                else
                                {
                                    current = new PSOObject(objName);
                                    stored.Add(objName, current);
                                    _objectNameHelper.AddName(objName, false);
                                }
                                // Every instance naming the same object is linked to the one
                                // PSOObject held in stored.
                                instance.Child = current;
                                // Transform, position and scale are each optional; an absent
                                // attribute leaves that part of the instance untouched.
                                string str = reader.GetAttribute("transform");
                                if (str != null)
                                {
                                    instance.SetTransform(str);
                                }
                                str = reader.GetAttribute("position");
                                if (str != null)
                                {
                                    instance.SetPosition(str);
                                }
                                str = reader.GetAttribute("scale");
                                if (str != null)
                                {
                                    instance.SetScale(str);
                                }
                                // Only an attributes section is read inside an instance; other
                                // child elements are passed over.
                                while (!_worker.CancellationPending && reader.Read() && (reader.NodeType != XmlNodeType.EndElement || reader.Name != "pdn_instance"))
                                {
                                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "attributes")
                                    {
                                        while (!_worker.CancellationPending && reader.Read() && (reader.NodeType != XmlNodeType.EndElement || reader.Name != "attributes"))
                                        {
                                            if (reader.NodeType == XmlNodeType.Element && reader.Name == "attribute")
                                            {
                                                instance.Attributes.Add(new PSOAttribute(reader.GetAttribute("type"), reader.GetAttribute("name"), reader.GetAttribute("value"),
                                                    reader.GetAttribute("attr_type"), reader.GetAttribute("read_only"), reader.GetAttribute("delim")));
                                            }
                                        }
                                    }
                                }
                                if (!_worker.CancellationPending)
                                {
                                    instance.IsLoading = false;
                                }
                            }
                        }
                    }
                }
                // After a full read, name references are counted from the root, and _rootReady is
                // set here if the root's own element never appeared, so Load stops waiting.
                if (!_worker.CancellationPending)
                {
                    AddNameReferences(_root);
                    if (!_rootReady.IsSet)
                    {
                        _rootReady.Set();
                    }
                    args.Result = Boolean.TrueString;
                }
                else
                {
                    // Cancel reports the stop in RunWorkerCompleted; objects read so far stay
                    // attached to the root.
                    args.Cancel = true;
                    // A stop before the root design was read releases Load too.
                    _rootReady.Set();
                }
            }
            catch (Exception e)
            {
                Services.ServiceLocator.Log.Exception("Failed to load structure file: " + _fileName, e);
                // A null Result, unlike the string "True" on success, tells the completed handler
                // the load failed; objects already read stay in the tree.
                args.Result = null;
                _rootReady.Set();
            }
        }

        /// <summary>
        /// Walks depth first from the root and adds one reference per visit, so a shared object
        /// counts once for each path reaching it. Example: root R with instances a and b of object
        /// X gives R one reference, a and b one each, and X two.
        /// </summary>
        private void AddNameReferences(PSOObject obj)
        {
            _objectNameHelper.AddReference(obj.Name);
            foreach (PSOInstance inst in obj.Children)
            {
                _instanceNameHelper.AddReference(inst.Name);
                AddNameReferences(inst.Child);
            }
        }

        #endregion
    }
}

/*
 * Holds the settings that decide which entities, layers, no-show items, filter and drawings a CAD
 * conversion translates, and reads and writes them as a text mask file of statements such as "ON
 * ALL ENT" or "OFF LAY A,B". LoadMaskFile clears all state and then parses each line into a value
 * (ONLY 2, ON 1, OFF 0) and a target. SaveMaskFile writes the current state back in the same
 * statement form. Entity and layer choices, plus set and tag defaults, live in four private Mask
 * objects that each pair a per-name dictionary with a default. The no-show, filter and drawing
 * settings are plain fields where -1 or null means not set, and properties expose the same state
 * for editing between a load and a save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.Model
{
    internal class CADverterMaskModel
    {
        /// <summary>
        /// Text labels, one for each mask option this model keeps.
        /// </summary>
        public const string ENTITIES  = "Entity Types Translated";
        public const string LAYERS    = "Layers Translated";
        public const string FILTER    = "Filter Layers using filter";
        public const string GEOMETRY  = "Convert NO SHOW Geometry";
        public const string GEOMETRY_LAYER = "Convert NO SHOW Geometry to layer";
        public const string STRUCTURE = "Convert NO SHOW Structure";
        public const string PMI       = "Convert NO SHOW PMI";
        public const string DRAWINGS  = "Convert ALL Drawings";
        public const string NAMED_DRAWING = "Convert Named Drawing";

        /// <summary>
        /// 0 is off, 1 is on, 2 comes from an ONLY NOSHOW statement, and a negative value n holds
        /// layer number -1-n, so layer 4 is stored as -5.
        /// </summary>
        private int    _noShowGeom   = 0;   // Convert NO SHOW Geom
        /// <summary>
        /// Null means no filter statement has been read; an empty string still counts as a filter
        /// being set.
        /// </summary>
        private string _filterName   = null;
        private string _drawing      = null;
        private string _fileName     = null;

        /// <summary>
        /// Three-letter codes accepted as entity targets; LoadMaskFile compares the first three
        /// upper-cased letters of the second word against this list, so "ON SOLID" sets SOL.
        /// </summary>
        readonly string[] _Entities = new string[] {"POI","LIN","ARC","CON","CUR","BCU","NCU","SUR","BSU","NSU","FAC","SOL","CSG","BRE","ISO","DIM","DTX","TEX","DPO","DLI","DCI","DAX","DCU","DEL","DPA","DHY","AXI","PIP","GPR","STR","CST","SKI"};
        /// <summary>
        /// Each Mask carries its type word, which GetMask writes into ALL statements and uses to
        /// choose how per-name entries are written.
        /// </summary>
        readonly Mask _ents = new Mask("ENT");
        readonly Mask _lays = new Mask("LAY");
        readonly Mask _sets = new Mask("SET");
        readonly Mask _tags = new Mask("TAG");
        /// <summary>
        /// -1 means no statement has set the value; otherwise it holds 0 off, 1 on or 2 only, and
        /// only 1 reads as true through the properties.
        /// </summary>
        private int  _noShowStruct = -1; // Convert NO SHOW Structure
        private int  _noShowPMI    = -1; // Convert NO SHOW PMI
        private int  _drawings     = -1;

        public CADverterMaskModel()
        {
        }

        /// <summary>
        /// Reads and writes the layer mask as semicolon-joined statements, for example "ON ALL
        /// LAY;OFF LAY A,B"; setting it replaces all layer entries and the layer default.
        /// </summary>
        public string LayerMask
        {
            get { return _lays.GetMaskString(); }
            set { _lays.SetMaskString(value); }
        }

        public string FilterMask
        {
            get { return _filterName; }
            set { _filterName = value; }
        }

        public int NoShowMask
        {
            get { return _noShowGeom; }
            set { _noShowGeom = value; }
        }

        public string Drawing 
        {
            get { return _drawing; }
            set { _drawing = value; }
        }

        /// <summary>
        /// Set by both LoadMaskFile and SaveMaskFile, even when the load finds no file or the save
        /// name is blank.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
        }

        /// <summary>
        /// True when the entity mask has a default or any named entry, including entries set to
        /// off.
        /// </summary>
        public bool IsEntityMasked
        {
            get { return _ents.IsMasked(); }
        }

        public bool IsLayersMasked
        {
            get { return _lays.IsMasked(); }
        }

        public bool IsLayerFilterMasked
        {
            get { return _filterName!=null; }
        }

        /// <summary>
        /// The getter is true for any nonzero value, including a layer encoded as a negative
        /// number; the setter stores only 0 or 1, so it drops any layer number.
        /// </summary>
        public bool NoShowGeomMasked
        {
            get { return _noShowGeom!=0; }
            set { _noShowGeom = value ? 1 : 0; }
        }

        /// <summary>
        /// Only 1 counts as true, so -1 (unset), 0 and 2 all read as false.
        /// </summary>
        public bool NoShowStructMasked
        {
            get { return _noShowStruct==1; }
            set { _noShowStruct = value ? 1 : 0; }
        }

        public bool NoShowPMIMasked
        {
            get { return _noShowPMI==1; }
            set { _noShowPMI = value ? 1 : 0; }
        }

        public bool DrawingMasked
        {
            get { return _drawings==1; }
            set { _drawings = value ? 1 : 0; }
        }

        /// <summary>
        /// Returns the comma-joined names of the items whose command has value exactly 1 in the
        /// entity mask; items set to ONLY or OFF, and the mask default, are not considered. The
        /// foreach casts each element to ConfigDataItemModel, so any other IConfigDataItem throws
        /// an InvalidCastException. For example, items A and B with only A's command on give "A".
        /// </summary>
        public string GetEntityMask(IConfigDataItem[] items)
        {
            string value = "";
            foreach(ConfigDataItemModel item in items)
            {
                if (_ents.GetValue(item.Command)==1)
                {
                    value += ((value.Length==0) ? "" : ",") + item.Name;
                }
            }
            return value;
        }

        /// <summary>
        /// Replaces the entity mask: everything defaults to off and each listed name turns its
        /// item's command on, so a later save writes OFF ALL ENT followed by one ON line per item.
        /// </summary>
        public void SetEntityMask(string mask, IConfigDataItem[] items)
        {
            _ents.Clear();
            _ents.SetDefault(0);

            if (mask!=null && mask.Length>0)
            {
                // Each name is stored as its item's command, the entity code that GetEntityMask and
                // mask files use.
                string[] data = mask.Split(',');
                for (int i=0; i<data.Length; i++)
                {
                    // First throws InvalidOperationException when no item has the name, leaving
                    // the names before it already set.
                    _ents.SetValue(items.First(item => item.Name == data[i]).Command,1);
                }
            }
        }

        /// <summary>
        /// Stores a layer number in the negative range of _noShowGeom; layer 0 becomes -1 and layer
        /// 3 becomes -4, which SaveMaskFile writes back as "ON NOSHOW LAY 3".
        /// </summary>
        public void SetNoShowGeomLay(int value)
        {
            _noShowGeom = -1-value;
        }

        /// <summary>
        /// Clears all state first, so a missing file leaves every mask unset while still recording
        /// the file name. Each line is space-split into a value word, a target word and optional
        /// parameters; unrecognised lines are logged and skipped, while any other exception stops
        /// reading and is logged rather than thrown.
        /// </summary>
        public void LoadMaskFile(string fileName)
        {
            Clear();
            _fileName = fileName;
            if (!File.Exists(fileName)) { return; }

            try
            {
                using (FileStream input = new FileStream(_fileName,FileMode.Open,FileAccess.Read,FileShare.Read))
                using (StreamReader reader = new StreamReader(input))
                {
                    string line,prefix,param;
                    string[] words; 
                    int value;

                    while ((line=reader.ReadLine())!=null)
                    {
                        // Blank lines and lines starting with # are skipped as comments.
                        if (!string.IsNullOrWhiteSpace(line) && !line.StartsWith("#"))
                        {
                            words = line.Split(' ');
                            if (words.Length>1)
                            {
                                // Value words compare case-insensitively; an unknown first word
                                // gives -1, which is logged further down.
                                if (words[0].Equals("ONLY",StringComparison.OrdinalIgnoreCase)) { value = 2;  }
                                else if (words[0].Equals("ON",StringComparison.OrdinalIgnoreCase)) { value = 1;  }
                                else if (words[0].Equals("OFF",StringComparison.OrdinalIgnoreCase)) { value = 0; }
                                else value = -1;

                                // Only the first three letters of the target are compared,
                                // upper-cased, so "layers" matches LAY; a target shorter than
                                // three characters throws here and ends the load through the outer
                                // catch.
                                prefix = words[1].Substring(0,3).ToUpper(); 
                                // A parameter shorter than three characters is treated as absent,
                                // which sends an ALL line carrying it to the warning below.
                                if (words.Length>2 && words[2].Length>=3) { param = words[2].Substring(0,3).ToUpper(); }
                                else                                       { param = null; }

                                if (value>=0)
                                {    
                                    if (prefix=="ALL")
                                    {
                                        // A bare "ON ALL" sets both the entity and layer defaults;
                                        // with a parameter only the named group changes, and ALL
                                        // DRA sets the drawing flag without touching the drawing
                                        // name.
                                        if (words.Length==2)    { _ents.SetDefault(value);   _lays.SetDefault(value); }
                                        else if (param=="ENT")  { _ents.SetDefault(value); }
                                        else if (param=="LAY")  { _lays.SetDefault(value); }
                                        else if (param=="DRA")  { _drawings = value; }
                                        else if (param=="SET")  { _sets.SetDefault(value); }
                                        else if (param=="TAG")  { _tags.SetDefault(value); }
                                        else ServiceLocator.Log.Warning("Unknown Mask Option (invalid third word): "+line); 
                                    }
                                    else if (prefix=="LAY")
                                    {
                                        // "LAY" with no names changes nothing; names are
                                        // comma-separated in the third word and keep the case they
                                        // have in the file.
                                        if (words.Length>2) 
                                        {
                                            string[] names = words[2].Split(',');
                                            for (int i=0; i<names.Length; i++)
                                            {
                                                _lays.SetValue(names[i],value);
                                            }
                                        }
                                    }
                                    else if (prefix=="SET")
                                    {
                                        ServiceLocator.Log.Warning("Unimplemented Mask Option: "+line);
                                    }
                                    else if (prefix=="TAG")
                                    {
                                        ServiceLocator.Log.Warning("Unimplemented Mask Option: "+line);
                                    }
                                    else if (words[1].Equals("NOSHOW",StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Geometry, structure and PMI each take the statement
                                        // value directly.
                                        if (words.Length==2) { _noShowGeom = value; }
                                        else if (words.Length==3)
                                        {
                                            if (param=="GEO") { _noShowGeom = value; }
                                            else if (param=="STR") { _noShowStruct = value; }
                                            else if (param=="PMI") { _noShowPMI = value; }
                                        }
                                        // For "NOSHOW LAY n" the value word is ignored and n is
                                        // stored encoded, so "OFF NOSHOW LAY 2" still stores -3; a
                                        // non-numeric n is logged and leaves the earlier value.
                                        if (words.Length==4 && param=="LAY")
                                        {
                                            try { _noShowGeom = -1-int.Parse(words[3]); }
                                            catch(Exception e) { ServiceLocator.Log.Exception("Failed to convert mask later number: "+line,e); }
                                        }
                                    }
                                    else if (words[1].Equals("FILTER",StringComparison.OrdinalIgnoreCase))
                                    {
                                        // The rest of the line, rejoined with spaces, becomes the
                                        // filter name and the value word is ignored, so "OFF
                                        // FILTER x" still sets a filter; "ON FILTER" alone sets an
                                        // empty name, which still counts as set.
                                        _filterName = "";
                                        for (int i=2; i<words.Length; i++)
                                        {
                                            _filterName += words[i]+" ";
                                        }
                                        _filterName = _filterName.Trim();
                                    }
                                    else if (prefix=="DRA")
                                    {
                                        // Any target starting with DRA both records the value and
                                        // takes the remaining words as the drawing name, empty
                                        // when none follow.
                                        _drawings = value;
                                        _drawing = "";
                                        for (int i=2; i<words.Length; i++)
                                        {
                                            _drawing += words[i]+" ";
                                        }
                                        _drawing = _drawing.Trim();
                                    }
                                    else if (_Entities.Contains(prefix))
                                    {
                                        // Entity entries are keyed by the three-letter code, not
                                        // by the word as written.
                                        _ents.SetValue(prefix,value);
                                    }
                                    else ServiceLocator.Log.Warning("Unknown Mask Option (invalid second word): "+line);
                                }
                                else ServiceLocator.Log.Warning("Unknown Mask Option (invalid first word): "+line);
                            }
                            else ServiceLocator.Log.Warning("Unknown Mask Option: "+line);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                ServiceLocator.Log.Exception("Failed to load mask file data",e);
            }
        }

        /// <summary>
        /// Creates or overwrites the file and writes the entity, layer, set and tag statements,
        /// then the no-show, filter and drawing lines, in the statement form LoadMaskFile reads. A
        /// blank name records the name but writes nothing. Failures are logged and rethrown, unlike
        /// LoadMaskFile, which only logs.
        /// </summary>
        public void SaveMaskFile(string fileName)
        {
            _fileName = fileName;
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                try
                {
                    using (FileStream output = new FileStream(fileName,FileMode.Create,FileAccess.Write,FileShare.None))
                    using (StreamWriter writer = new StreamWriter(output))
                    {
                        foreach (string mask in _ents.GetMask())
                        {
                            writer.WriteLine(mask);
                        }

                        foreach (string mask in _lays.GetMask())
                        {
                            writer.WriteLine(mask);
                        }

                        foreach (string mask in _sets.GetMask())
                        {
                            writer.WriteLine(mask);
                        }

                        foreach (string mask in _tags.GetMask())
                        {
                            writer.WriteLine(mask);
                        }

                        // _noShowGeom is written only for 1 or a layer encoding, so 0 and 2
                        // produce no line; -6, for example, is written as "ON NOSHOW LAY 5".
                        if (_noShowGeom==1) { writer.WriteLine("ON NOSHOW"); }
                        else if (_noShowGeom<0) { writer.WriteLine("ON NOSHOW LAY "+(-_noShowGeom-1)); }

                        // Structure and PMI are written only when on, so OFF and ONLY settings for
                        // them are not saved.
                        if (_noShowStruct==1) { writer.WriteLine("ON NOSHOW STR"); }
                        if (_noShowPMI   ==1) { writer.WriteLine("ON NOSHOW PMI"); }
                        if (_filterName!=null) { writer.WriteLine("ON FILTER "+_filterName); }
                        // Any drawing value other than -1 is saved; 0 from "OFF DRA" is saved as
                        // "OFF DRA" and other values as "ON DRA".
                        if (_drawings!=-1) { writer.WriteLine(((_drawings==0) ? "OFF" : "ON")+" DRA"+ ((_drawing==null) ? "" : " "+_drawing)); }
                    }
                }
                catch(Exception e)
                {
                    ServiceLocator.Log.Exception("Failed to save mask file data",e);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Restores every field to its initial value, so LoadMaskFile starts from the same state as
        /// a new model.
        /// </summary>
        private void Clear()
        {
            _ents.Clear();
            _lays.Clear();
            _sets.Clear();
            _tags.Clear();
            _noShowGeom = 0;
            _noShowStruct = -1;
            _noShowPMI = -1;
            _drawings = -1;
            _filterName = null;
            _drawing = null;
        }

        /// <summary>
        /// Holds one group of mask statements: a default value (-1 when unset, else 0 off, 1 on, 2
        /// only) plus per-name values in a dictionary keyed case-sensitively by name.
        /// </summary>
        private class Mask
        {
            readonly Dictionary<string,int> _masks = new Dictionary<string,int>();
            readonly string _type;
            private int _default = -1;

            public Mask(string sType)
            {
                _type = sType;
            }

            public void Clear()
            {
                _default = -1;
                _masks.Clear();
            }

            /// <summary>Check if there are any masks in this object.</summary>
            /// <returns>True if there are masks.</returns>
            public bool IsMasked()
            {
                return _default!=-1 || _masks.Count>0;
            }

            /// <summary>Get the mask as a shorthand string.</summary>
            /// <returns>A shorthand mask string.</returns>
            public string GetMaskString()
            {
                // Joins the statements from GetMask with semicolons, giving for example "ON ALL
                // LAY;OFF LAY B"; an empty mask gives an empty string.
                string value = "";

                string[] data = GetMask();
                for (int i=0; i<data.Length; i++)
                {
                    value += ((i>0) ? ";" : "") + data[i];
                }

                return value;
            }

            /// <summary>Setup the mask from a shorthand string.</summary>
            /// <param name="sMask">A shorthand mask string.</param>
            public void SetMaskString(string sMask)
            {
                // Statements are split on semicolons and their words upper-cased, so layer names
                // set this way are stored in upper case, unlike names read by LoadMaskFile.
                Clear();
                if (sMask!=null && sMask.Length>0)
                {
                    string[] masks = sMask.Split(';');
                    for (int m=0; m<masks.Length; m++)
                    {
                        masks[m] = masks[m].Trim();

                        string[] words = masks[m].Split(' ');
                        for (int w=0; w<words.Length; w++)
                        {
                            words[w] = words[w].Trim().ToUpper();
                        }

                        int value;
                        // ONLY is tested before ON because "ONLY" also starts with "ON"; a
                        // statement whose first word matches none of the three is skipped.
                        if (words[0].StartsWith("ONLY")) { value = 2; }
                        else if (words[0].StartsWith("ON")) { value = 1; }
                        else if (words[0].StartsWith("OFF")) { value = 0; }
                        else continue;

                        // ALL sets this mask's default whatever word follows it, and a LAY
                        // statement sets names; any other second word is ignored.
                        if (words[1]=="ALL")
                        {
                            _default = value;
                        }
                        else if (words[1].StartsWith("LAY"))
                        {
                            // A comma after the first character splits the third word into several
                            // names, so "ON LAY A,B" sets both A and B to 1.
                            if (words[2].IndexOf(',')>0)
                            {
                                string[] names = words[2].Split(',');
                                for (int i=0; i<names.Length; i++)
                                {
                                    SetValue(names[i],value);
                                }
                            }
                            else
                            {
                                SetValue(words[2],value);
                            }
                        }
                    }
                }
            }

            /// <summary>Get the mask as an array of strings representing the mask statements.</summary>
            public string[] GetMask()
            {
                // The default statement comes first, then the per-name statements.
                List<string> items = new List<string>();

                if (_default==2) { items.Add("ONLY ALL "+_type); }
                if (_default==1) { items.Add("ON ALL "+_type); }
                if (_default==0) { items.Add("OFF ALL "+_type); }


                // Layer names are gathered into three comma-joined lists indexed by value, relying
                // on stored values being 0, 1 or 2, as every SetValue call in this file passes.
                string[] layers = null;
                if (_type=="LAY")
                {
                    layers = new string[]{null,null,null};
                }

                foreach(KeyValuePair<string,int> pair in _masks)
                {
                    // Entities get one line per code, such as "ON SOL"; names in SET and TAG masks
                    // produce no lines, only their default does.
                    if (_type=="ENT")
                    {
                        items.Add(((pair.Value==2) ? "ONLY " : (pair.Value==1) ? "ON " : "OFF ") + pair.Key);
                    }
                    else if (_type=="LAY")
                    {
                        // For entries A:1, B:0 and C:1 this builds "A,C" at index 1 and "B" at
                        // index 0, in dictionary enumeration order.
                        if (layers[pair.Value]==null) { layers[pair.Value]=""; }
                        else { layers[pair.Value]+=","; }
                        layers[pair.Value] += pair.Key;
                    }
                }

                if (_type=="LAY")
                {
                    // One layer statement is written for each value that has layers, in the
                    // order ONLY, ON, OFF.
                    if (layers[2]!=null)      { items.Add("ONLY LAY "+layers[2]); }
                    if (layers[1]!=null)      { items.Add("ON LAY "+layers[1]); }
                    if (layers[0]!=null)      { items.Add("OFF LAY "+layers[0]); }
                }

                return items.ToArray();
            }

            /// <summary>Set the default mask value for all items not in the mask.</summary>
            /// <param name="iValue">0=dont use,1=use, 2=use only.</param>
            public void SetDefault(int iValue)
            {
                _default = iValue;
            }

            /// <summary>Get a entity/layer mask value.</summary>
            /// <param name="name">The name to get.</param>
            /// <returns>0=dont use,1=use, 2=use only, -2=not set.</returns>
            public int GetValue(string name)
            {
                // Returning -2 for a name with no entry keeps it apart from -1, the unset default.
                if (_masks.ContainsKey(name))
                {
                    return _masks[name];
                }
                else return -2;
            }

            /// <summary>Set a entity/layer mask value.</summary>
            /// <param name="sName">The name to set.</param>
            /// <param name="iValue">0=dont use,1=use, 2=use only.</param>
            public void SetValue(string sName, int iValue)
            {
                _masks[sName] = iValue;
            }
        }

    }
}

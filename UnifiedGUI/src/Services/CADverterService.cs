/*
 * Identifies CAD file formats and derives display names, model names and family names for paths on
 * disk. GetFileType first switches on the lower-cased extension, after stripping a trailing
 * numeric version suffix, and opens the file for the few extensions that are ambiguous. When that
 * gives no answer, it tests fixed byte offsets with a BinaryReader and then the leading text lines
 * with a StreamReader. The resulting CADFormat feeds GetFileTypeName and, through
 * FormatToFamilyMapping, GetFileCADFamily and IsCADFamilyValid; the latter fills the shared
 * CADFamilies set on first use. IsGCO and IsPSOXML are separate header probes that run only when
 * the TransViewerAccessible property is "yes".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnifiedGUI.Services
{
    static class CADverterService
    {
        /// <summary>
        /// Flattened, de-duplicated copy of every family name in FormatToFamilyMapping. It stays
        /// empty until IsCADFamilyValid first fills it, and nothing in this class adds to it
        /// afterwards.
        /// </summary>
        private static readonly HashSet<string> CADFamilies = new HashSet<string>();

        /// <summary>
        /// Derives a model name from a path. For a CADDS member file the containing folder names
        /// the model; for any other file the last extension is dropped. A second pass then drops
        /// one ".prt" or ".asm" left behind by a version suffix.
        /// </summary>
        public static string GetCADModelName(string fileName)
        {
            string ret;
            if (IsCADDS(fileName))
            {
                // Example: "C:\models\bracket\_pd" gives directory "C:\models\bracket", whose
                // file-name part is "bracket".
                ret = Path.GetFileName(Path.GetDirectoryName(fileName));
            }
            else
            {
                ret = Path.GetFileNameWithoutExtension(fileName);
            }

            // Example: "bracket.prt.4" became "bracket.prt" above and now becomes "bracket". The
            // comparison is case-sensitive, so "bracket.PRT" keeps its extension.
            if (Path.GetExtension(ret) == ".prt" || Path.GetExtension(ret) == ".asm")
            {
                ret = Path.GetFileNameWithoutExtension(ret);
            }

            return ret;
        }

        /// <summary>
        /// Resolves a CADDS model folder to one of its member files, probing "_ps", then "_pd",
        /// then "_db" and returning the first that exists. A path that is not a directory comes
        /// back unchanged.
        /// </summary>
        public static string GetCADDSFile(string fileName)
        {
            string ret = fileName;

            if (Directory.Exists(fileName))
            {
                ret = Path.Combine(fileName, "_ps");
                if (!File.Exists(ret))
                {
                    ret = Path.Combine(fileName, "_pd");
                    if (!File.Exists(ret))
                    {
                        ret = Path.Combine(fileName, "_db");
                        if (!File.Exists(ret))
                        {
                            // None of the three member files exists, so the folder path itself is
                            // returned. Callers cannot tell this case apart from a non-directory
                            // input.
                            ret = fileName;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the Name of the read translator that ServiceLocator.Translators selects for this
        /// file, or an empty string when it selects none.
        /// </summary>
        public static string GetReadTranslatorForFile(string fileName)
        {
            var translator = ServiceLocator.Translators.GetReadLegForFile(fileName);

            if (translator != null)
                return translator.Name;

            return "";
        }

        public static string GetFileTypeName(string fileName)
        {
            var format = GetFileType(fileName);
            if (format != CADFormat.UNRECOGNISED)
            {
                // Builds the display name from the enum member name, so renaming a CADFormat
                // member changes what users see. Example: STEP_AP214 becomes "STEP AP214" and
                // CREO_PART becomes "CREO PART".
                return format.ToString().Replace('_', ' ');
            }

            return string.Empty;
        }

        /// <summary>
        /// Reports whether a family name appears anywhere in FormatToFamilyMapping, building the
        /// lookup set lazily on the first call.
        /// </summary>
        public static bool IsCADFamilyValid(string family)
        {
            // An empty set means not yet built. Because the mapping always holds entries, the set
            // is non-empty after the first fill and the loops run only once.
            if (CADFamilies.Count == 0)
            {
                foreach (var families in FormatToFamilyMapping.Values)
                {
                    foreach (var fam in families)
                    {
                        CADFamilies.Add(fam);
                    }
                }
            }

            // HashSet uses the default ordinal, case-sensitive comparer, so "catia5" does not
            // match "CATIA5".
            return CADFamilies.Contains(family);
        }

        /// <summary>
        /// Maps the detected format to its family names. A format may belong to several families;
        /// for example, CATPART yields "CATIA5" and "MCAD".
        /// </summary>
        public static IEnumerable<string> GetFileCADFamily(string fileName)
        {
            var format = GetFileType(fileName);
            if (FormatToFamilyMapping.ContainsKey(format))
            {
                return FormatToFamilyMapping[format];
            }

            // Formats without a mapping entry, such as UNRECOGNISED, GCO, PSO, PROE and BAD_STEP,
            // produce an empty sequence rather than null.
            return new string[] { };
        }

        /// <summary>
        /// Returns true only for a non-directory file whose first 12 characters equal "solvofen
        /// gco", ignoring case. This differs from GetFileType, which compares case-sensitively in
        /// its binary pass.
        /// </summary>
        public static bool IsGCO(string fileName)
        {
            if (IsTransViewerAccessible())
            {
                // GetAttributes sits outside both try blocks, so the path must exist; an error
                // here reaches the caller instead of yielding false.
                var attr = File.GetAttributes(fileName);
                if ((attr & FileAttributes.Directory) != FileAttributes.Directory)
                {
                    try
                    {
                        // FileShare.ReadWrite lets the probe open a file that another process
                        // still holds open for writing.
                        using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            using (var br = new BinaryReader(fs))
                            {
                                try
                                {
                                    fs.Position = 0;
                                    // A file shorter than 12 characters yields a shorter string,
                                    // which fails the comparison instead of throwing.
                                    var header = new string(br.ReadChars(12));
                                    if (header.Equals("solvofen gco", StringComparison.OrdinalIgnoreCase))
                                        return true;
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true for a ".xml" file whose first line starts with an XML declaration and whose
        /// first or second line contains "&lt;psobject ". Matching the extension ignores case, but
        /// the element text is matched exactly.
        /// </summary>
        public static bool IsPSOXML(string fileName)
        {
            if (IsTransViewerAccessible())
            {
                var attr = File.GetAttributes(fileName);
                if ((attr & FileAttributes.Directory) != FileAttributes.Directory && Path.GetExtension(fileName).Equals(".xml", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the reads below are guarded; errors from GetAttributes or from opening
                    // the stream reach the caller.
                    using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (var sr = new StreamReader(fs))
                        {
                            try
                            {
                                // On an empty file ReadLine returns null, and the StartsWith call
                                // then throws. The empty catch turns that into false.
                                var line = sr.ReadLine();
                                if (line.StartsWith("<?xml", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (line.Contains("<psobject "))
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        // Allows the root element to sit on the line after the
                                        // declaration. A missing second line gives null, and the
                                        // same catch yields false.
                                        line = sr.ReadLine();
                                        if (line.Contains("<psobject "))
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                            catch
                            { }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Case-insensitive test for the three fixed CADDS member file names. Any directory part of
        /// the path is ignored.
        /// </summary>
        private static bool IsCADDS(string fileName)
        {
            var file = Path.GetFileName(fileName).ToLowerInvariant();
            return file.Length == 3 && (file.Equals("_pd") || file.Equals("_ps") || file.Equals("_db"));
        }

        /// <summary>
        /// Gate shared by IsGCO and IsPSOXML; any property value other than exactly "yes" disables
        /// both probes.
        /// </summary>
        private static bool IsTransViewerAccessible()
        {
            return ServiceLocator.SolreliaProps.GetProperty("Solrelia.TransViewerAccessible") == "yes";
        }

        /// <summary>
        /// Decides the format in three stages, returning at the first match: extension table, then
        /// binary signatures, then text headers. Stages two and three open the file without a
        /// guarding try, so the path must name an existing, readable file.
        /// </summary>
        private static CADFormat GetFileType(string fileName)
        {
            // Directories are never classified. A CADDS folder has to be resolved to a member
            // file, for example with GetCADDSFile, before this is useful.
            if (Directory.Exists(fileName))
                return CADFormat.UNRECOGNISED;

            string extension = Path.GetExtension(fileName);
            if (!string.IsNullOrWhiteSpace(extension))
            {
                extension = extension.ToLowerInvariant();
                // Strips a numeric version suffix before the table lookup. Example: "model.prt.7"
                // has extension ".7"; "7" parses, so the lookup uses the extension of "model.prt",
                // which is ".prt". For "_pd.3" the remaining name has no extension, the switch
                // matches nothing and content checks follow.
                if (int.TryParse(extension.Substring(1), out var _))
                {
                    extension = Path.GetExtension(fileName.Substring(0, fileName.Length - extension.Length)).ToLowerInvariant();
                }

                // Extensions are grouped by length including the dot, so a new entry must go under
                // the case matching its length. For example, ".catproduct" is 11 characters.
                switch (extension.Length)
                {
                    case 2:
                        switch (extension)
                        {
                            case ".g":
                                return CADFormat.PROE;
                        }
                        break;
                    case 3:
                        switch (extension)
                        {
                            case ".ed": return CADFormat.CreoView;
                            case ".jt": return CADFormat.JT;
                            case ".ol": return CADFormat.CreoView;
                        }
                        break;
                    case 4:
                        switch (extension)
                        {
                            // The extension is shared by two formats, so the first text line
                            // decides: IsCreoFile true gives CREO_PART, and anything else,
                            // including an unreadable file, gives UG.
                            case ".prt":
                                if (IsCreoFile(fileName))
                                    return CADFormat.CREO_PART;
                                else
                                    return CADFormat.UG;
                            // An ".asm" file that fails the IsCreoFile test breaks out of the
                            // switch and is classified by its content below.
                            case ".asm":
                                if (IsCreoFile(fileName))
                                    return CADFormat.CREO_PART;
                                break;

                            case ".3ds": return CADFormat.DS_3;
                            case ".3mf": return CADFormat.MF_3;
                            case ".cat": return CADFormat.CATIA;
                            case ".cgr": return CADFormat.CATIA_CGR;
                            case ".dae": return CADFormat.DAE;
                            case ".dcc": return CADFormat.DCC;
                            case ".dgn": return CADFormat.DGN;
                            case ".dwf": return CADFormat.DWF;
                            case ".dwg": return CADFormat.DWG;
                            case ".fbx": return CADFormat.FBX;
                            case ".glb": return CADFormat.GLTF;
                            case ".hsf": return CADFormat.HSF;
                            case ".iam": return CADFormat.Inventor;
                            case ".ifc": return CADFormat.IFC;
                            case ".igs": return CADFormat.IGES;
                            case ".ipt": return CADFormat.Inventor;
                            case ".mdb": return CADFormat.NAVISWORKS;
                            case ".mpp": return CADFormat.NAVISWORKS;
                            case ".nwd": return CADFormat.NAVISWORKS;
                            case ".obj": return CADFormat.OBJ;
                            case ".pdf": return CADFormat.PDF_3D;
                            case ".pkg": return CADFormat.IDEAS;
                            case ".prc": return CADFormat.PRC;
                            case ".pvs": return CADFormat.CreoView;
                            case ".pdm": return CADFormat.RDM;
                            case ".rfa": return CADFormat.REVIT;
                            case ".sab": return CADFormat.ACIS;
                            case ".sat": return CADFormat.ACIS;
                            case ".sea": return CADFormat.SURFDB;
                            case ".stl": return CADFormat.STL;
                            case ".u3d": return CADFormat.U3D;
                            case ".vda": return CADFormat.VDA;
                            case ".wrl": return CADFormat.WRL;
                            case ".x_b": return CADFormat.PS;
                            case ".x_t": return CADFormat.PS;
                            case ".xvl": return CADFormat.XVL;
                            // The XML content decides the format; XML matching neither marker
                            // falls through to the content checks below.
                            case ".xml":
                                var xml = IsTranslatableXML(fileName);
                                if (xml == "PLMXML")
                                    return CADFormat.JT;
                                else if (xml == "MCAD")
                                    return CADFormat.MCAD;
                                break;
                        }
                        break;
                    case 5:
                        switch (extension)
                        {
                            case ".div3": return CADFormat.CATIA;
                            case ".gltf": return CADFormat.GLTF;
                            case ".icem": return CADFormat.SURFDB;
                            case ".stpx": return CADFormat.JT;
                        }
                        break;
                    case 6:
                        switch (extension)
                        {
                            case ".3dxml": return CADFormat.XML_3D;
                            case ".stpxz": return CADFormat.JT;
                        }
                        break;
                    case 7:
                        switch (extension)
                        {
                            case ".sldprt": return CADFormat.SolidWorks;
                            case ".sldasm": return CADFormat.SolidWorks;
                            case ".plmxml": return CADFormat.JT;
                        }
                        break;
                    case 8:
                        switch (extension)
                        {
                            case ".xmt_txt": return CADFormat.PS;
                            case ".xmt_bin": return CADFormat.PS;
                            case ".catpart": return CADFormat.CATPART;
                        }
                        break;
                    case 11:
                        switch (extension)
                        {
                            case ".catproduct": return CADFormat.CATPRODUCT;
                            case ".catdrawing": return CADFormat.CATDRAWING;
                        }
                        break;
                }
            }
            else
            {
                // Only reached when the name has no extension. The three names match exactly as
                // written, so upper-case variants fall through to content sniffing.
                string name = Path.GetFileName(fileName);
                switch (name.Length)
                {
                    case 3:
                        switch (name)
                        {
                            case "_pd": return CADFormat.CADDS;
                            case "_ps": return CADFormat.CADDS_PS;
                            case "_db": return CADFormat.CADDS_DB;
                        }
                        break;
                }
            }

            // no file extension (names PVSxx) or an unknown file extension, check the first few bytes of the file
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var br = new BinaryReader(fs))
                {
                    // Guarantees the four bytes needed by ReadInt32; files of four bytes or fewer
                    // skip straight to the text checks.
                    if (fs.Length > 4)
                    {
                        // check for proe concentric reps file
                        try
                        {
                            // The two integer divisions by 256 discard the low two bytes of the
                            // little-endian value. Only the third and fourth bytes of the file
                            // therefore take part in the comparison. A match returns UNRECOGNISED
                            // at once, so no later check runs.
                            if (br.ReadInt32() / 256 / 256 == 0x5500)
                                return CADFormat.UNRECOGNISED;
                        }
                        catch { }

                        // Guard for the 12-character and 8-byte header reads; each of those
                        // restarts at position 0 because the previous read moved the stream.
                        if (fs.Length > 8)
                        {
                            // check for GCO
                            try
                            {
                                fs.Position = 0;
                                var header = new string(br.ReadChars(12));
                                // This check is case-sensitive; the StreamReader pass below
                                // catches "SOLVOFEN GCO" in upper case.
                                if (header == "solvofen gco")
                                    return CADFormat.GCO;
                            }
                            catch { }

                            // check for CATIA EXP
                            try
                            {
                                // The signature bytes are compared exactly. A short read would
                                // leave the array too small, and the resulting index exception is
                                // swallowed by the catch.
                                fs.Position = 0;
                                var header = br.ReadBytes(8);
                                if (header[0] == 0x4B
                                    && header[1] == 0xC3
                                    && header[2] == 0xC1
                                    && header[3] == 0xE3
                                    && header[4] == 0xC9
                                    && header[5] == 0xC1
                                    && header[6] == 0x40
                                    && header[7] == 0xD7)
                                    return CADFormat.CATIA_EXP;
                            }
                            catch { }

                            // The next read takes 6 bytes starting at offset 80, ending at offset
                            // 86, so the file must be longer than that.
                            if (fs.Length > 86)
                            {
                                // check for CATIA CATDATA
                                try
                                {
                                    fs.Position = 80;
                                    var header = br.ReadBytes(6);
                                    if (header[0] == 0xC3
                                        && header[1] == 0xC1
                                        && header[2] == 0xE3
                                        && header[3] == 0xC9
                                        && header[4] == 0xC1
                                        && header[5] == 0x40)
                                        return CADFormat.CATIA_CATDATA;
                                    // A second six-byte signature at the same offset 80 is
                                    // accepted as the same format.
                                    if (header[0] == 0x43
                                        && header[1] == 0x41
                                        && header[2] == 0x54
                                        && header[3] == 0x49
                                        && header[4] == 0x41
                                        && header[5] == 0x20)
                                        return CADFormat.CATIA_CATDATA;
                                }
                                catch { }

                                try
                                {
                                    // The 43 characters read from offset 90 end at offset 133.
                                    // Afterwards, 3 more bytes are skipped and 5 characters are
                                    // read, which a short file returns truncated, so that
                                    // comparison simply fails.
                                    if (fs.Length > 133)
                                    {
                                        // check for CATIA ASSEMBLY
                                        fs.Position = 90;
                                        var header = br.ReadChars(43);
                                        if (new string(header).Contains("CATMPMAssCATSDM_WF_VOLATILE_MODEL_REPOSDAI"))
                                        {
                                            return CADFormat.CATIA_ASM;
                                        }

                                        // check for CATIA Session
                                        br.ReadBytes(3);
                                        // Reading continues from where the 43-character read
                                        // stopped, plus the three skipped bytes, so these five
                                        // characters should be compared with "SPOOL" only if that
                                        // read consumed exactly 43 bytes.
                                        header = br.ReadChars(5);
                                        if (new string(header) == "SPOOL")
                                        {
                                            return CADFormat.CATIA_SESSION;
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
            }

            // A fresh stream and StreamReader begin again at offset 0, so the text checks are
            // independent of where the binary checks left the earlier stream.
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var sr = new StreamReader(fs))
                {
                    try
                    {
                        string header = sr.ReadLine();
                        // An empty or whitespace first line, or an empty file, skips every text
                        // check and ends as UNRECOGNISED.
                        if (!string.IsNullOrWhiteSpace(header))
                        {
                            // check for DWF/VRML
                            if (header.Contains("VRML"))
                            {
                                // A first line mentioning VRML stops classification here, even
                                // though an extension would otherwise have been checked earlier.
                                return CADFormat.UNRECOGNISED;
                            }

                            // check for GCO again, with extended characters
                            if (header.Contains("SOLVOFEN GCO"))
                            {
                                return CADFormat.GCO;
                            }

                            // check for IGES
                            if (header.Length > 72)
                            {
                                // Looks at the fixed columns after the first 72 characters.
                                // Example: an 80-character line whose column 73 is 'S' and whose
                                // last character is '1' is accepted as IGES.
                                var fileFlavour = header.Substring(72);
                                if (fileFlavour.StartsWith("S") && fileFlavour.EndsWith("1"))
                                {
                                    return CADFormat.IGES;
                                }
                            }

                            // check for STEP AP214
                            if (header.Contains("ISO-10303-21;"))
                            {
                                try
                                {
                                    // Scans forward for the FILE_SCHEMA line, which decides the
                                    // STEP variant by its schema name, checked in upper and lower
                                    // case.
                                    while ((header = sr.ReadLine()) != null)
                                    {
                                        if (header.Contains("FILE_SCHEMA"))
                                        {
                                            if (header.Contains("AUTOMOTIVE_DESIGN") || header.Contains("automotive_design"))
                                            {
                                                return CADFormat.STEP_AP214;
                                            }
                                            else if (header.Contains("CONFIG_CONTROL_DESIGN")
                                                  || header.Contains("config_control_design")
                                                  || header.Contains("CCD_CLA_GVP_AST")
                                                  || header.Contains("ccd_cla_gvp_ast")
                                                  || header.Contains("CCDCLG")
                                                  || header.Contains("ccdclg")
                                                  || header.Contains("AP203_CONFIGURATION_CONTROLLED"))
                                            {
                                                return CADFormat.STEP203;
                                            }
                                            else if (header.Contains("AP242_MANAGED_MODEL_BASED_3D_ENGINEERING_MIM_LF"))
                                            {
                                                return CADFormat.STEP242;
                                            }
                                            // A FILE_SCHEMA naming none of the known schemas still
                                            // counts as STEP, just unusable.
                                            return CADFormat.BAD_STEP;
                                        }
                                        else if (header.Contains("ENDSEC;"))
                                        {
                                            // The header section ended without a FILE_SCHEMA line,
                                            // so the schema cannot be known.
                                            return CADFormat.BAD_STEP;
                                        }
                                    }
                                }
                                catch { }
                                // Reached at end of file or after a read error, so every file
                                // whose first line carries the ISO-10303-21 marker ends as some
                                // STEP value.
                                return CADFormat.BAD_STEP;
                            }

                            // check for Parasolid, note this is not a real check but a best guess
                            // which does not include all Parasolid xmt_txt file types
                            if (header.Contains("SOLRELIA SOLUTIONS LIMITED PSOBJECT FILE"))
                            {
                                try
                                {
                                    // The banner line alone is not enough; the version line must
                                    // follow somewhere in the rest of the file, which may be read
                                    // to the end.
                                    while ((header = sr.ReadLine()) != null)
                                    {
                                        if (header.Contains("PSOBJECT version 1.00"))
                                        {
                                            return CADFormat.PSO;
                                        }
                                    }
                                }
                                catch { }
                            }

                        }
                    }
                    catch
                    {
                    }

                    // Also returned when a read error was swallowed above, so I/O trouble during
                    // text sniffing looks like an unknown format.
                    return CADFormat.UNRECOGNISED;
                }
            }
        }

        /// <summary>
        /// Returns true when the first text line contains "UGC" together with "PART" or "ASSEMBLY".
        /// An empty file makes ReadLine return null; Contains then throws, and the catch turns that
        /// into false, as it does for open failures.
        /// </summary>
        private static bool IsCreoFile(string fileName)
        {
            try
            {
                string fileHeader;
                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var sr = new StreamReader(fs))
                    {
                        fileHeader = sr.ReadLine();
                    }
                }
                if (fileHeader.Contains("UGC"))
                {
                    if (fileHeader.Contains("PART") || fileHeader.Contains("ASSEMBLY"))
                        return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Scans the first lines for a marker and returns "PLMXML", "MCAD" or an empty string.
        /// GetFileType compares the result against those exact strings. All matching is
        /// case-sensitive.
        /// </summary>
        private static string IsTranslatableXML(string fileName)
        {
            try
            {
                int lineCount = 0;
                string line;
                using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var reader = new StreamReader(fileStream))
                    {
                        // ReadLine runs before the count test, so at most 10 lines are examined
                        // even though an eleventh may be read and discarded.
                        while ((line = reader.ReadLine()) != null && lineCount < 10)
                        {
                            // On each line the PLMXML test runs before the "mc6" test, so a line
                            // with both markers yields "PLMXML".
                            if (line.Contains("PLMXML") || (line.Contains("iso") && line.Contains("10303")))
                                return "PLMXML";
                            if (line.Contains("mc6"))
                                return "MCAD";
                            lineCount++;
                        }
                    }
                }
            }
            catch
            {
            }

            return "";
        }

        /// <summary>
        /// Family names per format, used by GetFileCADFamily and flattened into CADFamilies. Adding
        /// a family here makes it valid for IsCADFamilyValid. Formats without an entry get no
        /// family at all.
        /// </summary>
        static readonly Dictionary<CADFormat, string[]> FormatToFamilyMapping = new Dictionary<CADFormat, string[]>
        {
            { CADFormat.PDF_3D, new [] { "3DPDF" } },
            { CADFormat.XML_3D, new [] { "3DXML", "MCAD" } },
            { CADFormat.ACIS, new [] { "ACIS" } },
            { CADFormat.CADDS, new [] { "CADDS" } },
            { CADFormat.CADDS_DB, new [] { "CADDS" } },
            { CADFormat.CADDS_PS, new [] { "CADDS" } },
            { CADFormat.CATIA, new [] { "CATIA", "CATIA5" } },
            { CADFormat.CATIA_ASM, new [] { "CATIA", "CATIA5" } },
            { CADFormat.CATIA_CATDATA, new [] { "CATIA", "CATIA5" } },
            { CADFormat.CATIA_EXP, new [] { "CATIA", "CATIA5" } },
            { CADFormat.CATIA_SESSION, new [] { "CATIA", "CATIA5" } },
            { CADFormat.CREO_PART, new [] { "CREO" } },
            { CADFormat.CreoView, new [] { "CREOVIEW" } },
            { CADFormat.Inventor, new [] { "INVENTOR" } },
            { CADFormat.JT, new [] { "JT" } },
            { CADFormat.UG, new [] { "NX" } },
            { CADFormat.PS, new [] { "PARASOLID" } },
            { CADFormat.STEP203, new [] { "STEP" } },
            { CADFormat.STEP_AP214, new [] { "STEP" } },
            { CADFormat.STEP242, new [] { "STEP" } },
            { CADFormat.SURFDB, new [] { "SURFDB" } },
            { CADFormat.SolidWorks, new [] { "SOLIDWORKS" } },
            { CADFormat.CATPART, new [] { "CATIA5", "MCAD" } },
            { CADFormat.CATPRODUCT, new [] { "CATIA5", "MCAD" } },
            { CADFormat.CATIA_CGR, new [] { "CATIA5", "MCAD" } },
            { CADFormat.CATDRAWING, new [] { "CATIA5" } },
            { CADFormat.MCAD, new [] { "MCAD" } },
            { CADFormat.DS_3, new [] { "3DS" } },
            { CADFormat.MF_3, new [] { "3MF" } },
            { CADFormat.DAE, new [] { "DAE" } },
            { CADFormat.DCC, new [] { "DCC" } },
            { CADFormat.DGN, new [] { "DGN" } },
            { CADFormat.DWF, new [] { "DWF" } },
            { CADFormat.DWG, new [] { "DWG" } },
            { CADFormat.FBX, new [] { "FBX" } },
            { CADFormat.GLTF, new [] { "GLTF" } },
            { CADFormat.HSF, new [] { "HSF" } },
            { CADFormat.IDEAS, new [] { "IDEAS" } },
            { CADFormat.IFC, new [] { "IFC" } },
            { CADFormat.IGES, new [] { "IGES" } },
            { CADFormat.NAVISWORKS, new [] { "NAVISWORKS" } },
            { CADFormat.OBJ, new [] { "OBJ" } },
            { CADFormat.PRC, new [] { "PRC" } },
            { CADFormat.RDM, new [] { "RDM" } },
            { CADFormat.REVIT, new [] { "REVIT" } },
            { CADFormat.SE, new [] { "SE" } },
            { CADFormat.SOLDES, new [] { "SOLDES" } },
            { CADFormat.STL, new [] { "STL" } },
            { CADFormat.U3D, new [] { "U3D" } },
            { CADFormat.VDA, new [] { "VDA" } },
            { CADFormat.WRL, new [] { "WRL" } },
            { CADFormat.XVL, new [] { "XVL" } },
        };

        /// <summary>
        /// GetFileType results. The member names double as display text through GetFileTypeName,
        /// where underscores become spaces.
        /// </summary>
        public enum CADFormat
        {
            /// <summary>
            /// Returned for anything not identified, including directories and read failures, and
            /// excluded from display names.
            /// </summary>
            UNRECOGNISED = -1,

            /// <summary>
            /// Later members take consecutive values from 0 upward, so inserting or reordering
            /// members shifts the numeric value of every member after the change.
            /// </summary>
            CADDS,
            CATIA,
            IGES,
            SC03,
            FOUR,
            UG,
            PS,
            VIEWER,
            ACIS,
            STEP203,
            GCO,
            STEP_AP214,
            IDEAS,
            SURFDB,
            IPARTA,
            MDT,
            JT,
            PV,
            ICAD,
            PROE,
            CATIA_EXP,
            CATIA_CATDATA,
            CATIA_ASM,
            CATIA_SESSION,
            CATPART,
            CATPRODUCT,
            CADDS_PS,
            CADDS_DB,
            PSO,
            EXTERNAL_REFERENCE,
            BAD_STEP,
            CREO_PART,
            PDF_3D,
            SolidWorks,
            Inventor,
            CreoView,
            XML_3D,
            CATIA_CGR,
            STEP242,
            CATDRAWING,
            MCAD,
            OBJ,
            GLTF,
            DWG,
            VDA,
            STL,
            WRL,
            PRC,
            SOLDES,
            SE,
            DCC,
            IFC,
            U3D,
            RDM,
            HSF,
            REVIT,
            DWF,
            DAE,
            FBX,
            NAVISWORKS,
            DGN,
            XVL,
            DS_3,
            MF_3,
        }
    }
}

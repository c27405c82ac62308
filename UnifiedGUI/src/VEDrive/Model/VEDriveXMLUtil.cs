/*
 * Parses the XML returned for the query cache into CachedQuery objects. The root must be
 * <CachedQueries>, otherwise it throws. Each <Query_Cache> child is read by VEDriveXML.ReadQuery
 * into a six-value tuple, whose items map in order onto the CachedQuery constructor's arguments. A
 * child that fails to parse is logged and skipped, so the list may hold fewer entries than the
 * XML.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using UnifiedGUI.Services;
using UnifiedGUI.VEDriveCommon.Model;

namespace UnifiedGUI.VEDrive.Model
{
    internal static class VEDriveXMLUtil
    {
        public static List<ICachedQuery> ProcessCachedQueries(string xml)
        {
            var list = new List<ICachedQuery>();

            using (var reader = new StringReader(xml))
            using (XmlTextReader xmlReader = new XmlTextReader(reader))
            {
                // DTDs are refused and no resolver is set, so the text cannot pull in external
                // entities or resources.
                xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                xmlReader.XmlResolver = null;
                xmlReader.WhitespaceHandling = WhitespaceHandling.None;
                // Skips any leading declaration, comments and whitespace to land on the root
                // element.
                xmlReader.MoveToContent();
                if (xmlReader.NodeType != XmlNodeType.Element || xmlReader.Name != "CachedQueries")
                {
                    throw new Exception("Failed to locate element <CachedQueries>");
                }

                // Read the XML tags part of the query:
                while (xmlReader.Read() && xmlReader.NodeType != XmlNodeType.EndElement)
                {
                    if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Query_Cache")
                    {
                        try
                        {
                            var result = VEDriveXML.ReadQuery(xmlReader.ReadSubtree());
                            list.Add(new CachedQuery(result.Item1, result.Item2, result.Item3, result.Item4, result.Item5, result.Item6));
                        }
                        catch(Exception ex)
                        {
                            ServiceLocator.Log.Warning(string.Format("Failed to process <Query> element: {0}", ex.Message));
                        }
                    }
                }
            }

            return list;
        }
    }
}

/*
 * Parses the XML replies of VE Drive queries into tree nodes, table models and files saved to
 * disk. Each Process method reads a whole reply string with external resolution off and whitespace
 * dropped, checks the root element, and hands child elements to small Read helpers through subtree
 * readers. The helpers pull named elements in a fixed order through ReadString and ReadInt.
 * Because these search forward only, a reply must list the elements in that order. Query list
 * entries become node types chosen by their Type and SubType, and file replies are decoded from
 * Base64.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;



namespace UnifiedGUI.VEDriveCommon.Model
{
   internal static class VEDriveXML
   {
      public static void ProcessQuery(string xml, VEDriveQueryNode root, Action<IVEDriveTreeBranch> loadQueryList)
      {
         using (StringReader stream = new StringReader(xml))
         {
            using (XmlTextReader reader = new XmlTextReader(stream))
            {
               // With no resolver, external references in the reply are not fetched.
               reader.XmlResolver = null;
               reader.WhitespaceHandling = WhitespaceHandling.None;
               // Skips the declaration and any comments so the root element can be checked.
               reader.MoveToContent();
               if (reader.NodeType != XmlNodeType.Element || reader.Name != "Query")
               {
                  throw new Exception("Failed to locate element <Query>");
               }

               // Each <Data_Silo> becomes a silo node under root, and <Query_Info> sets the root's
               // ID and query text.
               while (reader.Read() && reader.NodeType != XmlNodeType.EndElement)
               {
                  if (reader.NodeType == XmlNodeType.Element)
                  {
                     if (reader.Name == "Data_Silo")
                     {
                        // The tuple is (name, file, matches, indirect matches); a silo without
                        // <Indirect_Query_matches> gets 0 indirect matches.
                        Tuple<string, string, int, int> values = ReadDataSilo(reader.ReadSubtree());
                        root.AddChild(new VEDriveDataSiloNode(root,
                                                              values.Item1,
                                                              values.Item2,
                                                              values.Item3,
                                                              values.Item4, loadQueryList));
                     }

                     else if (reader.Name == "Query_Info")
                     {
                        // Disposing the subtree reader leaves the outer reader on </Query_Info>,
                        // so the next Read moves past it instead of ending the loop on that end
                        // tag.
                        using (XmlReader subtree = reader.ReadSubtree())
                        {
                           Tuple<int, string> values = ReadQueryInfo2(subtree);
                           // SetQueryID throws if an ID other than -1 is already set on the root.
                           root.SetQueryID(values.Item1,
                                           values.Item2);
                        }
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// Returns (ID, query text, date submitted) when &lt;Query_Info&gt; is the node right after
      /// &lt;Query&gt;, and null otherwise.
      /// </summary>
      public static Tuple<int, string, string> ProcessQueryInfo(string xml)
      {
         using (StringReader stream = new StringReader(xml))
         {
            using (XmlTextReader reader = new XmlTextReader(stream))
            {
               reader.XmlResolver = null;
               reader.WhitespaceHandling = WhitespaceHandling.None;
               reader.MoveToContent();
               if (reader.NodeType != XmlNodeType.Element || reader.Name != "Query")
               {
                  throw new Exception("Failed to locate element <Query>");
               }

               // Only the first child is checked, so <Query><Data_Silo/><Query_Info/>... yields
               // null.
               reader.Read();
               if (reader.Name == "Query_Info")
               {
                  return ReadQueryInfo3(reader.ReadSubtree());
               }
            }
         }

         return null;
      }


      public static void ProcessQueryList(string xml, IVEDriveTreeBranch parent,
                                            Action<IVEDriveTreeBranch> loadQueryList)
      {
         using (StringReader stream = new StringReader(xml))
         {
            using (XmlTextReader reader = new XmlTextReader(stream))
            {
               reader.XmlResolver = null;
               reader.WhitespaceHandling = WhitespaceHandling.None;
               reader.MoveToContent();
               if (reader.NodeType != XmlNodeType.Element || reader.Name != "Query_List")
               {
                  throw new Exception("Failed to locate element <Query_List>");
               }

               while (reader.Read() && reader.NodeType != XmlNodeType.EndElement)
               {
                  if (reader.NodeType == XmlNodeType.Element)
                  {
                     if (reader.Name == "File")
                     {
                        Tuple<string, string, string> values = ReadFile(reader.ReadSubtree());
                        
                        // Type and SubType decide the node. XML with SubType Table gives a table
                        // leaf, and any other XML gives a list branch that loads its own children
                        // through loadQueryList. PSObject gives a PSObject leaf. DOCUMENT with
                        // SubType URL gives a link leaf, and other DOCUMENT a document leaf. Every
                        // other Type gives a model leaf. Comparisons are exact and case-sensitive,
                        // and a missing SubType is null.
                        if (values.Item2 == "XML")
                        {
                           if (values.Item3 == "Table")
                           {
                              parent.AddChild(new VEDriveTableNode(parent, values.Item1));
                           }

                           else
                           {
                              parent.AddChild(new VEDriveListNode(parent, values.Item1, loadQueryList));
                           }
                        }
                        else if (values.Item2 == "PSObject")
                              {
                           parent.AddChild(new VEDrivePSObjectNode(parent, values.Item1));
                        }
                        else if (values.Item2 == "DOCUMENT")
                              {
                           if (values.Item3 == "URL")
                              {
                              parent.AddChild(new VEDriveURLNode(parent, values.Item1));
                           }

                           else
                           {
                              parent.AddChild(new VEDriveDocumentNode(parent, values.Item1));
                           }
                        }
                        else
                           {
                           parent.AddChild(new VEDriveModelNode(parent, values.Item1));
                        }
                     }

                     else if (reader.Name == "Query_Info")
                     {
                        using (XmlReader subtree = reader.ReadSubtree())
                        {
                           ReadQueryID2(subtree);
                        }
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// Writes the Base64 payload of a &lt;File&gt; reply to fileName and returns true. It returns
      /// false and writes nothing when no non-blank &lt;Base64&gt; is found. The root element's
      /// name is not checked, and with several &lt;File&gt; elements the last Base64 read is the
      /// one written.
      /// </summary>
      public static bool ProcessFile(string xml, string fileName)
      {
         string base64 = null;
         using (StringReader stream = new StringReader(xml))
         {
            using (XmlTextReader reader = new XmlTextReader(stream))
            {
               reader.XmlResolver = null;
               reader.WhitespaceHandling = WhitespaceHandling.None;
               reader.MoveToContent();
               if (reader.NodeType == XmlNodeType.Element)
               {
                  while (reader.Read() && reader.NodeType != XmlNodeType.EndElement)
                  {
                     if (reader.NodeType == XmlNodeType.Element && reader.Name == "File")
                     {
                        // Name and Type are required (a missing one throws) and are read before
                        // Base64 because ReadString only searches forward.
                        ReadString(reader, "Name");
                        ReadString(reader, "Type");
                        base64 = ReadString(reader, "Base64");
                     }
                  }
               }
            }
         }

         if (!string.IsNullOrWhiteSpace(base64))
        {
            // Throws FormatException if the text is not valid Base64.
            byte[] bytes = Convert.FromBase64String(base64);
            // FileMode.Create replaces any existing file of that name.
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
               stream.Write(bytes, 0, bytes.Length);
            }
           return true;
        }

         return false;
      }

      /// <summary>
      /// Saves the component file and, only if that wrote something, writes a psobject XML naming
      /// the component. E.g. componentName "Bracket" gives &lt;psobject version="1" date="..."
      /// name="Bracket" units="1.0"&gt; holding &lt;pdn_object name="Bracket"/&gt;.
      /// </summary>
      public static void ProcessModelFile(string xml, string componentFileName, string componentName, string psoFileName)
      {
         if (UnifiedGUI.VEDriveCommon.Model.VEDriveXML.ProcessFile(xml, componentFileName))
         {
            using (XmlTextWriter writer = new XmlTextWriter(new StreamWriter(psoFileName)))
            {
               writer.Formatting = Formatting.Indented;
               writer.WriteStartDocument();
               writer.WriteStartElement("psobject");
               writer.WriteAttributeString("version", "1");
               // The date uses the current culture's default date and time format.
               writer.WriteAttributeString("date", DateTime.Now.ToString());
               writer.WriteAttributeString("name", componentName);
               writer.WriteAttributeString("units", "1.0");
               writer.WriteStartElement("pdn_object");
               writer.WriteAttributeString("name", componentName);
               writer.WriteEndElement();
               writer.WriteEndElement();
               writer.WriteEndDocument();
            }
         }
      }

      /// <summary>
      /// Builds a table model in which each &lt;Row&gt; adds one column-name-to-value dictionary
      /// and &lt;Query_Info&gt; sets the ID and container. A root other than &lt;Query_Table&gt; is
      /// not an error here; an empty model is returned.
      /// </summary>
      public static QueryTableModel ProcessTable(string xml)
      {
         QueryTableModel value = new QueryTableModel();

         using (StringReader stream = new StringReader(xml))
         {
            using (XmlTextReader reader = new XmlTextReader(stream))
            {
               reader.XmlResolver = null;
               reader.WhitespaceHandling = WhitespaceHandling.None;
               reader.MoveToContent();
               if (reader.NodeType == XmlNodeType.Element && reader.Name == "Query_Table")
               {
                  while (reader.Read() && reader.NodeType != XmlNodeType.EndElement)
                  {
                     if (reader.NodeType == XmlNodeType.Element)
                     {
                        if (reader.Name == "Row")
                        {
                           value.AddRow(ReadChildEntries(reader.ReadSubtree()));
                        }

                        else if (reader.Name == "Query_Info")
                        {
                           using (XmlReader subtree = reader.ReadSubtree())
                           {
                              Tuple<int, string, string> values = ReadQueryID3(subtree);
                              value.ID = values.Item1;
                              value.Container = values.Item3;
                           }
                        }
                     }
                  }
               }
            }
         }

         return value;
      }

      /// <summary>
      /// Reads six elements of a query record in this order; all are required, so a missing one
      /// throws.
      /// </summary>
      public static Tuple<int, string, string, int, string, string> ReadQuery(XmlReader reader)
      {
         return Tuple.Create(
             ReadInt(reader, "Query_ID"),
             ReadString(reader, "Query_String"),
             ReadString(reader, "Query_File"),
             ReadInt(reader, "Query_Status"),
             ReadString(reader, "Est_Completion_Time"),
             ReadString(reader, "Date_Submitted"));
      }

      private static Tuple<string, string, int, int> ReadDataSilo(XmlReader reader)
      {
         return Tuple.Create(ReadString(reader, "Name"),
                             ReadString(reader, "File"),
                             ReadInt(reader, "Query_matches"),
                             ReadInt(reader, "Indirect_Query_matches", false));
      }

      private static Tuple<int, string> ReadQueryInfo2(XmlReader reader)
      {
         return Tuple.Create(ReadInt(reader, "Query_ID"),
                             ReadString(reader, "Query_String"));
      }

      private static Tuple<int, string, string> ReadQueryInfo3(XmlReader reader)
      {
         return Tuple.Create(ReadInt(reader, "Query_ID"),
                             ReadString(reader, "Query_String"),
                             ReadString(reader, "Date_Submitted"));
      }

      private static Tuple<int, string, string> ReadQueryID3(XmlReader reader)
      {
         return Tuple.Create(ReadInt(reader, "Query_ID"),
                             ReadString(reader, "Query_String"),
                             ReadString(reader, "Query_Container"));
      }

      /// <summary>
      /// The container is optional here and comes back null when absent, unlike in ReadQueryID3.
      /// </summary>
      private static Tuple<int, string, string> ReadQueryID2(XmlReader reader)
      {
         return Tuple.Create(ReadInt(reader, "Query_ID"),
                             ReadString(reader, "Query_String"),
                             ReadString(reader, "Query_Container", false));
      }

      /// <summary>
      /// SubType is optional and null when absent.
      /// </summary>
      private static Tuple<string, string, string> ReadFile(XmlReader reader)
      {
         return Tuple.Create(ReadString(reader, "Name"),
                             ReadString(reader, "Type"),
                             ReadString(reader, "SubType", false));
      }
      
      /// <summary>
      /// Maps each child element of one &lt;Row&gt; to its text and decodes XML-escaped names, e.g.
      /// &lt;Part_x0020_No&gt;12&lt;/Part_x0020_No&gt; gives key "Part No" with value "12". A
      /// repeated column name makes Dictionary.Add throw.
      /// </summary>
      private static Dictionary<string, string> ReadChildEntries(XmlReader reader)
      {
         Dictionary<string, string> values = new Dictionary<string, string>();
         // A new subtree reader starts before any node, so this first Read puts it on <Row>
         // itself.
         reader.Read();

         reader.Read(); // advance to the first child xml element
         while (reader.NodeType == XmlNodeType.Element)
         {
            string name = XmlConvert.DecodeName(reader.Name);
            // Reading the content moves past the end tag to the next node, so the loop ends at
            // </Row> or at any non-element node.
            string value = reader.ReadElementContentAsString();

            values.Add(name, value);
         }

         return values;
      }

      /// <summary>
      /// Returns the text of the named element. If the reader is already on it, as after the
      /// previous element was consumed, the text is read at once; otherwise the reader searches
      /// forward. A failed search leaves the reader at the end of its input, so later lookups on
      /// the same reader also fail. An absent optional element yields null, and an absent required
      /// one throws.
      /// </summary>
      private static string ReadString(XmlReader reader, string element, bool isRequired = true)
      {
         if (reader.Name != element && reader.ReadToFollowing(element) == false)
         {
            if (isRequired == false) { return null; }
            throw new Exception(string.Format("Failed to read <{0}>.", element));
         }

         return reader.ReadElementContentAsString();
      }

      /// <summary>
      /// Uses the same lookup as ReadString; a missing optional element yields 0, and non-integer
      /// content throws.
      /// </summary>
      private static int ReadInt(XmlReader reader, string element, bool isRequired = true)
      {
         if (reader.Name != element && reader.ReadToFollowing(element) == false)
         {
            if (!isRequired) { return 0; }
            throw new Exception(string.Format("Failed to read <{0}>.", element));
         }

         return reader.ReadElementContentAsInt();
      }
   }
}

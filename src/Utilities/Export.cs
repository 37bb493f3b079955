/*
 * Turns collections of InkObjects into text and writes it as CSV, JSON or XML files.
 * createStringValueForExport renders each member value, formatting numbers with a decimal
 * separator the caller chooses and optionally quoting text. getUniqueKeys builds the ordered union
 * of keys that serves as the CSV header. The JSON and XML writers go through
 * createStringStructureForExport, which yields one key-to-string dictionary per object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using System.Text.RegularExpressions;
using System.IO;

using System.Xml;
using Newtonsoft.Json;

namespace Welredex.Data.Utilities
{
    public class Export
    {
        public static List<string> getUniqueKeys(List<GH_InkObject> iobs)
        {
            List<int> list_memHash_unique = new List<int>();
            List<string> list_objKeys_unique = new List<string>();

            // Objects whose key-set hash was already seen are skipped, so each distinct key set is
            // scanned once, and keys keep the order in which they are first met. For objects with
            // keys {a, b} then {b, c}, the result is a, b, c.
            foreach (GH_InkObject gh_iob in iobs)
            {
                int hash = gh_iob.Value.GetOrderIndependentHashCode();
                if (list_memHash_unique.Contains(hash) == false)
                {
                    list_memHash_unique.Add(hash);
                    foreach (KeyValuePair<string, IGH_Goo> kvp in gh_iob.Value.MemberDict)
                    {
                        if (list_objKeys_unique.Contains(kvp.Key) == false)
                        {
                            list_objKeys_unique.Add(kvp.Key);
                        }
                    }
                }
            }
            return list_objKeys_unique;
        }

        public static List<string> getUniqueKeys(GH_Structure<GH_InkObject> iobs)
        {
            List<int> list_memHash_unique = new List<int>();
            List<string> list_objKeys_unique = new List<string>();

            // Same steps as the list overload, applied to every item the structure enumerates.
            foreach (GH_InkObject gh_iob in iobs)
            {
                int hash = gh_iob.Value.GetOrderIndependentHashCode();
                if (list_memHash_unique.Contains(hash) == false)
                {
                    list_memHash_unique.Add(hash);
                    foreach (KeyValuePair<string, IGH_Goo> kvp in gh_iob.Value.MemberDict)
                    {
                        if (list_objKeys_unique.Contains(kvp.Key) == false)
                        {
                            list_objKeys_unique.Add(kvp.Key);
                        }
                    }
                }
            }
            return list_objKeys_unique;
        }

        public static List<Dictionary<string, string>> createStringStructureForExport(GH_Structure<GH_InkObject> gh_inkobjects, string decimalSeparator, bool includeQuotes)
        {
            List<Dictionary<string, string>> list_data = new List<Dictionary<string, string>>();

            //parse through all inkobjects, making a string dictionary containing all keys and values for each
            foreach (GH_InkObject gh_iob in gh_inkobjects)
            {
                Dictionary<string, string> iob_dict = new Dictionary<string, string>();

                // Each object gets its own dictionary holding only its own keys, so objects with
                // different key sets produce dictionaries of different shapes.
                foreach (KeyValuePair<string, IGH_Goo> kvp in gh_iob.Value.MemberDict)
                {
                    iob_dict.Add(kvp.Key, createStringValueForExport(kvp.Value, decimalSeparator, includeQuotes));
                }
                list_data.Add(iob_dict);
            }

            return list_data;
        }

        public static bool checkIfComparable(IGH_Goo goo, out int o_int)
        {
            // Maps the four scalar type names to codes 1 to 4, and reports false with code 0 for
            // anything else, such as geometry.
            switch (goo.TypeName)
            {
                case "Integer":
                    o_int = 1;
                    return true;
                case "Number":
                    o_int = 2;
                    return true;
                case "Boolean":
                    o_int = 3;
                    return true;
                case "Text":
                    o_int = 4;
                    return true;
                default:
                    o_int = 0;
                    return false;
            }
        }

        public static string createStringValueForExport(IGH_Goo goo,string decimalSeparator, bool includeQuotes)
        {

            // A fresh NumberFormatInfo holds invariant defaults apart from the separator, so 2.5
            // with "," becomes "2,5". Booleans come out as True or False.
            System.Globalization.NumberFormatInfo format = new System.Globalization.NumberFormatInfo();
            format.NumberDecimalSeparator = decimalSeparator;

            switch (goo.TypeName)
            {
                case "Number":
                    double _dbl;
                    goo.CastTo<double>(out _dbl);
                    return Convert.ToString(_dbl, format);

                case "Integer":
                    int _int;
                    goo.CastTo<int>(out _int);
                    return Convert.ToString(_int, format);

                case "Boolean":
                    bool _bool;
                    goo.CastTo<bool>(out _bool);
                    return Convert.ToString(_bool, format);

                case "Text":
                    string _str;
                    goo.CastTo<string>(out _str);
                    // Inner quotes are doubled only when quoted (CSV). When quoted, say "hi"
                    // becomes "say ""hi""".
                    if(includeQuotes)
                    {
                        return "\"" + _str.Replace("\"", "\"\"") + "\"";
                    }
                    else
                    {
                        return _str;
                    }
                    

                // Other types, such as geometry, fall back to their ToString text, wrapped in
                // quotes when includeQuotes is set.
                default:
                    if (includeQuotes)
                    {
                        return "\"" + goo.ToString() + "\"";
                    }
                    else
                    {
                        return goo.ToString();
                    }
            }
        }
        /// <summary>
        /// Exports a list of InkObjects to a .csv file, with a header row of all unique keys.
        /// Keys missing in an object leave an empty value and raise a warning.
        /// </summary>
        public static void ExportCSV_Basic(GH_Component component, GH_Structure<GH_InkObject> iobs,string streamPath, string delimiterCharacter, string decimalSeparator)
        {
            // The header comes from the union of all keys, so every row has one cell per key in
            // that same order; the finished text is written in one call, replacing any existing
            // file at the path.
            List<string> list_objKeys_unique = getUniqueKeys(iobs);

            StringBuilder csv = new StringBuilder();
            string newline = "";

            //add header
            for (int i = 0; i < list_objKeys_unique.Count; i++)
            {
                // Header cells are always quoted, and a delimiter is written between cells but not
                // after the last one.
                newline = newline + "\"" + list_objKeys_unique[i] + "\"";
                if (i != list_objKeys_unique.Count - 1)
                {
                    newline = newline + delimiterCharacter;
                }
            }
            csv.AppendLine(newline);

            //add values
            foreach (GH_InkObject gh_iob in iobs)
            {
                newline = "";
                InkObject iob = gh_iob.Value;
                for (int i = 0; i < list_objKeys_unique.Count; i++)
                {
                    if (iob.MemberDict.ContainsKey(list_objKeys_unique[i]))
                    {
                        // Values are rendered with includeQuotes set, which quotes only text and
                        // non-scalar values; numbers, integers and booleans stay bare.
                        newline = newline + createStringValueForExport(iob.MemberDict[list_objKeys_unique[i]], decimalSeparator, true);
                    }
                    else
                    {
                        // A missing key leaves the cell empty and adds a warning. With keys a, b,
                        // c, delimiter ";" and an object holding only a = 1 and c = 3, the row is
                        // "1;;3".
                        component.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "CSV Export: \n" + Params.Constants.InkObject.name + "s of different structures were used as an input. \nAs a result, some keys will output a null value as this key\n is not present in the initial " + Params.Constants.InkObject.name + ". \nUse the 'Group by Structure' component to get rid of this \n" +
                            "warning and properly separate " + Params.Constants.InkObject.name + "s with different structures.");
                    }

                    if (i != list_objKeys_unique.Count - 1)
                    {
                        newline = newline + delimiterCharacter;
                    }
                }
                csv.AppendLine(newline);
            }

            //save to file
            File.WriteAllText(streamPath, csv.ToString());
        }

        /// <summary>
        /// Exports a json structure of dictionary values in string format.
        /// </summary>
        public static void ExportJson_Basic(GH_Component component, GH_Structure<GH_InkObject> iobs, string streamPath, string decimalSeparator)
        {
            // Values are rendered without quotes here because the JSON serializer adds and escapes
            // quotes itself.
            List<Dictionary<string, string>> list_data = createStringStructureForExport(iobs, decimalSeparator, false);

            JsonSerializer serializer = new JsonSerializer();
            serializer.NullValueHandling = NullValueHandling.Ignore;

            using (StreamWriter sw = new StreamWriter(streamPath))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                serializer.Formatting = Newtonsoft.Json.Formatting.Indented;

                // The list becomes an indented JSON array with one object per InkObject, whose
                // keys and string values come from that object's dictionary.
                serializer.Serialize(writer, list_data);
            }
        }

        /// <summary>
        /// Exports a xml structure of dictionary values in string format.
        /// </summary>
        public static void ExportXML_Basic(GH_Component component, GH_Structure<GH_InkObject> iobs, string streamPath, string decimalSeparator)
        {
            // Strings are again left unquoted, since the XML writer escapes text content.
            List<Dictionary<string, string>> list_data = createStringStructureForExport(iobs, decimalSeparator, false);
            
            XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = ("\t");
            settings.OmitXmlDeclaration = false; //file will include this string at the start: <?xml version = "1.0" encoding="utf-8"?>

            using (XmlWriter writer = System.Xml.XmlWriter.Create(streamPath, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("root");

                for (int i = 0; i < list_data.Count; i++)
                {
                    // Each object becomes an inkObject element under the single root element, with
                    // one child element per key holding the string value. Keys serve as element
                    // names, so a key containing a space, such as "my key", makes the writer
                    // throw.
                    writer.WriteStartElement("inkObject");

                    Dictionary<string, string> dict_iob = list_data[i];
                    foreach (KeyValuePair<string,string> kvp in dict_iob)
                    {
                        writer.WriteElementString(kvp.Key, kvp.Value);
                    }
                    
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }
    }
}

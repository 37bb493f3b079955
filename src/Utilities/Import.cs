/*
 * Turns external data into InkObjects whose members are keyed by field name. Every text value goes
 * through createIGH_GooFromString, which tries an integer, a number, a boolean and a point in that
 * order, and otherwise keeps the text. readFromRhinoObject builds a member dictionary from a Rhino
 * object's user strings and places the object's geometry under either a tagged key or a fallback
 * key. The CSV, XML and JSON readers each return one GH_InkObject per record, labelled with its
 * source format.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Types;
using Welredex.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ookii.Dialogs.WinForms;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace Welredex.Data.Utilities
{
    public class Import
    {

        /// <summary>
        /// Each user string whose value equals the geometry tag gets the geometry itself under that
        /// key. Every other value is parsed with "." as the decimal separator.
        /// </summary>
        public static void readFromRhinoObject(NameValueCollection userStrings, IGH_Goo geometry, out Dictionary<string, IGH_Goo>memberDict, bool singleObject)
        {
            bool thisRhinoObjectInputAssigned = false;
            Dictionary<string, IGH_Goo> localDict = new Dictionary<string, IGH_Goo>();

            //iterate over all userstrings of the rhinoobject and add them to a new iObj with the original geometry
            foreach (string key in userStrings)
            {



                if (userStrings[key] == Constants.tagThisRhinoGeometry)
                {
                    // Once any tag matches, the fallback key below is skipped; several tagged keys
                    // would each receive the same geometry.
                    thisRhinoObjectInputAssigned = true;
                    localDict.Add(key, geometry);
                }
                else
                {
                    localDict.Add(key, createIGH_GooFromString(userStrings[key], "."));
                }
            }

      

            //if no tag for this items geometry was found in the userstrings, it is assigned the reserved key "rhinoObject" or in comp context "c9653f08-7fe6-4c36-ae6d-0a7df832f3a3" as Plan B for functionality.
            if (thisRhinoObjectInputAssigned == false)
            {
                // Single objects use "rhinoObject". Otherwise the fixed GUID key is used, which
                // mergeMultipleInkObjects later renames to "rhinoObject", "rhinoObject2" and so
                // on.
                if (singleObject)
                {
                    localDict.Add("rhinoObject", geometry);
                }
                else
                {
                    localDict.Add("c9653f08-7fe6-4c36-ae6d-0a7df832f3a3", geometry);
                }

            }
            memberDict = localDict;

        }

        public static string removeLeadingAndTrailingQuotes(string fragment)
        {
            // Strips one matching pair of outer quotes, double or single, only when the text is
            // longer than two characters: "\"abc\"" becomes abc, while "\"\"" and a mismatched
            // "'abc\"" stay unchanged.
            if (fragment.Length > 2 && ((fragment[0].ToString() == "\"" && fragment[fragment.Length - 1].ToString() == "\"") || (fragment[0].ToString() == "'" && fragment[fragment.Length - 1].ToString() == "'")))
            {
                fragment = fragment.Substring(1, fragment.Length - 2);
            }
            return fragment;
        }


        /// <summary>
        /// Order matters: "3" becomes an integer rather than a number, "1e3" becomes the number
        /// 1000 because the Float style accepts exponents, and with separator "," the text "3,5"
        /// becomes "3.5" and then 3.5. "true" becomes a boolean; point text is tried through
        /// GH_Convert into tempPtRes; anything else stays a string.
        /// </summary>
        public static IGH_Goo createIGH_GooFromString(string stringValueInput, string decimalSeparator)
        {

            GH_Point tempPtRes = new GH_Point();


            if (int.TryParse(stringValueInput, out int valint))
            {
                return new GH_Integer(valint);
            }
            else if (double.TryParse(stringValueInput.Replace(decimalSeparator, "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double valnum))
            {
                return new GH_Number(valnum);
            }
            else if (bool.TryParse(stringValueInput, out bool valbool))
            {
                return new GH_Boolean(valbool);
            }
            else if (GH_Convert.ToGHPoint(stringValueInput, GH_Conversion.Both, ref tempPtRes))
            {
                return tempPtRes;
            }
            else
            {
                return new GH_String(stringValueInput);
            }

        }

        public static List<GH_InkObject> ImportCSV_Basic(GH_Component component, string filePath, string decimalSeparator, string delimiterCharacter)
        {
            List<GH_InkObject> resultList = new List<GH_InkObject>();
            // A missing file yields an empty list.
            if (File.Exists(filePath))
            {

                // Splits on the delimiter only where an even number of quotes follows, so
                // delimiters inside quoted fields are kept. The delimiter is escaped, so a regex
                // metacharacter such as | is matched as itself.
                Regex CSVParser = new Regex(Regex.Escape(delimiterCharacter) + "(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");

                using (StreamReader sr = new StreamReader(filePath))
                {

                    // The first line is the header, and its fields become the member keys once
                    // their quotes are stripped.
                    var headerFields = CSVParser.Split(sr.ReadLine());

                    //delete leading inverted comma
                    for (int i = 0; i < headerFields.Length; i++)
                    {
                        headerFields[i] = removeLeadingAndTrailingQuotes(headerFields[i]);

                    }

                    //evaluate all rows and add to an inkObject
                    while (!sr.EndOfStream)
                    {
                        string[] lineInput = CSVParser.Split(sr.ReadLine());

                        Dictionary<string, IGH_Goo> subDicLocal = new Dictionary<string, IGH_Goo>();
                        // Extra fields beyond the header are ignored, and missing or blank fields
                        // are left out of the record rather than stored empty. A repeated header
                        // name makes Add throw an ArgumentException on the first record that has
                        // both fields.
                        for (int i = 0; i < headerFields.Length; i++)
                        {
                            if (i < lineInput.Length && !string.IsNullOrWhiteSpace(lineInput[i]))
                            {
                                subDicLocal.Add(headerFields[i], Welredex.Data.Utilities.Import.createIGH_GooFromString(removeLeadingAndTrailingQuotes(lineInput[i]),decimalSeparator));
                            }

                        }
                        resultList.Add(new GH_InkObject(new InkObject(subDicLocal, "CSV import")));

                    }
                }
            }
            return resultList;
        }

        public static List<GH_InkObject> ImportXML_Basic(GH_Component component, string filePath, string decimalSeparator)
        {
            List<GH_InkObject> resultList = new List<GH_InkObject>();
            if (File.Exists(filePath))
            {
                List<string> headerFields = new List<string>();
                XDocument doc;
                // A document containing a DTD throws instead of being parsed, no external resource
                // is resolved, and whitespace-only nodes are dropped.
                XmlReaderSettings readerSettings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Prohibit,
                    XmlResolver = null,
                    IgnoreWhitespace = true
                };
                using (XmlReader xmlReader = XmlReader.Create(filePath, readerSettings))
                {
                    doc = XDocument.Load(xmlReader);
                }
                // Expects root elements holding inkObject elements at any depth. Each inkObject's
                // direct children become members named by the element, and a repeated child name
                // makes Add throw.
                foreach (var root in doc.Descendants("root"))
                {
                    foreach (var inkObj in root.Descendants("inkObject"))
                    {

                        Dictionary<string, IGH_Goo> entryDict = new Dictionary<string, IGH_Goo>();

                        foreach (var child in inkObj.Elements())
                        {
                            // child.Value joins the text of all descendants, so a nested element
                            // is read as its combined text.
                            entryDict.Add(child.Name.ToString(), Welredex.Data.Utilities.Import.createIGH_GooFromString(child.Value, decimalSeparator));
                        }
                        resultList.Add(new GH_InkObject(new InkObject(entryDict, "XML import"))); //store as inkObj

                    }

                }

            }
            return resultList;

        }

        /// <summary>
        /// There is no existence check here, so a missing file throws from File.OpenText instead of
        /// returning an empty list.
        /// </summary>
        public static List<GH_InkObject> ImportJson_Basic(GH_Component component, string filePath, string decimalSeparator)
        {
            List<GH_InkObject> resultList = new List<GH_InkObject>();
            using (StreamReader file = File.OpenText(filePath))
            using (JsonTextReader reader = new JsonTextReader(file))
            {
                // The top level must be an array whose elements are all objects; any other shape
                // throws on the cast or the foreach.
                JArray records = (JArray)JToken.ReadFrom(reader);
                foreach (JObject root in records)
                {
                    Dictionary<string, IGH_Goo> entryDict = new Dictionary<string, IGH_Goo>();

                    foreach (JProperty child in root.Properties())
                    {
                        // Nested objects or arrays arrive as their JSON text and are parsed like
                        // any other string. Plain values are written culture-independently.
                        string text = child.Value is JValue jValue ? jValue.ToString(CultureInfo.InvariantCulture) : child.Value.ToString();
                        // For example, JSON 2.5 becomes "2.5" and then a number, and true becomes
                        // "True", which bool.TryParse accepts ignoring case.
                        IGH_Goo gooVal = Welredex.Data.Utilities.Import.createIGH_GooFromString(text, decimalSeparator);
                        entryDict.Add(child.Name, gooVal);

                    }
                    resultList.Add(new GH_InkObject(new InkObject(entryDict, "JSON import"))); //store as inkObj
                }
            }
            return resultList;
        }
    }
}

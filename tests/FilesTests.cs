/*
 * Tests file output and input through Export, Import, Serialize and Deserialize, each pointed at a
 * fresh temp directory. Exporter and Importer wire string and boolean params into the components.
 * The file extension picks CSV, JSON or XML, and context-menu text boxes set the delimiter and
 * decimal separator. The tests check file contents, read-backs into typed goo and runtime
 * messages. They also check that GH_Archive round trips keep both the data and the menu settings.
 */
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Welredex.Data;
using Welredex.Data.Components;
using Welredex.Data.Params;
using Xunit;
using static Host;
using static HostIO;

public class FilesTests
{
    /// <summary>
    /// Both records have the same keys in the same order, covering string, number, integer, boolean
    /// and point goo. Each property access builds a new inkObject, so a test may change one without
    /// affecting others.
    /// </summary>
    static InkObject Bolt => Ink("name", "bolt", "w", 1.5, "n", 2, "ok", true, "p", new Point3d(1, 2, 3));
    static InkObject Nut => Ink("name", "nut", "w", 2.5, "n", 3, "ok", false, "p", new Point3d(4, 5, 6));

    /// <summary>
    /// Inputs 0 to 3 are data, file name, folder and the boolean trigger. The document is not
    /// solved here, so callers can change settings first. The name and trigger params are returned
    /// so a test can switch format or stop writing.
    /// </summary>
    static (GH_Document, Component_IO_Export, Grasshopper.Kernel.Parameters.Param_String, Grasshopper.Kernel.Parameters.Param_Boolean) Exporter(string dir, params InkObject[] inks)
    {
        var export = new Component_IO_Export();
        var data = Inks(inks);
        var name = Text("a.csv");
        var folder = Text(dir);
        var go = Bool(true);
        var doc = Doc(data, name, folder, go, export);
        Wire(data, export.Params.Input[0]);
        Wire(name, export.Params.Input[1]);
        Wire(folder, export.Params.Input[2]);
        Wire(go, export.Params.Input[3]);
        return (doc, export, name, go);
    }

    /// <summary>
    /// Unlike Exporter, this solves at once and returns only the component, whose output the caller
    /// reads.
    /// </summary>
    static Component_IO_Import Importer(string dir, string file)
    {
        var import = new Component_IO_Import();
        var name = Text(file);
        var folder = Text(dir);
        var doc = Doc(name, folder, import);
        Wire(name, import.Params.Input[0]);
        Wire(folder, import.Params.Input[1]);
        doc.NewSolution(true);
        return import;
    }

    [Fact]
    public void Export_writes_csv_json_and_xml_with_the_separator_settings()
    {
        var dir = TempDir();
        // With the default ";" delimiter and "," decimal separator, 1.5 is written as 1,5, and
        // text and points are quoted. The washer record has only name, so its other four cells are
        // empty; the assert then expects four warnings for this data.
        var (doc, export, name, go) = Exporter(dir, Bolt, Nut, Ink("name", "washer"));
        doc.NewSolution(true);
        Assert.Equal(new[] { "\"name\";\"w\";\"n\";\"ok\";\"p\"", "\"bolt\";1,5;2;True;\"{1, 2, 3}\"", "\"nut\";2,5;3;False;\"{4, 5, 6}\"", "\"washer\";;;;" },
            File.ReadAllLines(Path.Combine(dir, "a.csv")));
        Assert.Equal(4, Messages(export, GH_RuntimeMessageLevel.Warning).Length);
        // Message shows the chosen format name followed by a newline.
        Assert.Equal("CSV\n", export.Message);

        // Changing only the extension makes the same export write JSON, where the number is
        // written as text using the decimal setting, giving "1,5".
        name.SetPersistentData("a.json");
        doc.NewSolution(false);
        Assert.Contains("\"w\": \"1,5\"", File.ReadAllText(Path.Combine(dir, "a.json")));
        Assert.Equal("JSON\n", export.Message);
        name.SetPersistentData("a.xml");
        doc.NewSolution(false);
        Assert.Contains("<name>bolt</name>", File.ReadAllText(Path.Combine(dir, "a.xml")));

        // Text with quotes is written as it is; only CSV doubles them.
        var (quoteDoc, _, quoteName, _) = Exporter(dir, Ink("name", "say \"hi\""));
        quoteName.SetPersistentData("q.json");
        quoteDoc.NewSolution(true);
        Assert.Contains("\"name\": \"say \\\"hi\\\"\"", File.ReadAllText(Path.Combine(dir, "q.json")));
        quoteName.SetPersistentData("q.xml");
        quoteDoc.NewSolution(false);
        Assert.Contains("<name>say \"hi\"</name>", File.ReadAllText(Path.Combine(dir, "q.xml")));

        // .txt is rejected with an error that lists the supported extensions; a slash in the name
        // gives an invalid-characters error.
        name.SetPersistentData("a.txt");
        doc.NewSolution(false);
        Assert.Contains("supported extensions", Messages(export, GH_RuntimeMessageLevel.Error).Single());
        name.SetPersistentData("sub/a.csv");
        doc.NewSolution(false);
        Assert.Equal("Filename contains invalid characters.", Messages(export, GH_RuntimeMessageLevel.Error).Single());
        // A new name is used so that an earlier file cannot make the check pass; with the trigger
        // false, nothing is written.
        name.SetPersistentData("b.csv");
        go.SetPersistentData(false);
        doc.NewSolution(false);
        Assert.False(File.Exists(Path.Combine(dir, "b.csv")));
    }

    [Fact]
    public void Import_reads_exported_files_back_with_typed_values()
    {
        var dir = TempDir();
        var (doc, export, name, go) = Exporter(dir, Bolt, Nut);
        // Each format is exported and then read by a new Importer. Keys, order and goo types come
        // back, so integer, boolean and point values are rebuilt from each file kind.
        foreach (var file in new[] { "a.csv", "a.json", "a.xml" })
        {
            name.SetPersistentData(file);
            doc.NewSolution(true);
            var read = InkItems(Importer(dir, file).Params.Output[0]);
            Assert.Equal(2, read.Count);
            Assert.Equal(new[] { "name", "w", "n", "ok", "p" }, read[0].MemberDict.Keys);
            Assert.Equal(new[] { typeof(GH_String), typeof(GH_Number), typeof(GH_Integer), typeof(GH_Boolean), typeof(GH_Point) }, read[0].MemberDict.Values.Select(v => v.GetType()));
            Assert.Equal(new[] { "nut", "2.5", "3", "False", "{4, 5, 6}" }, read[1].MemberDict.Values.Select(v => v.ToString()));
        }
        // A missing file gives a single error on Import.
        Assert.Equal("The requested file could not be found.", Messages(Importer(dir, "none.csv"), GH_RuntimeMessageLevel.Error).Single());

        // JSON numbers are read the same whatever the machine's culture.
        File.WriteAllText(Path.Combine(dir, "n.json"), "[{\"w\": 2.5}]");
        // The thread culture is set to one that uses "," as its decimal separator and restored in
        // finally. Host disables parallel test runs, so no other test sees the change.
        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            var import = Importer(dir, "n.json");
            // With the decimal setting at ".", the value 2.5 is read as 2.5 rather than being
            // misparsed under the thread culture.
            TextItem(import, "Set decimal separator").Text = ".";
            Assert.Equal(2.5, InkItems(import.Params.Output[0]).Single().TryGetDouble("w"));
        }
        finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
    }

    [Fact]
    public void Csv_round_trips_with_a_delimiter_that_is_a_regex_character()
    {
        var dir = TempDir();
        var (doc, export, name, go) = Exporter(dir, Bolt);
        doc.NewSolution(true);
        // "|" is the regex alternation character, so the line must be split on it literally. With
        // "." as the decimal separator, 1.5 is written unquoted as 1.5.
        TextItem(export, "Set delimiter character (csv)").Text = "|";
        TextItem(export, "Set decimal separator").Text = ".";
        Assert.Equal("\"bolt\"|1.5|2|True|\"{1, 2, 3}\"", File.ReadAllLines(Path.Combine(dir, "a.csv"))[1]);

        // Import needs the same delimiter and decimal settings to split the line back into five
        // values.
        var import = Importer(dir, "a.csv");
        TextItem(import, "Set delimiter character (csv)").Text = "|";
        TextItem(import, "Set decimal separator").Text = ".";
        var read = InkItems(import.Params.Output[0]).Single();
        Assert.Equal(new[] { "bolt", "1.5", "2", "True", "{1, 2, 3}" }, read.MemberDict.Values.Select(v => v.ToString()));
    }

    [Fact]
    public void Serialize_and_Deserialize_round_trip_the_tree_and_show_the_file()
    {
        var dir = TempDir();
        // Bolt returns a new object, so hiding p and adding a plane change only this record. The
        // plane's X axis (0,1,0) and Y axis (0,0,1) check that orientation survives, not just the
        // origin.
        var hidden = Bolt;
        hidden.Visibility["p"] = false;
        var plane = new Plane(new Point3d(1, 2, 3), new Vector3d(0, 1, 0), new Vector3d(0, 0, 1));
        hidden.MemberDict["pl"] = new GH_Plane(plane);
        var data = Inks(hidden, Nut);
        var serialize = new Component_IO_Serialize();
        var deserialize = new Component_IO_Deserialize();
        var name = Text("data");
        var folder = Text(dir);
        var go = Bool(true);
        var doc = Doc(data, name, folder, go, serialize, deserialize);
        Wire(data, serialize.Params.Input[0]);
        Wire(name, serialize.Params.Input[1]);
        Wire(folder, serialize.Params.Input[2]);
        Wire(go, serialize.Params.Input[3]);
        Wire(name, deserialize.Params.Input[0]);
        Wire(folder, deserialize.Params.Input[1]);
        doc.NewSolution(true);

        // Serialize adds the .iObj extension to the given name, and Deserialize finds the file
        // from the same name and folder.
        Assert.True(File.Exists(Path.Combine(dir, "data.iObj")));
        var read = InkItems(deserialize.Params.Output[0]);
        Assert.Equal(new[] { hidden.ToString(), Nut.ToString() }, read.Select(i => i.ToString()));
        Assert.Equal(new[] { "bolt", "1.5", "2", "True", "{1, 2, 3}" }, read[0].MemberDict.Values.Take(5).Select(v => v.ToString()));
        Assert.Equal(plane, ((GH_Plane)read[0].MemberDict["pl"]).Value);
        // p was hidden by the test but was made bakable by Ink because it is a point; both flags
        // come back from the file.
        Assert.False(read[0].Visibility["p"]);
        Assert.True(read[0].Bakability["p"]);

        // On both components, the open-explorer menu item asks the shell to select the written
        // file. Explorer polls its log until text appears.
        Assert.Equal("/select, " + Path.Combine(dir, "data.iObj"), Explorer(() => MenuItem(serialize, Welredex.Data.Constants.openexplorerlabel).PerformClick()));
        Assert.Equal("/select, " + Path.Combine(dir, "data.iObj"), Explorer(() => MenuItem(deserialize, Welredex.Data.Constants.openexplorerlabel).PerformClick()));

        // The trigger is set false so Serialize writes nothing. The name "none" points Deserialize
        // at a missing file, and a missing folder then gives Serialize its destination error.
        go.SetPersistentData(false);
        name.SetPersistentData("none");
        doc.NewSolution(false);
        Assert.Equal("The chosen file does not exist.", Messages(deserialize, GH_RuntimeMessageLevel.Error).Single());
        folder.SetPersistentData(Path.Combine(dir, "missing"));
        doc.NewSolution(false);
        Assert.StartsWith("Destination directory does not exist.", Messages(serialize, GH_RuntimeMessageLevel.Error).Single());
    }

    [Fact]
    public void Saved_definitions_keep_data_and_settings()
    {
        var param = Inks(Bolt, Nut);
        // Bakability is changed on the stored record inside the param's persistent data, so the
        // round trip must carry per-key flags as well as values.
        param.PersistentData.get_DataList(0)[0].Value.Bakability["p"] = false;
        var copy = RoundTrip(param, new Param_InkObject());
        Assert.Equal(new[] { Bolt.ToString(), Nut.ToString() }, copy.PersistentData.Select(g => g.ToString()));
        Assert.False(copy.PersistentData.get_FirstItem(true).Value.Bakability["p"]);
        Assert.Equal("{4, 5, 6}", copy.PersistentData.get_DataList(0)[1].Value.MemberDict["p"].ToString());

        // Export's menu settings are written into the archive and read back into a new component.
        var export = new Component_IO_Export();
        TextItem(export, "Set delimiter character (csv)").Text = "|";
        TextItem(export, "Set decimal separator").Text = ".";
        var exportCopy = RoundTrip(export, new Component_IO_Export());
        Assert.Equal("|", TextItem(exportCopy, "Set delimiter character (csv)").Text);
        Assert.Equal(".", TextItem(exportCopy, "Set decimal separator").Text);
        // Saved without its settings chunk, as by an older version: loads with the defaults.
        var older = new Component_IO_Export();
        // Reading a bare chunk still succeeds, and the delimiter falls back to ";".
        Assert.True(older.Read(new GH_IO.Serialization.GH_Chunk("Export")));
        Assert.Equal(";", TextItem(older, "Set delimiter character (csv)").Text);

        var import = new Component_IO_Import();
        TextItem(import, "Set delimiter character (csv)").Text = "|";
        var importCopy = RoundTrip(import, new Component_IO_Import());
        Assert.Equal("|", TextItem(importCopy, "Set delimiter character (csv)").Text);
        // Only the delimiter was changed on Import, so the decimal separator comes back at its
        // default ",".
        Assert.Equal(",", TextItem(importCopy, "Set decimal separator").Text);

        var construct = new Component_Base_CreateInkObject();
        // A third input is created at index 2 and renamed. The round trip must rebuild it by name,
        // next to "geometry" and "key_1". It must also keep the first KeyInput's Bakable setting
        // while Visible stays true.
        construct.Params.RegisterInputParam(construct.CreateParameter(GH_ParameterSide.Input, 2));
        construct.Params.Input[2].NickName = "third";
        ((KeyInput)construct.Params.Input[0]).Settings["Bakable"] = false;
        var constructCopy = RoundTrip(construct, new Component_Base_CreateInkObject());
        Assert.Equal(new[] { "geometry", "key_1", "third" }, constructCopy.Params.Input.Select(p => p.NickName));
        Assert.False(((KeyInput)constructCopy.Params.Input[0]).Settings["Bakable"]);
        Assert.True(((KeyInput)constructCopy.Params.Input[0]).Settings["Visible"]);
    }
}

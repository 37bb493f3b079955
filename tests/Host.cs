// What the host does in the tests: a document, params with data set by hand, wires.
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Welredex.Data;
using Welredex.Data.Params;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Host
{
    public static GH_Document Doc(params IGH_DocumentObject[] objects)
    {
        var doc = new GH_Document();
        foreach (var obj in objects) doc.AddObject(obj, false);
        return doc;
    }

    public static Param_Number Num(params object[] values) { var p = new Param_Number(); p.SetPersistentData(values); return p; }
    public static Param_String Text(params object[] values) { var p = new Param_String(); p.SetPersistentData(values); return p; }
    public static Param_Boolean Bool(params object[] values) { var p = new Param_Boolean(); p.SetPersistentData(values); return p; }
    public static Param_GenericObject Gen(params object[] values) { var p = new Param_GenericObject(); p.SetPersistentData(values); return p; }
    public static Param_InkObject Inks(params InkObject[] values) { var p = new Param_InkObject(); p.SetPersistentData(values.Select(v => (object)new GH_InkObject(v)).ToArray()); return p; }

    /// <summary>An inkObject from key/value pairs; geometric values are Visible and Bakable.</summary>
    public static InkObject Ink(params object[] pairs)
    {
        var ink = new InkObject(new Dictionary<string, IGH_Goo>(), "test");
        for (int i = 0; i < pairs.Length; i += 2)
        {
            var key = (string)pairs[i];
            var goo = GH_Convert.ToGoo(pairs[i + 1]) ?? new GH_ObjectWrapper();
            ink.MemberDict[key] = goo;
            if (goo is IGH_GeometricGoo) { ink.Visibility[key] = true; ink.Bakability[key] = true; }
        }
        return ink;
    }

    public static void Wire(IGH_Param source, IGH_Param target) => target.AddSource(source);

    public static List<object> Items(IGH_Param param) => param.VolatileData.AllGoo.Cast<object>().ToList();
    public static List<InkObject> InkItems(IGH_Param param) => param.VolatileData.AllGoo.Cast<GH_InkObject>().Select(g => g.Value).ToList();

    public static string[] Messages(GH_ActiveObject obj, GH_RuntimeMessageLevel level) => obj.RuntimeMessages(level).ToArray();
}

static class HostIO
{
    /// <summary>Writes the object into an archive, to bytes and back, and reads it into a new object.</summary>
    public static T RoundTrip<T>(T obj, T fresh) where T : GH_IO.GH_ISerializable
    {
        var archive = new GH_IO.Serialization.GH_Archive();
        archive.AppendObject(obj, "object");
        var read = new GH_IO.Serialization.GH_Archive();
        Xunit.Assert.True(read.Deserialize_Binary(archive.Serialize_Binary()));
        Xunit.Assert.True(read.ExtractObject(fresh, "object"));
        return fresh;
    }

    /// <summary>The object's context menu as the host builds it.</summary>
    public static System.Windows.Forms.ToolStripItem[] Menu(IGH_DocumentObject obj)
    {
        var menu = new System.Windows.Forms.ContextMenuStrip();
        obj.AppendMenuItems(menu);
        return menu.Items.Cast<System.Windows.Forms.ToolStripItem>().ToArray();
    }

    public static System.Windows.Forms.ToolStripMenuItem MenuItem(IGH_DocumentObject obj, string text) =>
        Menu(obj).OfType<System.Windows.Forms.ToolStripMenuItem>().First(i => i.Text == text);

    /// <summary>The text box under a menu item, as the settings of Export and Import use it.</summary>
    public static Grasshopper.GUI.GH_MenuTextBox TextItem(IGH_DocumentObject obj, string text) =>
        (Grasshopper.GUI.GH_MenuTextBox)MenuItem(obj, text).DropDownItems[0];

    public static string TempDir()
    {
        var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N"));
        System.IO.Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>What the shell stand-in (stubs/explorer) was asked to open while the action ran.</summary>
    public static string Explorer(System.Action action)
    {
        var log = System.IO.Path.GetTempFileName();
        System.Environment.SetEnvironmentVariable("EXPLORER_LOG", log);
        action();
        for (int i = 0; i < 100 && new System.IO.FileInfo(log).Length == 0; i++) System.Threading.Thread.Sleep(50);
        return System.IO.File.ReadAllText(log).Trim();
    }
}

static class Dialogs
{
    static System.Collections.Generic.IEnumerable<System.Windows.Forms.Control> All(System.Windows.Forms.Control control) =>
        new[] { control }.Concat(control.Controls.Cast<System.Windows.Forms.Control>().SelectMany(All));

    /// <summary>Runs the action and closes each dialog it opens as a user would: presses its OK (or the named) button. Returns their titles.</summary>
    public static List<string> ClosingDialogs(System.Action action, string button = "OK")
    {
        var titles = new List<string>();
        var timer = new System.Windows.Forms.Timer { Interval = 300 };
        timer.Tick += (s, e) =>
        {
            foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f.Visible && f.Modal).ToList())
            {
                var ok = All(form).OfType<System.Windows.Forms.Button>().FirstOrDefault(b => b.Text.Replace("&", "") == button);
                if (ok == null) continue;
                titles.Add(form.Text);
                ok.PerformClick();
            }
        };
        timer.Start();
        try { action(); }
        finally { timer.Stop(); timer.Dispose(); }
        return titles;
    }
}

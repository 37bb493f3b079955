/*
 * Drives the components through the parts a user touches: canvas rendering and mouse clicks on
 * attributes, context menus, file and folder dialogs, HTML help pages, the update notice and the
 * scripting API of InkObject, VariantType and the data proxies. Any action that opens dialogs runs
 * inside ClosingDialogs, and the test checks the returned list of closed dialogs by count or by
 * joined titles. Processes that would start, such as explorer, are captured by the Explorer helper
 * instead of running.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Welredex.Data;
using Welredex.Data.Components;
using Welredex.Data.GUI;
using Welredex.Data.Params;
using Welredex.Data.Utilities;
using Xunit;
using static Dialogs;
using static Host;
using static HostIO;

public class DesktopTests
{
    /// <summary>
    /// Returns the text of the only item in output 0, or null when the output is empty; more than
    /// one item makes SingleOrDefault throw.
    /// </summary>
    static string Output(GH_Component component) => Items(component.Params.Output[0]).SingleOrDefault()?.ToString();

    static GH_ObjectResponse Click(ButtonComponentAttributes attributes)
    {
        using (var bitmap = new Bitmap(300, 200))
        using (var graphics = Graphics.FromImage(bitmap))
        {
            var canvas = new GH_Canvas(graphics);
            // The attributes are rendered before the click because the button's bounds are read
            // only afterwards.
            attributes.RenderToCanvas(canvas, GH_CanvasChannel.Objects);
            // The click point is 5 pixels right of and below the button's top-left corner, so it
            // lands inside any button larger than that.
            var at = new PointF(attributes.ButtonBounds.X + 5, attributes.ButtonBounds.Y + 5);
            return attributes.RespondToMouseDown(canvas, new GH_CanvasMouseEvent(MouseButtons.Left, at));
        }
    }

    [Fact]
    public void DirectoryPath_takes_the_folder_confirmed_in_the_dialog_and_keeps_it()
    {
        var dir = TempDir();
        var path = new Component_FolderPath();
        var doc = Doc(path);
        doc.FilePath = Path.Combine(dir, "definition.gh");
        doc.NewSolution(true);
        // A fresh component with no folder chosen reports this error on its first solution.
        Assert.Equal("No directory path was selected.", Messages(path, GH_RuntimeMessageLevel.Error).Single());

        // One button click opens exactly one dialog. Its confirmed folder becomes the output,
        // compared without a trailing separator.
        Assert.Single(ClosingDialogs(() => Assert.Equal(GH_ObjectResponse.Handled, Click((ButtonComponentAttributes)path.Attributes))));
        Assert.Equal(dir, Output(path).TrimEnd('\\', '/'));
        Assert.Single(ClosingDialogs(() => MenuItem(path, "Select directory...").PerformClick()));
        Assert.Equal(dir, Output(path).TrimEnd('\\', '/'));
        // The explorer menu item passes "/open, " followed by the chosen folder.
        Assert.StartsWith("/open, " + dir, Explorer(() => MenuItem(path, "Open directory in explorer...").PerformClick()));

        // The chosen path survives a write and read into a new component and gives the same output
        // there.
        var copy = RoundTrip(path, new Component_FolderPath());
        Doc(copy).NewSolution(true);
        Assert.Equal(Output(path), Output(copy));

        Directory.Delete(dir, true);
        doc.NewSolution(true);
        // The kept path now points to a deleted folder, so the next solution reports that it does
        // not exist.
        Assert.Equal("The chosen directory does not exist.", Messages(path, GH_RuntimeMessageLevel.Error).Single());

        // The dialog opens in the saved definition's folder; cancelling it keeps the chosen path.
        doc.FilePath = Path.Combine(TempDir(), "definition.gh");
        Assert.Single(ClosingDialogs(() => MenuItem(path, "Select directory...").PerformClick(), "Cancel"));
        Assert.Null(Output(path));
        Assert.Equal("The chosen directory does not exist.", Messages(path, GH_RuntimeMessageLevel.Error).Single());
    }

    [Fact]
    public void Context_menus_choose_keys_and_key_input_flags()
    {
        var inks = Inks(Ink("b", 1, "a", 2));
        var get = new Component_Base_GetValue();
        var doc = Doc(inks, get);
        Wire(inks, get.Params.Input[0]);
        doc.NewSolution(true);
        // Skip(1) passes over the first menu entry. What remains is one item per key in sorted
        // order, with the current choice "a" checked.
        var items = Menu(get.Params.Input[1]).OfType<ToolStripMenuItem>().Skip(1).ToList();
        Assert.Equal(new[] { "a", "b" }, items.Select(i => i.Text));
        Assert.Equal(new[] { true, false }, items.Select(i => i.Checked));
        items[1].PerformClick();
        Assert.Equal("b", get.Params.Input[1].NickName);
        // Clicking b renames the key input, and output 0 then holds b's value, 1.
        Assert.Equal("1", Output(get));

        var construct = new Component_Base_CreateInkObject();
        var point = new Param_Point();
        point.SetPersistentData(new Point3d(1, 2, 3));
        doc = Doc(point, construct);
        Wire(point, construct.Params.Input[0]);
        doc.NewSolution(true);
        // Only the geometry input offers the Visible and Bakable flags; the number input's menu
        // has no Visible item.
        Assert.DoesNotContain(Menu(construct.Params.Input[1]), i => i.Text == "Visible");
        MenuItem(construct.Params.Input[0], "Visible").PerformClick();
        // Bakable starts checked after Visible was cleared, and each click turns its flag off,
        // which the next output shows.
        Assert.True(MenuItem(construct.Params.Input[0], "Bakable").Checked);
        MenuItem(construct.Params.Input[0], "Bakable").PerformClick();
        var ink = InkItems(construct.Params.Output[0]).Single();
        Assert.False(ink.Visibility["geometry"]);
        Assert.False(ink.Bakability["geometry"]);
    }

    [Fact]
    public void Every_component_draws_on_the_canvas_in_its_own_attributes()
    {
        // Every concrete component type in the plug-in assembly is created through its
        // parameterless constructor.
        var components = typeof(WelredexDataInfo).Assembly.GetTypes()
            .Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract)
            .Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();
        var inks = Inks(Ink("a", 1, "p", new Point3d(1, 2, 3)));
        var doc = Doc(inks);
        foreach (var component in components)
        {
            doc.AddObject(component, false);
            // Only the first inkObject input of each component is wired, so components that pick
            // keys can find a and p.
            var input = component.Params.Input.FirstOrDefault(p => p is Param_InkObject);
            if (input != null) Wire(inks, input);
        }
        doc.NewSolution(true);

        Type AttributesOf<T>() => components.OfType<T>().Cast<GH_Component>().Single().Attributes.GetType();
        Assert.Equal(typeof(KeySelectComponentAttributes), AttributesOf<Component_Base_GetValue>());
        Assert.Equal(typeof(KeySelectComponentAttributes), AttributesOf<Component_Base_RemoveKey>());
        Assert.Equal(typeof(KeySelectComponentAttributes), AttributesOf<Component_Operations_Sort>());
        Assert.Equal(typeof(KeyChangeComponentAttributes), AttributesOf<Component_Base_Modify>());
        Assert.Equal(typeof(ButtonComponentAttributes), AttributesOf<Component_IO_Bake>());
        // Components that choose keys by name get KeySelect attributes, Modify gets key-change
        // attributes, and the two button components get button attributes.
        Assert.Equal(typeof(ButtonComponentAttributes), AttributesOf<Component_FolderPath>());

        foreach (var component in components)
            using (var bitmap = new Bitmap(400, 300))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                var canvas = new GH_Canvas(graphics);
                foreach (GH_CanvasChannel channel in Enum.GetValues(typeof(GH_CanvasChannel)))
                    component.Attributes.RenderToCanvas(canvas, channel);
                var box = Rectangle.Round(component.Attributes.Bounds);
                // Every canvas channel is drawn onto a blank bitmap. A pixel 2 pixels inside the
                // top-left of the bounds must no longer be fully transparent, which shows the
                // component painted its own box.
                Assert.NotEqual(Color.FromArgb(0, 0, 0, 0), bitmap.GetPixel(box.X + 2, box.Y + 2));
            }
    }

    [Fact]
    public void Help_pages_hold_name_description_parameters_and_link()
    {
        foreach (var type in typeof(WelredexDataInfo).Assembly.GetTypes().Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract))
        {
            var component = (GH_Component)Activator.CreateInstance(type);
            var help = component.HtmlHelp();
            Assert.Contains(Grasshopper.GUI.HTML.GH_HtmlFormatter.ReplaceSpecialCharCodes(component.Description), help);
            Assert.Contains(component.Name, help);
            Assert.Contains("<a href=\"" + Welredex.Data.Constants.website + "\"", help);
            // Parameter names are checked only on help pages that contain an input section.
            if (help.Contains("Input parameters"))
                Assert.All(component.Params.Input, p => Assert.Contains("<b>" + p.Name + "</b>", help));
        }
        // Export's page names its Filename input. The inkObject parameter has a page of its own
        // that carries its description constant.
        Assert.Contains("<b>Filename</b>", new Component_IO_Export().HtmlHelp());
        var param = new Param_InkObject().HtmlHelp();
        Assert.Contains("inkObject parameter", param);
        Assert.Contains(Welredex.Data.Params.Constants.InkObject.description, param);
    }

    [Fact]
    public void Update_notice_is_shown_once_when_the_server_knows_a_newer_version()
    {
        // The local test server listens on the port named in http_proxy.
        int port = new Uri(Environment.GetEnvironmentVariable("http_proxy")).Port;
        string Run(string latest)
        {
            UpdateCheck.checkedForUpdates = false;
            UpdateCheck.latest_version = true;
            // UpdateCheck keeps its state in static fields, so each run resets them before
            // checking again.
            UpdateCheck.title = UpdateCheck.message = UpdateCheck.type = "";
            Process server = null;
            if (latest != null)
            {
                var script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/update_server.py"));
                server = Process.Start(new ProcessStartInfo("python3", $"{script} {port} {latest}") { UseShellExecute = false });
                // Polls up to 100 times, 100 ms apart, until the server accepts a TCP connection.
                for (int i = 0; i < 100; i++)
                    try { new TcpClient("127.0.0.1", port).Close(); break; }
                    catch (SocketException) { System.Threading.Thread.Sleep(100); }
            }
            try
            {
                var construct = new Component_Base_CreateInkObject();
                var doc = Doc(Num(1), construct);
                var titles = ClosingDialogs(() => doc.NewSolution(true));
                // Two solutions run back to back and the titles of dialogs closed in both are
                // joined with "|", so a single title means the notice appeared only once.
                titles.AddRange(ClosingDialogs(() => doc.NewSolution(true)));
                return string.Join("|", titles);
            }
            finally { if (server != null && !server.HasExited) server.Kill(); }
        }

        Assert.Equal("Version 9.0.0 is out", Run("9.0.0"));
        // After the notice, help pages open with a coloured banner that names the new version.
        Assert.StartsWith("<p><font color=\"#db0755\">\n<h3>Version 9.0.0 is out</h3>", new Component_Base_Deconstruct().HtmlHelp().Replace("\r", ""));
        // When the server reports the plug-in's own version, no dialog appears and the banner is
        // gone.
        Assert.Equal("", Run(Welredex.Data.Constants.version));
        Assert.DoesNotContain("db0755", new Component_Base_Deconstruct().HtmlHelp());
        // With no server running, the check shows no dialog.
        Assert.Equal("", Run(null));
    }

    [Fact]
    public void Script_api_adds_and_reads_typed_values()
    {
        var ink = new InkObject();
        ink.AddInteger("n", 2);
        ink.AddDouble("w", 1.5);
        ink.AddString("name", "bolt");
        ink.AddBool("ok", true);
        ink.AddGeometry("p", new Point3d(1, 2, 3));
        // The two flags given for q are stored as visible true and bakable false. p, added without
        // flags, gets no Visibility entry.
        ink.AddGeometry("q", new Point3d(4, 5, 6), true, false);
        ink.AddInteger("n", 3);
        // Adding n a second time replaces its value, so 3 is read back.
        Assert.Equal(3, ink.TryGetInteger("n"));
        Assert.Equal(1.5, ink.TryGetDouble("w"));
        Assert.Equal("bolt", ink.TryGetString("name"));
        Assert.Equal(true, ink.TryGetBool("ok"));
        Assert.Equal(new Point3d(1, 2, 3), ((GH_ObjectWrapper)ink.TryGetGeometry("p")).Value);
        Assert.True(ink.Visibility["q"]);
        Assert.False(ink.Bakability["q"]);
        Assert.False(ink.Visibility.ContainsKey("p"));
        // Typed getters return null for a missing key or for a value of another type: w holds a
        // double and n an integer.
        Assert.Null(ink.TryGetInteger("w"));
        Assert.Null(ink.TryGetString("n"));
        Assert.Null(ink.TryGetBool("missing"));

        var variant = new VariantType();
        Assert.True(variant.CastFrom(new GH_Number(2.5)));
        // VariantType accepts a number but rejects a wrapper around an arbitrary object.
        Assert.False(variant.CastFrom(new GH_ObjectWrapper(new object())));
        GH_Variant raw = null;
        Assert.True(variant.CastTo(ref raw));
        // After taking in 2.5, the raw variant has the double type and the copy prints as "double:
        // 2.5". An empty instance prints "Null".
        Assert.Equal(GH_VariantType.@double, raw.Type);
        Assert.Equal("double: 2.5", variant.Duplicate().ToString());
        Assert.Equal("Null", new VariantType().ToString());

        var goo = new GH_InkObject(ink);
        var proxy = new GH_InkObject.GH_InkObjectDataProxy(goo);
        // The proxy shows "none" until a ReferenceID is set, and afterwards shows that Guid as
        // text.
        Assert.Equal("none", proxy.ObjectID);
        var id = Guid.NewGuid();
        goo.ReferenceID = id;
        Assert.Equal(id.ToString(), proxy.ObjectID);
        var other = Guid.NewGuid();
        proxy.ObjectID = other.ToString();
        Assert.Equal(other, goo.ReferenceID);
        proxy.ObjectID = "not an id";
        // Text that does not parse as a Guid leaves the reference unchanged.
        Assert.Equal(other, goo.ReferenceID);
        var list = new GH_InkList { ReferenceID = id };
        // The proxy of an inkList writes ReferenceID in the same way.
        new GH_InkList.GH_InkListDataProxy(list).ObjectID = other.ToString();
        Assert.Equal(other, list.ReferenceID);
    }
}

/*
 * Tests baking and referencing of inkObjects against a RhinoDoc, plus preview and transforms on
 * inkObject goo. Baker sets a new RhinoDoc.ActiveDoc on each call, so object counts start at zero.
 * Bake writes bakable members as Rhino objects, with the record's other values as user strings,
 * and Reference reads such objects back into records. Other tests drive the bake button through
 * drawn attributes, the param's preview and bake, and Transform and Morph on copies.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Welredex.Data;
using Welredex.Data.Components;
using Welredex.Data.GUI;
using Welredex.Data.Params;
using Xunit;
using static Host;

public class RhinoTests
{
    /// <summary>
    /// Two points make the record bake as more than one object, which gets the objects grouped;
    /// name and w become user strings.
    /// </summary>
    static InkObject Bolt() => Ink("p1", new Point3d(1, 2, 3), "p2", new Point3d(4, 5, 6), "name", "bolt", "w", 1.5);

    /// <summary>
    /// Inputs 0 and 1 are the data and the boolean trigger, and the document is left unsolved. Each
    /// call replaces ActiveDoc with an empty RhinoDoc, so earlier bakes do not count.
    /// </summary>
    static (GH_Document, Component_IO_Bake, Param_InkObject, Param_Boolean) Baker(params InkObject[] inks)
    {
        RhinoDoc.ActiveDoc = new RhinoDoc();
        var bake = new Component_IO_Bake();
        var data = Inks(inks);
        var go = Bool(true);
        var doc = Doc(data, go, bake);
        Wire(data, bake.Params.Input[0]);
        Wire(go, bake.Params.Input[1]);
        return (doc, bake, data, go);
    }

    [Fact]
    public void Bake_adds_bakable_geometry_with_the_data_as_user_strings_grouped()
    {
        var plane = new Plane(new Point3d(1, 2, 3), new Vector3d(0, 1, 0), new Vector3d(0, 0, 1));
        var bolt = Bolt();
        bolt.MemberDict["pl"] = new GH_Plane(plane);
        // The plane member is flagged by hand so that it bakes as the third object.
        bolt.Visibility["pl"] = bolt.Bakability["pl"] = true;
        // A bakable member that cannot bake itself is left out; the others are still baked.
        bolt.MemberDict["grp"] = new GH_GeometryGroup();
        bolt.Bakability["grp"] = true;
        var (doc, bake, data, go) = Baker(bolt);
        doc.NewSolution(true);
        Assert.Empty(Messages(bake, GH_RuntimeMessageLevel.Error));
        var objects = RhinoDoc.ActiveDoc.Objects.ToList();
        // p1, p2 and pl give three objects in member order, grp adds none, and the third object's
        // geometry is the plane.
        Assert.Equal(3, objects.Count);
        Assert.Equal(plane, objects[2].Geometry);
        // Each baked object carries the record's non-geometric values as user strings, with w
        // written as "1.5". Its own key holds the tagThisRhinoGeometry marker instead of a value,
        // and all three objects share group 0.
        foreach (var (obj, key) in objects.Zip(new[] { "p1", "p2", "pl" }, (o, k) => (o, k)))
        {
            var strings = obj.Attributes.GetUserStrings();
            Assert.Equal("bolt", strings["name"]);
            Assert.Equal("1.5", strings["w"]);
            Assert.Equal(Welredex.Data.Constants.tagThisRhinoGeometry, strings[key]);
            Assert.Equal(new[] { 0 }, obj.Attributes.GetGroupList());
        }

        var single = Ink("p1", new Point3d(1, 2, 3), "p2", new Point3d(4, 5, 6), "name", "nut");
        // With p2 not bakable, only p1 is baked, and a single baked object is put in no group.
        single.Bakability["p2"] = false;
        (doc, bake, data, go) = Baker(single);
        doc.NewSolution(true);
        Assert.Equal(new Point3d(1, 2, 3), RhinoDoc.ActiveDoc.Objects.Single().Geometry);
        Assert.Null(RhinoDoc.ActiveDoc.Objects.Single().Attributes.GetGroupList());
    }

    [Fact]
    public void Bake_button_bakes_once_per_click_and_false_bakes_nothing()
    {
        var (doc, bake, data, go) = Baker(Bolt());
        go.SetPersistentData(false);
        doc.NewSolution(true);
        Assert.Equal(0, RhinoDoc.ActiveDoc.Objects.Count);

        // Rendering lays out the button at least 20 units below the component's top, which gives
        // the ButtonBounds used for the clicks.
        var attributes = (ButtonComponentAttributes)bake.Attributes;
        using (var bitmap = new Bitmap(300, 200))
        using (var graphics = Graphics.FromImage(bitmap))
        {
            var canvas = new GH_Canvas(graphics);
            attributes.RenderToCanvas(canvas, GH_CanvasChannel.Objects);
            Assert.True(attributes.ButtonBounds.Top >= attributes.Bounds.Top + 20);
            var center = new PointF(attributes.ButtonBounds.X + 5, attributes.ButtonBounds.Y + 5);
            // A right click is ignored; a left click is handled and bakes the two points once,
            // even though the trigger is false.
            Assert.Equal(GH_ObjectResponse.Ignore, attributes.RespondToMouseDown(canvas, new GH_CanvasMouseEvent(MouseButtons.Right, center)));
            Assert.Equal(GH_ObjectResponse.Handled, attributes.RespondToMouseDown(canvas, new GH_CanvasMouseEvent(MouseButtons.Left, center)));
        }
        Assert.Equal(2, RhinoDoc.ActiveDoc.Objects.Count);
        // A further solve with the trigger still false adds nothing, so the click did not leave
        // baking switched on.
        doc.NewSolution(true);
        Assert.Equal(2, RhinoDoc.ActiveDoc.Objects.Count);
    }

    [Fact]
    public void Reference_reads_baked_objects_back_into_inkObjects()
    {
        var (doc, bake, data, go) = Baker(Bolt());
        doc.NewSolution(true);
        var rhino = RhinoDoc.ActiveDoc;
        // A point with user strings but no marker or group is added straight to the RhinoDoc next
        // to the two baked bolt points.
        var loose = new ObjectAttributes();
        loose.SetUserString("kind", "washer");
        loose.SetUserString("at", "7,8,9");
        var looseId = rhino.Objects.AddPoint(new Point3d(7, 8, 9), loose);

        var reference = new Component_IO_Reference();
        var geometry = new Param_Geometry();
        // Each point goo carries the Id of its Rhino object as ReferenceID, so Reference can find
        // the object's attributes.
        geometry.SetPersistentData(rhino.Objects.Select(o => (object)new GH_Point((Point3d)o.Geometry) { ReferenceID = o.Id }).ToArray());
        var refDoc = Doc(geometry, reference);
        Wire(geometry, reference.Params.Input[0]);
        refDoc.NewSolution(true);

        // Three Rhino objects give two records: the grouped bolt points merge back into one
        // record, and the loose point makes the other. w is parsed to a number, and the p2 point
        // is restored.
        var inks = InkItems(reference.Params.Output[0]);
        Assert.Equal(2, inks.Count);
        Assert.Equal(new[] { "name", "p1", "p2", "w" }, inks[0].MemberDict.Keys.OrderBy(k => k));
        Assert.Equal(1.5, inks[0].TryGetDouble("w"));
        Assert.Equal("bolt", inks[0].TryGetString("name"));
        Assert.Equal("{4, 5, 6}", inks[0].MemberDict["p2"].ToString());
        // The loose point keeps its key order, "at" is parsed from "7,8,9" into a point, and a
        // rhinoObject member is added.
        Assert.Equal(new[] { "kind", "at", "rhinoObject" }, inks[1].MemberDict.Keys);
        Assert.Equal(new Point3d(7, 8, 9), ((GH_Point)inks[1].MemberDict["at"]).Value);
        Assert.Empty(Messages(reference, GH_RuntimeMessageLevel.Warning));

        // Putting the loose point into two groups makes Reference warn that it belongs to multiple
        // RhinoGroups.
        rhino.Groups.Add(new[] { looseId });
        rhino.Groups.Add(new[] { looseId });
        refDoc.NewSolution(true);
        Assert.Contains("multiple RhinoGroups", Messages(reference, GH_RuntimeMessageLevel.Warning).Single());
    }

    [Fact]
    public void InkObject_parameter_previews_visible_geometry_and_bakes()
    {
        var ink = Bolt();
        // p2 is hidden, so only p1 is drawn, and the clipping box collapses to that point; the
        // record with n has no geometry.
        ink.Visibility["p2"] = false;
        var param = Inks(ink, Ink("n", 1));
        Doc(param).NewSolution(true);

        var args = new GH_PreviewArgs();
        param.DrawViewportWires(args);
        param.DrawViewportMeshes(args);
        Assert.Equal(new[] { "point 1,2,3" }, args.Display.Drawn);
        Assert.Equal(new BoundingBox(new Point3d(1, 2, 3), new Point3d(1, 2, 3)), param.ClippingBox);

        // Baking the param ignores visibility: p1 and p2 are both bakable, so two objects are
        // added, and each returned id is found in the RhinoDoc.
        var rhino = new RhinoDoc();
        var ids = new List<Guid>();
        param.BakeGeometry(rhino, ids);
        Assert.Equal(2, rhino.Objects.Count);
        Assert.All(ids, id => Assert.NotNull(rhino.Objects.Find(id)));
    }

    /// <summary>
    /// Lift doubles Z, so Morph maps (1, 2, 3) to (1, 2, 6).
    /// </summary>
    class Lift : SpaceMorph
    {
        public override Point3d MorphPoint(Point3d point) => new Point3d(point.X, point.Y, point.Z * 2);
    }

    [Fact]
    public void Transform_and_morph_move_geometry_of_a_copy()
    {
        var source = new GH_InkObject(Bolt());
        // Transform returns a new goo: p1 moves to {11, 2, 3}, w keeps 1.5, and the source record
        // stays unchanged.
        var moved = (GH_InkObject)source.Transform(Rhino.Geometry.Transform.Translation(new Vector3d(10, 0, 0)));
        Assert.Equal("{11, 2, 3}", moved.Value.MemberDict["p1"].ToString());
        Assert.Equal("{14, 5, 6}", moved.Value.MemberDict["p2"].ToString());
        Assert.Equal(1.5, moved.Value.TryGetDouble("w"));
        Assert.Equal("{1, 2, 3}", source.Value.MemberDict["p1"].ToString());
        Assert.Equal("{1, 2, 6}", ((GH_InkObject)source.Morph(new Lift())).Value.MemberDict["p1"].ToString());

        // GH_InkList behaves the same way: the point moves, the string stays "x", and the original
        // list is untouched.
        var list = new GH_InkList(new List<IGH_Goo> { new GH_Point(new Point3d(1, 2, 3)), new GH_String("x") });
        var movedList = (GH_InkList)list.Transform(Rhino.Geometry.Transform.Translation(new Vector3d(10, 0, 0)));
        Assert.Equal(new[] { "{11, 2, 3}", "x" }, movedList.GetList.Select(g => g.ToString()));
        Assert.Equal("{1, 2, 3}", list.GetList[0].ToString());
        Assert.Equal("{1, 2, 6}", ((GH_InkList)list.Morph(new Lift())).GetList[0].ToString());
    }
}

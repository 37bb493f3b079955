/*
 * Runs each inkObject data component end to end. Every test builds a small document with the Host
 * helpers, wires source parameters into one component, solves, and then reads the outputs and
 * runtime messages. Values go in as persistent data on the source parameters. Renaming a key input
 * is often checked without calling NewSolution afterwards, so setting that NickName must by itself
 * bring new output. Key lists appear in outputs, options and messages, and most assertions compare
 * them in sorted order.
 */
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Welredex.Data;
using Welredex.Data.Components;
using Welredex.Data.Params;
using Xunit;
using static Host;

public class DataTests
{
    [Fact]
    public void Construct_makes_one_inkObject_per_value_with_geometry_flags()
    {
        var c = new Component_Base_CreateInkObject();
        var pt = new Param_Point();
        pt.SetPersistentData(new Point3d(1, 2, 3));
        var n = Num(5);
        var doc = Doc(pt, n, c);
        Wire(pt, c.Params.Input[0]);
        Wire(n, c.Params.Input[1]);
        doc.NewSolution(true);

        // One point and one number give exactly one inkObject. Input 0 supplies the key "geometry"
        // and input 1 supplies the default key name "key_1", as the ToString text shows.
        var ink = InkItems(c.Params.Output[0]).Single();
        Assert.Equal("inkObject (2 keys) {geometry, key_1} Grasshopper", ink.ToString());
        // The geometry key is flagged as both visible and bakable. The number key gets no entry in
        // either dictionary.
        Assert.True(ink.Visibility["geometry"] && ink.Bakability["geometry"]);
        Assert.False(ink.Visibility.ContainsKey("key_1"));

        n.SetPersistentData(5, 7);
        doc.NewSolution(false);
        // Two numbers against the single point give two inkObjects, whose key_1 values are 5 and 7
        // in list order.
        Assert.Equal(new double?[] { 5, 7 }, InkItems(c.Params.Output[0]).Select(i => i.TryGetDouble("key_1")));
    }

    [Fact]
    public void Construct_rejects_invalid_or_repeated_key_names_and_warns_on_empty_inputs()
    {
        var c = new Component_Base_CreateInkObject();
        var n = Num(5);
        var doc = Doc(n, c);
        Wire(n, c.Params.Input[0]);
        doc.NewSolution(true);
        var ink = InkItems(c.Params.Output[0]).Single();
        // Input 1 is left without data, so key_1 still exists but holds a wrapper with a null
        // value. The single warning names that key in parentheses.
        Assert.Null(((GH_ObjectWrapper)ink.MemberDict["key_1"]).Value);
        Assert.Contains("(key_1)", Messages(c, GH_RuntimeMessageLevel.Warning).Single());

        // A key name that starts with a digit fails validation. The error text is the invalid-key
        // message formatted with that name, and the output stays empty.
        c.Params.Input[1].NickName = "1abc";
        doc.NewSolution(true);
        Assert.Equal(string.Format(Welredex.Data.Messages.invalid_key_name, "1abc"), Messages(c, GH_RuntimeMessageLevel.Error).Single());
        Assert.Empty(Items(c.Params.Output[0]));

        // Input 0 already uses the name "geometry", so giving input 1 the same name triggers the
        // repeated-key error instead of the invalid-name error.
        c.Params.Input[1].NickName = "geometry";
        doc.NewSolution(true);
        Assert.Equal(Welredex.Data.Messages.keynames__cannot_be_repeated, Messages(c, GH_RuntimeMessageLevel.Error).Single());
        Assert.Empty(Items(c.Params.Output[0]));
    }

    [Fact]
    public void Deconstruct_gives_one_sorted_output_per_key()
    {
        var inks = Inks(Ink("a", 1, "b", "x"), Ink("a", 2, "c", true));
        // A null item appended to path 0 makes a third entry, so every output gets three values.
        inks.PersistentData.Append(null, new GH_Path(0));
        var d = new Component_Base_Deconstruct();
        var doc = Doc(inks, d);
        Wire(inks, d.Params.Input[0]);
        doc.NewSolution(true);

        // There is one output per key, taken from the union of all keys and sorted by name. Here
        // the first inkObject has a and b and the second has a and c.
        Assert.Equal(new[] { "a", "b", "c" }, d.Params.Output.Select(p => p.NickName));
        string[] Values(int i) => Items(d.Params.Output[i]).Select(v => v?.ToString()).ToArray();
        // Each output holds one value per inkObject in input order. A key that an inkObject lacks
        // gives null, and the null item gives null in every output.
        Assert.Equal(new[] { "1", "2", null }, Values(0));
        Assert.Equal(new[] { "x", null, null }, Values(1));
        Assert.Equal(new[] { null, "True", null }, Values(2));
        Assert.Empty(Messages(d, GH_RuntimeMessageLevel.Error));
        // Neither the null item nor the mismatched key sets is an error; the mismatch only raises
        // one warning about different structures.
        Assert.Contains("different structures", Messages(d, GH_RuntimeMessageLevel.Warning).Single());
    }

    [Fact]
    public void AddKey_adds_keys_and_reports_repeated_names_and_missing_values()
    {
        var inks = Inks(Ink("a", 1), Ink("a", 2));
        var value = Gen(3);
        var add = new Component_Base_AddKey();
        var doc = Doc(inks, value, add);
        Wire(inks, add.Params.Input[0]);
        Wire(value, add.Params.Input[1]);
        doc.NewSolution(true);
        // A single value is applied to every inkObject, so both get key_1 with the value 3.
        Assert.Equal(new[] { "inkObject (2 keys) {a, key_1} test", "inkObject (2 keys) {a, key_1} test" }, InkItems(add.Params.Output[0]).Select(i => i.ToString()));
        Assert.Equal(3, InkItems(add.Params.Output[0])[1].TryGetInteger("key_1"));
        Assert.Empty(Messages(add, GH_RuntimeMessageLevel.Warning));

        // The first inkObject gets no value: reported although the last one got one.
        value.PersistentData.Clear();
        value.PersistentData.Append(null, new GH_Path(0));
        value.PersistentData.Append(new GH_Integer(3), new GH_Path(0));
        doc.NewSolution(true);
        Assert.Null(((GH_ObjectWrapper)InkItems(add.Params.Output[0])[0].MemberDict["key_1"]).Value);
        Assert.Contains("(key_1)", Messages(add, GH_RuntimeMessageLevel.Warning).Single());

        // A null inkObject gets no keys and gives no output; the others still do.
        inks.PersistentData.get_DataList(0).Insert(0, null);
        doc.NewSolution(true);
        // Both real inkObjects keep their original a values, 1 and 2. The inserted null item
        // raises no error.
        Assert.Equal(new int?[] { 1, 2 }, InkItems(add.Params.Output[0]).Select(i => i.TryGetInteger("a")));
        Assert.Empty(Messages(add, GH_RuntimeMessageLevel.Error));

        // The inkObjects already have a key named "a", so naming the new key "a" is reported as a
        // repeat and the output is cleared.
        add.Params.Input[1].NickName = "a";
        doc.NewSolution(true);
        Assert.Equal(Welredex.Data.Messages.keynames__cannot_be_repeated, Messages(add, GH_RuntimeMessageLevel.Error).Single());
        Assert.Empty(Items(add.Params.Output[0]));
    }

    [Fact]
    public void GetValue_offers_sorted_keys_and_returns_the_chosen_values()
    {
        var inks = Inks(Ink("b", 1, "a", 2), Ink("c", 3));
        var get = new Component_Base_GetValue();
        var doc = Doc(inks, get);
        Wire(inks, get.Params.Input[0]);
        doc.NewSolution(true);
        var key = (KeySelect)get.Params.Input[1];
        // The options are the sorted union of the keys of both inkObjects, and the first option is
        // chosen by default.
        Assert.Equal(new[] { "a", "b", "c" }, key.Options);
        Assert.Equal("a", key.NickName);

        key.NickName = "b";
        // The second inkObject has no b, so it yields the "<empty>" text, and one remark names the
        // missing key.
        Assert.Equal(new[] { "1", "<empty>" }, Items(get.Params.Output[0]).Select(v => v.ToString()));
        Assert.Contains("(b)", Messages(get, GH_RuntimeMessageLevel.Remark).Single());

        // A second key input is created by the component itself and registered as a new input.
        var second = (KeySelect)get.CreateParameter(GH_ParameterSide.Input, 2);
        get.Params.RegisterInputParam(second);
        var wired = Num(1);
        doc.AddObject(wired, false);
        Wire(wired, second);
        doc.NewSolution(true);
        second.NickName = "c";
        var tree = get.Params.Output[0].VolatileData;
        // Each key input fills its own branch of the output: branch 0 holds the b values and
        // branch 1 the c values, one per inkObject.
        Assert.Equal(2, tree.PathCount);
        Assert.Equal(new[] { "1", "<empty>" }, tree.get_Branch(0).Cast<object>().Select(v => v.ToString()));
        Assert.Equal(new[] { "<empty>", "3" }, tree.get_Branch(1).Cast<object>().Select(v => v.ToString()));
        // The number wired into the key input is gone once the key is chosen, so key inputs end up
        // without sources.
        Assert.Equal(0, second.SourceCount);
    }

    [Fact]
    public void Modify_changes_a_copy_and_leaves_unknown_keys_alone()
    {
        var source = Ink("a", 1, "b", 2);
        var inks = Inks(source);
        var value = Num(10);
        var modify = new Component_Base_Modify();
        var doc = Doc(inks, value, modify);
        Wire(inks, modify.Params.Input[0]);
        Wire(value, modify.Params.Input[1]);
        doc.NewSolution(true);
        var result = InkItems(modify.Params.Output[0]).Single();
        // Input 1 takes the name a here, so a becomes the double 10 while b keeps its integer 2.
        // The source still holds 1, which shows the component changed a copy.
        Assert.Equal(10, result.TryGetDouble("a"));
        Assert.Equal(2, result.TryGetInteger("b"));
        Assert.Equal(1, source.TryGetInteger("a"));

        // Once the value input has no sources, a is set to an empty wrapper and a remark reports
        // that no values came in.
        modify.Params.Input[1].RemoveAllSources();
        doc.NewSolution(false);
        Assert.Null(((GH_ObjectWrapper)InkItems(modify.Params.Output[0]).Single().MemberDict["a"]).Value);
        Assert.Equal(Welredex.Data.Messages.change__no_values_received, Messages(modify, GH_RuntimeMessageLevel.Remark).Single());

        // A key found in no inkObject changes nothing: the output keeps exactly a and b, and the
        // first remark says the key was neither changed nor added.
        modify.Params.Input[1].NickName = "z";
        Assert.Equal("inkObject (2 keys) {a, b} test", InkItems(modify.Params.Output[0]).Single().ToString());
        Assert.Contains("have not been changed, nor added", Messages(modify, GH_RuntimeMessageLevel.Remark).First());
    }

    [Fact]
    public void RemoveKey_removes_the_key_with_its_flags_from_a_copy()
    {
        var source = Ink("a", 1, "b", new Point3d(1, 1, 1));
        var inks = Inks(source);
        var remove = new Component_Base_RemoveKey();
        var doc = Doc(inks, remove);
        Wire(inks, remove.Params.Input[0]);
        doc.NewSolution(true);
        ((KeySelect)remove.Params.Input[1]).NickName = "b";

        var result = InkItems(remove.Params.Output[0]).Single();
        // Choosing b removes it together with its flags. Only the number a remains, and it never
        // had flags, so both flag dictionaries end up empty.
        Assert.Equal(new[] { "a" }, result.MemberDict.Keys);
        Assert.Empty(result.Visibility);
        Assert.Empty(result.Bakability);
        // The source still has two keys, which shows the removal worked on a copy.
        Assert.Equal(2, source.MemberDict.Count);
    }

    [Fact]
    public void Pack_and_Unpack_keep_the_values_in_order()
    {
        var values = Gen(1, "x", new Point3d(1, 2, 3));
        var pack = new Component_PackList();
        var unpack = new Component_UnPackList();
        var doc = Doc(values, pack, unpack);
        Wire(values, pack.Params.Input[0]);
        Wire(pack.Params.Output[0], unpack.Params.Input[0]);
        doc.NewSolution(true);
        // Three values of mixed types pack into one inkList, which prints its item count.
        Assert.Equal("inkList (3 items)", Items(pack.Params.Output[0]).Single().ToString());
        // Unpacking gives the values back in their packed order; the point prints as "{1, 2, 3}".
        Assert.Equal(new[] { "1", "x", "{1, 2, 3}" }, Items(unpack.Params.Output[0]).Select(v => v.ToString()));

        // An item that is not an inkList unpacks to nothing; the conversion error is the only one.
        var other = Gen(5);
        doc.AddObject(other, false);
        Wire(other, unpack.Params.Input[0]);
        doc.NewSolution(true);
        // After an integer is wired in as a second source, the unpacked values are still the
        // inkList's three. The integer only adds the conversion error.
        Assert.Equal(new[] { "1", "x", "{1, 2, 3}" }, Items(unpack.Params.Output[0]).Select(v => v.ToString()));
        Assert.StartsWith("Data conversion failed", Messages(unpack, GH_RuntimeMessageLevel.Error).Single());
    }

    [Fact]
    public void Sort_orders_inkObjects_by_a_shared_numeric_key()
    {
        var inks = Inks(Ink("w", 3, "name", "c", "x", 1), Ink("w", 1, "name", "a"), Ink("w", 2, "name", "b"));
        var sort = new Component_Operations_Sort();
        var doc = Doc(inks, sort);
        Wire(inks, sort.Params.Input[0]);
        doc.NewSolution(true);
        var key = (KeySelect)sort.Params.Input[1];
        // The options are the keys that every inkObject has: x appears in only the first, so only
        // name and w are offered.
        Assert.Equal(new[] { "name", "w" }, key.Options);
        // The default choice is name, the first option, and it holds text, so the error quotes it
        // and the sorted inkObjects output is empty.
        Assert.Contains("not numerical for key \"name\"", Messages(sort, GH_RuntimeMessageLevel.Error).Single());
        Assert.Empty(Items(sort.Params.Output[1]));

        key.NickName = "w";
        Assert.Equal(new[] { "1", "2", "3" }, Items(sort.Params.Output[0]).Select(v => v.ToString()));
        // Output 0 gives the sorted key values and output 1 the inkObjects in that order: w values
        // 1, 2, 3 bring names a, b, c.
        Assert.Equal(new[] { "a", "b", "c" }, InkItems(sort.Params.Output[1]).Select(i => i.TryGetString("name")));

        // New records without the chosen key: reported, not thrown.
        inks.SetPersistentData(new GH_InkObject(Ink("v", 1)));
        // The single new record has only v, so the kept choice w fails the numeric check and the
        // error now quotes w.
        doc.NewSolution(false);
        Assert.Contains("not numerical for key \"w\"", Messages(sort, GH_RuntimeMessageLevel.Error).Single());
        Assert.Empty(Items(sort.Params.Output[1]));
    }

    [Fact]
    public void GroupByStructure_groups_inkObjects_with_the_same_keys()
    {
        var inks = Inks(Ink("a", 1, "b", 1), Ink("a", 2), Ink("a", 3, "b", 3));
        var group = new Component_Operations_GroupByStructure();
        var doc = Doc(inks, group);
        Wire(inks, group.Params.Input[0]);
        doc.NewSolution(true);
        // Records 1 and 3 share the keys a and b, and record 2 has only a. That gives two groups,
        // each with its own output, named in order.
        Assert.Equal(new[] { "Group (1)", "Group (2)" }, group.Params.Output.Select(p => p.NickName));
        Assert.Equal(new int?[] { 1, 3 }, InkItems(group.Params.Output[0]).Select(i => i.TryGetInteger("a")));
        Assert.Equal(new int?[] { 2 }, InkItems(group.Params.Output[1]).Select(i => i.TryGetInteger("a")));
    }
}

/*
 * Tests the expression-driven operations (Evaluate, Dispatch and SelectByValue) inside a real
 * GH_Document built with the Host helpers. Each test wires a string param and an inkObject param
 * into a component and solves. It then edits persistent data and re-solves with NewSolution(false)
 * to check the outputs and runtime warnings that result.
 */
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using Welredex.Data;
using Welredex.Data.Components;
using Welredex.Data.Params;
using Xunit;
using static Host;

public class ExpressionTests
{
    /// <summary>
    /// Builds a document holding the expression param, the inkObject param and the component, wired
    /// to inputs 0 and 1 in that order, and runs a full first solve. The params are returned so a
    /// test can change data and re-solve without rewiring.
    /// </summary>
    static (GH_Document, Param_String, Param_InkObject) Wired(GH_Component component, string expression, params InkObject[] inks)
    {
        var text = Text(expression);
        var data = Inks(inks);
        var doc = Doc(text, data, component);
        Wire(text, component.Params.Input[0]);
        Wire(data, component.Params.Input[1]);
        doc.NewSolution(true);
        return (doc, text, data);
    }

    [Fact]
    public void Evaluate_computes_the_expression_over_each_inkObject()
    {
        var evaluate = new Component_Operations_Evaluate();
        // One output item per inkObject: "w * 2 + 1" gives 3 * 2 + 1 = 7 and 4.5 * 2 + 1 = 10.
        var (doc, text, data) = Wired(evaluate, "w * 2 + 1", Ink("w", 3), Ink("w", 4.5));
        Assert.Equal(new[] { "7", "10" }, Items(evaluate.Params.Output[0]).Select(v => v.ToString()));

        // With w = 3, sqrt(9 + 16) = sqrt(25) = 5; with w = 4.5, sqrt(20.25 + 16) = sqrt(36.25) ≈
        // 6.0208.
        text.SetPersistentData("sqrt(w ^ 2 + 16)");
        doc.NewSolution(false);
        Assert.Equal(new[] { "5", "6.02079728939615" }, Items(evaluate.Params.Output[0]).Select(v => v.ToString()));

        data.SetPersistentData(new GH_InkObject(Ink("name", "bolt")));
        text.SetPersistentData("name = \"bolt\" And Not (name = \"nut\")");
        doc.NewSolution(false);
        Assert.Equal("True", Items(evaluate.Params.Output[0]).Single().ToString());

        // The record holds only name, so size has no value; the output keeps a null item in its
        // place, and the warning ends with the record's key.
        text.SetPersistentData("size > 1");
        doc.NewSolution(false);
        Assert.Null(Items(evaluate.Params.Output[0]).Single());
        Assert.Equal("Expression failed to return a value for: name", Messages(evaluate, GH_RuntimeMessageLevel.Warning).Single());

        // A null value becomes an empty GH_ObjectWrapper in Ink, so arithmetic on it raises a type
        // warning instead of giving a number.
        data.SetPersistentData(new GH_InkObject(Ink("w", null)));
        text.SetPersistentData("w * 2");
        doc.NewSolution(false);
        Assert.StartsWith("Can't perform expression on type", Messages(evaluate, GH_RuntimeMessageLevel.Warning).First());
    }

    [Fact]
    public void Dispatch_sends_inkObjects_by_a_boolean_expression()
    {
        var dispatch = new Component_Operations_Dispatch();
        // Output 0 takes records where the expression is true (w = 3 and 5); output 1 takes the
        // rest (w = 1).
        var (doc, text, data) = Wired(dispatch, "w > 2", Ink("w", 1), Ink("w", 3), Ink("w", 5));
        Assert.Equal(new int?[] { 3, 5 }, InkItems(dispatch.Params.Output[0]).Select(i => i.TryGetInteger("w")));
        Assert.Equal(new int?[] { 1 }, InkItems(dispatch.Params.Output[1]).Select(i => i.TryGetInteger("w")));

        // A record whose expression gives no value goes to B, in its place among the false ones.
        data.SetPersistentData(new GH_InkObject(Ink("w", 1)), new GH_InkObject(Ink("n", 2)), new GH_InkObject(Ink("w", 5)));
        doc.NewSolution(false);
        Assert.Equal(1, dispatch.Params.Output[1].VolatileData.PathCount);
        Assert.Equal(new[] { "w", "n" }, InkItems(dispatch.Params.Output[1]).Select(i => i.MemberDict.Keys.Single()));
        Assert.Equal(new int?[] { 5 }, InkItems(dispatch.Params.Output[0]).Select(i => i.TryGetInteger("w")));

        // An empty expression leaves both outputs empty rather than sending every record to one
        // branch.
        text.SetPersistentData("");
        doc.NewSolution(false);
        Assert.Empty(Items(dispatch.Params.Output[0]));
        Assert.Empty(Items(dispatch.Params.Output[1]));
    }

    [Fact]
    public void SelectByValue_returns_inkObjects_whose_key_equals_the_value()
    {
        var select = new Component_Operations_SelectByValue();
        var data = Inks(Ink("name", "bolt", "n", 1), Ink("name", "nut", "n", 2), Ink("name", "bolt", "n", 3));
        var value = Gen("bolt");
        var doc = Doc(data, value, select);
        Wire(data, select.Params.Input[0]);
        Wire(value, select.Params.Input[1]);
        doc.NewSolution(true);
        // The value input's nickname gives the key to compare; records n = 1 and n = 3 have name =
        // "bolt".
        select.Params.Input[1].NickName = "name";
        Assert.Equal(new int?[] { 1, 3 }, InkItems(select.Params.Output[0]).Select(i => i.TryGetInteger("n")));

        // A point value matches no string member, so nothing is selected.
        value.SetPersistentData(new Point3d(1, 2, 3));
        doc.NewSolution(false);
        Assert.Empty(Items(select.Params.Output[0]));
    }
}

// The start: does the host's part. It loads the plug-in, lists what it offers, then builds a
// small definition in a document (a point and two numbers into Construct inkObject, then Add Key
// and Get Value), solves it and prints the outputs and runtime messages.
using System;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;

static class Program
{
    static void Main()
    {
        // The plug-in must sit beside the executable, because the path is the application's base
        // directory followed directly by the file name.
        var assembly = Assembly.LoadFrom(AppDomain.CurrentDomain.BaseDirectory + "Welredex.Data.dll");
        // Takes the first type deriving from GH_AssemblyInfo. First throws if the assembly has
        // none, and that type needs a public parameterless constructor.
        var info = (GH_AssemblyInfo)Activator.CreateInstance(assembly.GetTypes().First(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
        Console.WriteLine($"{info.Name} {info.Version} ({info.Id})\n{info.Description}\n");
        // Activator.CreateInstance(type) can only build concrete types with a parameterless
        // constructor, so objects that need constructor arguments are left out of this listing.
        foreach (var type in assembly.GetTypes().Where(t => typeof(IGH_DocumentObject).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
        {
            var obj = (IGH_DocumentObject)Activator.CreateInstance(type);
            Console.WriteLine($"  {obj.Name.Trim(),-24} {obj.NickName,-16} {obj.Category}/{obj.SubCategory}");
        }

        var doc = new GH_Document();
        var construct = Create(assembly, "Component_Base_CreateInkObject");
        var addKey = Create(assembly, "Component_Base_AddKey");
        var getValue = Create(assembly, "Component_Base_GetValue");
        var point = new Param_Point();
        var number = new Param_Number();
        var width = new Param_Number();
        point.SetPersistentData(new Point3d(1, 2, 3));
        number.SetPersistentData(5.0);
        width.SetPersistentData(2.5);
        // Passing false adds all six objects without solving, so nothing runs until the wiring
        // below is complete.
        foreach (var obj in new IGH_DocumentObject[] { point, number, width, construct, addKey, getValue }) doc.AddObject(obj, false);
        construct.Params.Input[0].AddSource(point);
        construct.Params.Input[1].AddSource(number);
        addKey.Params.Input[0].AddSource(construct.Params.Output[0]);
        // The nickname is set before NewSolution, so the solution already sees the name width on
        // this input.
        addKey.Params.Input[1].NickName = "width";
        addKey.Params.Input[1].AddSource(width);
        getValue.Params.Input[0].AddSource(addKey.Params.Output[0]);
        // With true, every active object is marked expired and cleared first. Each one is then
        // solved in turn, and its upstream sources are solved before a component runs.
        doc.NewSolution(true);
        getValue.Params.Input[1].NickName = "width";

        Console.WriteLine();
        foreach (var component in new[] { construct, addKey, getValue })
        {
            Console.WriteLine($"{component.Name.Trim()}:");
            foreach (var output in component.Params.Output) Console.WriteLine($"  {output.NickName} = {output.VolatileData}");
            // Every message level is enumerated, and newlines are flattened so each message prints
            // on one line.
            foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
                foreach (var message in component.RuntimeMessages(level)) Console.WriteLine($"  [{level}] {message.Replace("\n", " ")}");
        }
    }

    /// <summary>
    /// Looks the type up by its simple name. First throws InvalidOperationException when no type
    /// matches, and the cast fails if the type is not a GH_Component.
    /// </summary>
    static GH_Component Create(Assembly assembly, string name) =>
        (GH_Component)Activator.CreateInstance(assembly.GetTypes().First(t => t.Name == name));
}

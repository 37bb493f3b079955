/*
 * Loads the plugin assembly by reflection and checks its single GH_AssemblyInfo: name, version,
 * id, description start and icon. It then creates every concrete document object and checks that
 * each has a 24-pixel-wide icon.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using Welredex.Data;
using Xunit;

public class PluginTests
{
    [Fact]
    public void Plugin_loads_with_its_info_and_every_object_with_its_icon()
    {
        var assembly = typeof(WelredexDataInfo).Assembly;
        // Single fails the test if the assembly holds no GH_AssemblyInfo type or more than one.
        var info = (GH_AssemblyInfo)Activator.CreateInstance(assembly.GetTypes().Single(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
        Assert.Equal("Welredex-Data", info.Name);
        Assert.Equal("2.1.0", info.Version);
        Assert.Equal(new Guid("a041f943-4e1c-4bee-8534-b5fa90ee9a58"), info.Id);
        Assert.StartsWith("This plugin allows you to compose generic objects", info.Description);
        Assert.NotNull(info.Icon);

        var types = assembly.GetTypes().Where(t => typeof(IGH_DocumentObject).IsAssignableFrom(t) && !t.IsAbstract).ToList();
        // Exactly twenty concrete types derive from GH_Component.
        Assert.Equal(20, types.Count(t => typeof(GH_Component).IsAssignableFrom(t)));
        foreach (var type in types)
        {
            // Types with no parameterless constructor are created with the single string argument
            // "key".
            var obj = type.GetConstructor(Type.EmptyTypes) != null
                ? (IGH_DocumentObject)Activator.CreateInstance(type)
                : (IGH_DocumentObject)Activator.CreateInstance(type, "key");
            Assert.NotNull(obj.Icon_24x24);
            Assert.Equal(24, obj.Icon_24x24.Width);
        }
    }
}

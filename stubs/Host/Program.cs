// Stand-in for the host CAD program: loads the plug-in assembly named by the first argument,
// creates the plug-in class by reflection and calls its four methods, and does nothing more.
using System;
using System.Reflection;

class Program
{
    static void Main(string[] args)
    {
        var subassemblyType = Assembly.LoadFrom(args[0]).GetType("Subassembly.RStO12_Tafel_4_Zeile_1_V2020", true);
        var subassembly = Activator.CreateInstance(subassemblyType);
        foreach (var name in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            subassemblyType.GetMethod(name).Invoke(subassembly, null);
    }
}

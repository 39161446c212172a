// Stand-in for Rhino itself, doing Rhino's part and no more: it loads the plug-in assembly, creates
// its plug-in and commands, makes the active document and runs the commands typed at its prompt.
// Usage: mono RhinoHost.exe <plug-in assembly> <units> <x,y,z>...
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace RhinoHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Rhino's command line is Unicode, whatever locale the console has.
            Console.OutputEncoding = Console.InputEncoding = new System.Text.UTF8Encoding(false);
            Type[] types = Assembly.LoadFrom(args[0]).GetTypes();
            foreach (Type type in types.Where(t => t.IsSubclassOf(typeof(Rhino.PlugIns.PlugIn))))
            {
                Activator.CreateInstance(type);
            }
            var commands = types.Where(t => t.IsSubclassOf(typeof(Command))).Select(t => (Command)Activator.CreateInstance(t)).ToList();

            var units = (UnitSystem)Enum.Parse(typeof(UnitSystem), args[1], true);
            var points = args.Skip(2).Select(a => a.Split(',').Select(c => double.Parse(c, CultureInfo.InvariantCulture)).ToArray());
            RhinoDoc.ActiveDoc = new RhinoDoc(units, points.Select(c => new Point3d(c[0], c[1], c[2])));

            var get = new GetString();
            get.SetCommandPrompt("Command");
            while (get.Get() == GetResult.String)
            {
                string name = get.StringResult();
                Command command = commands.Find(c => string.Equals(c.EnglishName, name, StringComparison.OrdinalIgnoreCase));
                if (command == null)
                {
                    RhinoApp.WriteLine("Unknown command: " + name);
                    continue;
                }
                try
                {
                    RhinoApp.WriteLine("Result: " + command.Execute(RhinoDoc.ActiveDoc, RunMode.Interactive));
                }
                catch (Exception e)
                {
                    // Rhino reports a command's unhandled exception and goes on.
                    RhinoApp.WriteLine("Command " + name + " failed: " + e.Message);
                }
            }
        }
    }
}

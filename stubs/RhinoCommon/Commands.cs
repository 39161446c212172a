// Stand-in for Rhino's SDK (RhinoCommon): the plug-in and command base classes.
namespace Rhino.PlugIns
{
    public abstract class PlugIn
    {
    }

    public enum PlugInLoadTime
    {
        AtStartup = 1
    }
}

namespace Rhino.Commands
{
    public enum Result
    {
        Success = 0,
        Cancel = 1
    }

    public enum RunMode
    {
        Interactive = 0
    }

    public abstract class Command
    {
        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        /// <summary>How the host runs the command that the user typed.</summary>
        public Result Execute(RhinoDoc doc, RunMode mode)
        {
            return RunCommand(doc, mode);
        }
    }
}

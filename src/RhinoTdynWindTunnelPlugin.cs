namespace RhinoTdynWindTunnel
{
    /// <summary>
    /// Rhino creates this plug-in once when it loads it, and the constructor records that object in
    /// Instance.
    /// </summary>
    public class RhinoTdynWindTunnelPlugin : Rhino.PlugIns.PlugIn
    {
        public RhinoTdynWindTunnelPlugin()
        {
            Instance = this;
        }

        ///<summary>Gets the only instance of the RhinoTdynWindTunnelPlugin plug-in.</summary>
        public static RhinoTdynWindTunnelPlugin Instance { get; private set; }
    }
}

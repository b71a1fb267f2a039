// Stand-in for WSE 3.0 (Microsoft.Web.Services3), which no registry serves: only what this code base uses.

namespace Microsoft.Web.Services3
{
    /// <summary>
    /// WSE's protocol factory. The fault generator only takes this assembly's location from it.
    /// </summary>
    public class WseProtocolFactory
    {
    }
}

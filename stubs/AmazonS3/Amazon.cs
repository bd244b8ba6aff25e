// Stand-in for the Amazon SDK's core: region endpoints and the engine hook-up.
using System.Collections.Generic;

namespace Amazon
{
    public class RegionEndpoint
    {
        static readonly Dictionary<string, RegionEndpoint> _known = new Dictionary<string, RegionEndpoint>();

        public static readonly RegionEndpoint USEast1 = GetBySystemName("us-east-1");

        public string SystemName { get; private set; }

        RegionEndpoint(string systemName) { SystemName = systemName; }

        public static RegionEndpoint GetBySystemName(string systemName)
        {
            lock (_known)
            {
                RegionEndpoint found;
                if (!_known.TryGetValue(systemName, out found))
                {
                    found = new RegionEndpoint(systemName);
                    _known[systemName] = found;
                }
                return found;
            }
        }

        public override string ToString() { return SystemName; }
    }

    // The clients here answer at once on the calling thread, so nothing has to be dispatched through
    // the game object; it is only noted.
    public static class UnityInitializer
    {
        public static void AttachToGameObject(UnityEngine.GameObject gameObject)
        {
            UnityEngine.Debug.Log("[S3] attached to " + (gameObject == null ? "nothing" : gameObject.name));
        }
    }
}

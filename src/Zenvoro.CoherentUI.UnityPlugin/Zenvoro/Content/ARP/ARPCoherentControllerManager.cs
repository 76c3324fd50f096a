/*
 * Lazily creates a single static ARPCoherentController the first time SharedInstance is read.
 * SetCoherentBridge passes a non-null bridge to that instance and ignores null, so a null call
 * leaves any earlier bridge in place.
 */
namespace Zenvoro.Content.ARP
{
    using Zenvoro.Coherent;

    public class ARPCoherentControllerManager
    {
        private static ARPCoherentController cachedInstance;

        public static IARPCoherentController SharedInstance
        {
            get
            {
                if (cachedInstance == null)
                {
                    cachedInstance = new ARPCoherentController();
                }

                return cachedInstance;
            }
        }

        public static void SetCoherentBridge(ICoherentBridge bridge)
        {
            if (bridge != null)
            {
                ((ARPCoherentController)SharedInstance).SetCoherentBridge(bridge);
            }
        }
    }
}

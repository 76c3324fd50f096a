/*
 * Keeps one IAssetBundleBridge per AssetBundle behind a lazily created shared instance. Callers
 * asking for the same bundle therefore get the same AssetBundleBridgeImpl, and its manifest is
 * read only once. Bridges go into a lazily created list and stay there.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Zenvoro.Content;

namespace Zenvoro.Content
{
    public class AssetBundleBridgeManager
    {
        private static AssetBundleBridgeManager cachedInstance;

        private List<IAssetBundleBridge> cachedBridges;


        public AssetBundleBridgeManager()
        {
        }


        public static AssetBundleBridgeManager SharedInstance
        {
            get
            {
                if(cachedInstance == null)
                {
                    cachedInstance = new AssetBundleBridgeManager();
                }
                return cachedInstance;
            }
        }


        private IList<IAssetBundleBridge> Bridges
        {
            get
            {
                if (this.cachedBridges == null)
                {
                    this.cachedBridges = new List<IAssetBundleBridge>();
                }
                return this.cachedBridges;
            }
        }

        
        /// <summary>
        /// Searches the list linearly, comparing each bridge's Bundle with ==, and creates and
        /// stores a new bridge only when none matches. A null bundle returns null and adds nothing.
        /// </summary>
        public IAssetBundleBridge BridgeForBundle(AssetBundle bundle)
        {
            IAssetBundleBridge bridge = null;
            if (bundle != null)
            {
                bridge = Bridges.FirstOrDefault(b => b.Bundle == bundle);
                if (bridge == null)
                {
                    bridge = new AssetBundleBridgeImpl(bundle);
                    Bridges.Add(bridge);
                }
            }
            return bridge;
        }
    }
}

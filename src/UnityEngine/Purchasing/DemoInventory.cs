/*
 * Handles a purchased product by its id: "100.gold.coins" logs a success message, and any other id
 * is logged as unrecognized.
 */
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace UnityEngine.Purchasing
{
    [AddComponentMenu("")]
    public class DemoInventory : MonoBehaviour
    {
 
        private static Dictionary<string, int> m_ParticleCatalog;
        public void Fulfill(string productId)
        {

            switch (productId)
            {
            case "100.gold.coins":
                    Debug.Log("You Got Money!");
                break;
                    default:
                        Debug.Log(string.Format("Unrecognized productId \"{0}\"", productId));
                        break;
            }
        }

    }
}

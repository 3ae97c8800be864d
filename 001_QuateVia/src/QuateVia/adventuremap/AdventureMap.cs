using UnityEngine;

namespace QuateVia.adventuremap
{
    public class AdventureMap : MonoBehaviour
    {
    }
}

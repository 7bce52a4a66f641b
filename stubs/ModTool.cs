// Stand-in for the game's mod interface (ModTool.Interface), which no registry serves: only the base
// class that the mod's Loader derives from.
using UnityEngine;

namespace ModTool.Interface
{
    public class ModBehaviour : MonoBehaviour
    {
    }
}

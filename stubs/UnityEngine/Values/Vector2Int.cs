// Stand-in for the engine's Vector2Int: a pair of ints.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Vector2Int
    {
        public int x;
        public int y;
    }
}

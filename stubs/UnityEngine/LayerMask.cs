// Stand-in for UnityEngine.LayerMask (Unity engine): layer bit masks and the project's fixed layer name table.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        // Unity built-ins, then the layers the game's code names (RTT_n are the model preview layers).
        static readonly string[] s_names = BuildNames();

        static string[] BuildNames()
        {
            var n = new string[32];
            n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
            n[8] = "XObject"; n[9] = "Terrain"; n[10] = "Trigger"; n[11] = "Box"; n[12] = "Corpse";
            for (int i = 0; i < 8; i++) n[16 + i] = "RTT_" + i;
            return n;
        }

        int m_mask;
        public int value { get { return m_mask; } set { m_mask = value; } }

        public static implicit operator int(LayerMask mask) => mask.m_mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_mask = intVal };

        public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(s_names, layerName);
    }
}

// Stand-in for UnityEngine.LayerMask (the engine is not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A bit mask of layers. Layer names come from a fixed table of Unity's built-in layers;
    /// any other name gets the next free layer from 8 upwards the first time it is asked for.
    /// </summary>
    [Serializable]
    public struct LayerMask
    {
        [SerializeField] int m_Mask;

        static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 },
        };
        static int nextLayer = 8;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask = new LayerMask();
            mask.m_Mask = intVal;
            return mask;
        }

        /// <summary>
        /// The layer index of a name; -1 for an empty name or when all 32 layers are taken.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            lock (layers)
            {
                int layer;
                if (!layers.TryGetValue(layerName, out layer))
                {
                    if (nextLayer > 31)
                    {
                        return -1;
                    }
                    layer = nextLayer++;
                    layers.Add(layerName, layer);
                }
                return layer;
            }
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null)
            {
                throw new ArgumentNullException("layerNames");
            }
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}

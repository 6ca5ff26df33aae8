// Stand-in for UnityEngine.SceneManagement.Scene (the engine is not available here).
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>The record behind a Scene: a name, whether it is loaded, and its root objects.</summary>
    internal sealed class SceneRecord
    {
        internal readonly string name;
        internal bool loaded = true;
        internal readonly List<GameObject> roots = new List<GameObject>();

        internal SceneRecord(string name)
        {
            this.name = name;
        }
    }

    /// <summary>A handle on a scene record; scene files are not written, a scene holds what code creates in it and the objects inspector.json lists for it.</summary>
    public struct Scene
    {
        internal readonly SceneRecord record;

        internal Scene(SceneRecord record)
        {
            this.record = record;
        }

        public string name
        {
            get { return record == null ? null : record.name; }
        }

        public bool isLoaded
        {
            get { return record != null && record.loaded; }
        }

        public int rootCount
        {
            get { return record == null ? 0 : record.roots.Count; }
        }

        public bool IsValid()
        {
            return record != null;
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return ReferenceEquals(a.record, b.record);
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return !ReferenceEquals(a.record, b.record);
        }

        public override bool Equals(object other)
        {
            return other is Scene && this == (Scene)other;
        }

        public override int GetHashCode()
        {
            return record == null ? 0 : record.GetHashCode();
        }
    }
}

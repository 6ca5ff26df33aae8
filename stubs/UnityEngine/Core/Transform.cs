// Stand-in for UnityEngine.Transform (the engine is not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Position, rotation and scale in a parent/child tree: world = parent TRS applied to local.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos = Vector3.zero;
        internal Quaternion localRot = Quaternion.identity;
        internal Vector3 localScl = Vector3.one;

        internal Transform()
        {
        }

        // ---- tree ----

        public Transform parent
        {
            get { return parentRef; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (!ReferenceEquals(t.parentRef, null))
                {
                    t = t.parentRef;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        /// <summary>
        /// In Unity, an index outside 0..childCount-1 throws a UnityException ("Transform child out
        /// of bounds"). This stub throws the List indexer's ArgumentOutOfRangeException instead.
        /// </summary>
        public Transform GetChild(int index)
        {
            return children[index];
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentRef) || destroyed)
            {
                return;
            }
            for (Transform t = parent; !ReferenceEquals(t, null); t = t.parentRef)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("SetParent: '" + name + "' can't be parented to its own child.");
                    return;
                }
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            bool before = go.Running;
            SceneRecord scene = go.Root.sceneRecord;
            Detach();
            if (ReferenceEquals(parent, null))
            {
                go.sceneRecord = scene ?? SceneManager.ActiveRecord;
                go.sceneRecord.roots.Add(go);
            }
            else
            {
                parentRef = parent;
                parent.children.Add(this);
            }
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 parentScale = ReferenceEquals(parentRef, null) ? Vector3.one : parentRef.lossyScale;
                localScl = new Vector3(Div(worldScale.x, parentScale.x), Div(worldScale.y, parentScale.y), Div(worldScale.z, parentScale.z));
            }
            bool after = go.Running;
            if (!before && after)
            {
                Lifecycle.Activate(go);
            }
            else if (before && !after)
            {
                Lifecycle.Deactivate(go);
            }
        }

        /// <summary>Takes this transform out of its parent's children or its scene's roots.</summary>
        internal void Detach()
        {
            if (!ReferenceEquals(parentRef, null))
            {
                parentRef.children.Remove(this);
                parentRef = null;
            }
            else if (go.sceneRecord != null)
            {
                go.sceneRecord.roots.Remove(go);
            }
            go.sceneRecord = null;
        }

        private IList SiblingList
        {
            get
            {
                if (!ReferenceEquals(parentRef, null))
                {
                    return parentRef.children;
                }
                return go.sceneRecord != null ? (IList)go.sceneRecord.roots : null;
            }
        }

        private object SiblingItem
        {
            get { return ReferenceEquals(parentRef, null) ? (object)go : this; }
        }

        public void SetSiblingIndex(int index)
        {
            IList list = SiblingList;
            if (list == null)
            {
                return;
            }
            list.Remove(SiblingItem);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), SiblingItem);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        /// <summary>The child of that name ("a/b" walks down).</summary>
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in t.children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                t = next;
            }
            return t;
        }

        /// <summary>Puts another transform (e.g. a RectTransform) in this one's place on its GameObject.</summary>
        internal void ReplaceWith(Transform other)
        {
            other.go = go;
            other.localPos = localPos;
            other.localRot = localRot;
            other.localScl = localScl;
            other.parentRef = parentRef;
            if (!ReferenceEquals(parentRef, null))
            {
                parentRef.children[parentRef.children.IndexOf(this)] = other;
            }
            foreach (Transform child in children)
            {
                child.parentRef = other;
                other.children.Add(child);
            }
            children.Clear();
            parentRef = null;
            go.components[go.components.IndexOf(this)] = other;
            go.transformRef = other;
            destroyed = true;
        }

        // ---- local and world values ----

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return localRot.eulerAngles; }
            set { localRot = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return ReferenceEquals(parentRef, null) ? localPos : parentRef.TransformPoint(localPos); }
            set { localPos = ReferenceEquals(parentRef, null) ? value : parentRef.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return ReferenceEquals(parentRef, null) ? localRot : parentRef.rotation * localRot; }
            set { localRot = ReferenceEquals(parentRef, null) ? value : Quaternion.Inverse(parentRef.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            // This stub multiplies the local scales axis by axis and ignores any rotation between
            // levels. Unity derives lossyScale from the world rotation-and-scale matrix, so a
            // rotated child under a non-uniformly scaled parent gets a different value there.
            get { return ReferenceEquals(parentRef, null) ? localScl : Vector3.Scale(parentRef.lossyScale, localScl); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localRot * Vector3.Scale(localScl, point) + localPos;
            return ReferenceEquals(parentRef, null) ? p : parentRef.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = ReferenceEquals(parentRef, null) ? point : parentRef.InverseTransformPoint(point);
            p = Quaternion.Inverse(localRot) * (p - localPos);
            return new Vector3(Div(p.x, localScl.x), Div(p.y, localScl.y), Div(p.z, localScl.z));
        }

        public Vector3 TransformVector(Vector3 vector)
        {
            Vector3 v = localRot * Vector3.Scale(localScl, vector);
            return ReferenceEquals(parentRef, null) ? v : parentRef.TransformVector(v);
        }

        public Vector3 TransformVector(float x, float y, float z)
        {
            return TransformVector(new Vector3(x, y, z));
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude > 1e-10f)
            {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        /// <summary>Rotates by angle degrees around axis, in local space.</summary>
        public void Rotate(Vector3 axis, float angle)
        {
            localRot = localRot * Quaternion.AngleAxis(angle, axis);
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }
    }
}

// Stand-in for UnityEngine.Camera (the engine is not available here; nothing is drawn).
using System;

namespace UnityEngine
{
    /// <summary>
    /// A camera that renders nothing. Its screen maths is a pinhole projection with Unity's default
    /// 60 degree vertical field of view over the Screen (or target texture) size, from the
    /// transform's position and rotation.
    /// </summary>
    public class Camera : Behaviour
    {
        const float FieldOfView = 60f;

        RenderTexture m_TargetTexture;

        /// <summary>
        /// The first active and enabled camera on a GameObject tagged "MainCamera", or null.
        /// </summary>
        public static Camera main
        {
            get
            {
                GameObject[] tagged = GameObject.FindGameObjectsWithTag("MainCamera");
                if (tagged == null)
                {
                    return null;
                }
                foreach (GameObject go in tagged)
                {
                    if (go == null)
                    {
                        continue;
                    }
                    foreach (Camera cam in go.GetComponents<Camera>())
                    {
                        if (cam != null && cam.isActiveAndEnabled)
                        {
                            return cam;
                        }
                    }
                }
                return null;
            }
        }

        public RenderTexture targetTexture
        {
            get { return m_TargetTexture; }
            set { m_TargetTexture = value; }
        }

        /// <summary>
        /// Draws nothing.
        /// </summary>
        public void Render()
        {
        }

        float PixelWidth
        {
            get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; }
        }

        float PixelHeight
        {
            get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; }
        }

        /// <summary>
        /// Screen pixels (x, y) and the depth in world units in front of the camera (z).
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float depth = local.z;
            float divisor = Math.Abs(depth) < 1e-6f ? 1e-6f : depth;
            float tanHalf = (float)Math.Tan(FieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = PixelWidth / PixelHeight;
            float nx = local.x / (divisor * tanHalf * aspect);
            float ny = local.y / (divisor * tanHalf);
            return new Vector3((nx * 0.5f + 0.5f) * PixelWidth, (ny * 0.5f + 0.5f) * PixelHeight, depth);
        }

        /// <summary>
        /// The ray from the camera's position through a screen pixel (z is ignored).
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float tanHalf = (float)Math.Tan(FieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = PixelWidth / PixelHeight;
            float nx = position.x / PixelWidth * 2f - 1f;
            float ny = position.y / PixelHeight * 2f - 1f;
            Vector3 local = new Vector3(nx * tanHalf * aspect, ny * tanHalf, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }
}

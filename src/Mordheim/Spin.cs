using UnityEngine;

namespace Mordheim
{
    public class Spin : MonoBehaviour
    {
        public float speed = 1f;
        public Vector3 axis = Vector3.forward;

        private void Awake()
        {
        }

        private void Update()
        {
            var angles = transform.localRotation.eulerAngles;
            // Degrees per second along each axis, e.g. axis (0,0,1) with speed 90 turns a quarter
            // turn about z each second.
            angles += axis * Time.deltaTime * speed;
            // Rebuilding from Euler angles each frame can wrap values, but adding a small delta
            // keeps motion continuous.
            transform.localRotation = Quaternion.Euler(angles);
        }
    }
}

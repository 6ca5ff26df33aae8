using UnityEngine;

namespace Mordheim
{
    public class Spin : MonoBehaviour
    {
        public float speed = 1f;
        public Vector3 axis = Vector3.forward;
        private Vector3 angles;

        private void Awake()
        {
            angles = transform.localRotation.eulerAngles;
        }

        private void Update()
        {
            // Degrees per second along each axis, e.g. axis (0,0,1) with speed 90 turns a quarter
            // turn about z each second.
            angles += axis * Time.deltaTime * speed;
            // The angles are kept rather than read back each frame, as the rotation's own Euler
            // form flips at a pitch of ninety degrees.
            transform.localRotation = Quaternion.Euler(angles);
        }
    }
}

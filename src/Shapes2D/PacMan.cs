/*
 * Animates a Shape as a chomping mouth: startAngle swings between 0 and degrees at speed per
 * second, and endAngle mirrors it as 360 minus startAngle.
 */
using UnityEngine;

namespace Shapes2D
{
    public class PacMan : MonoBehaviour
    {
        public float degrees = 20f;
        public float speed = 45f;
        private Shape shape;
        private bool dir;

        void Awake()
        {
            shape = GetComponent<Shape>();
        }

        void Update()
        {
            float inc = Time.deltaTime * speed * (dir ? 1 : -1);
            shape.settings.startAngle = Mathf.Clamp(shape.settings.startAngle + inc, 0, degrees);
            shape.settings.endAngle = 360 - shape.settings.startAngle;

            // The direction reverses at either clamp limit.
            if (shape.settings.startAngle >= degrees || shape.settings.startAngle == 0) dir = !dir;
        }
    }
}

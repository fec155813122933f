/*
 * Pans the main camera by dragging with the left mouse button and toggles zoom on a double click;
 * each press stores the cursor and camera position that later drag frames measure from.
 */
using UnityEngine;

namespace Shapes2D
{
    public class DragCamera : MonoBehaviour
    {
        private Vector3 anchor;
        private Vector3 origin;
        private bool dragging = false;

        private bool zoomed = false;
        private float lastClick = 0;

        void LateUpdate()
        {
            if (Input.GetMouseButtonDown(0))
            {
                float t = Time.time;
                // Two presses less than 0.3 s apart toggle the orthographic size between 1 and
                // 7.35.
                if (t - lastClick < 0.3f)
                {
                    zoomed = !zoomed;
                    if (zoomed)
                        Camera.main.orthographicSize = 1;
                    else
                        Camera.main.orthographicSize = 7.35f;
                }

                lastClick = t;

                dragging = true;
                anchor = Input.mousePosition;
                origin = Camera.main.transform.position;
            }

            if (Input.GetMouseButtonUp(0))
            {
                dragging = false;
            }

            if (dragging)
            {
                // The screen centre plus the drag delta, at depth minus camera z, is mapped to
                // world space. Subtracting camera x and y leaves the drag in world units, so
                // origin minus it keeps the content under the cursor.
                var offset = Camera.main.ScreenToWorldPoint(Input.mousePosition - anchor - new Vector3(-Screen.width / 2, -Screen.height / 2, Camera.main.transform.position.z)) - new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, 0);
                Camera.main.transform.position = origin - offset;
            }
        }
    }
}

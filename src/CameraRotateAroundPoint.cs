/*
 * Moves the camera each frame along a circle of radius distance at height above the point, always
 * facing it.
 */
using UnityEngine;
public class CameraRotateAroundPoint : MonoBehaviour
{
    [SerializeField] Transform point;
    [SerializeField] float height;
    [SerializeField] float distance;
    [SerializeField] float speed;
    void Update()
    {
        // Unscaled time keeps the orbit moving when Time.timeScale is zero.
        float angle=Time.unscaledTime * speed;
        Vector3 circlePosition=new Vector3(Mathf.Sin(angle) *distance, height, Mathf.Cos(angle) *distance);
        transform.position = point.position + circlePosition;
        transform.LookAt(point);
    }
}

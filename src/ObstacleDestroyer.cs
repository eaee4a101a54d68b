/*
 * A trigger volume that destroys the object two levels above any collider tagged "ObsDestroyer",
 * the tag that Obstacle.ApplyMotion puts on its first child.
 */
using UnityEngine;

public class ObstacleDestroyer : MonoBehaviour
{
    void OnTriggerEnter(Collider collision)
    {
        if (collision.gameObject == null)
        {
            return;
        }

        if (collision.gameObject.CompareTag("ObsDestroyer"))
        {
            Destroy(collision.transform.parent.parent.gameObject);
            return;
        }
    }
}

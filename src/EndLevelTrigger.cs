/*
 * Advances to the next level when an object tagged Player enters this trigger.
 */
using UnityEngine;

public class EndLevelTrigger : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject == null)
        {
            return;
        }

        if (other.gameObject.CompareTag("Player"))
        {
            GameManager.instance.nextLevel();
        }
    }
}

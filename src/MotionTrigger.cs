/*
 * When a 3D collider tagged Trig enters, its parent Obstacle starts its motion, but only if
 * flagged as moving.
 */
using UnityEngine;

public class MotionTrigger : MonoBehaviour {
	private void OnTriggerEnter(Collider other){
        if (other.gameObject == null){
            return;
        }
        if (other.gameObject.CompareTag("Trig") && other.transform.parent.GetComponent<Obstacle>().isMovingObject){
            other.transform.parent.GetComponent<Obstacle>().TriggerMotion();
        }
	}
}

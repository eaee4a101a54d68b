/*
 * When a collider tagged Creator enters this 2D trigger, it is destroyed and its Obstacle's j is
 * passed to CreateObstaclesOnALine.
 */
using UnityEngine;

public class LineSpawner : MonoBehaviour {
    public LevelGenerator levelGenerator;

    private void OnTriggerEnter2D(Collider2D other){
        if (other.gameObject == null){
            return;
        }
        if (!other.gameObject.CompareTag("Creator")) {
            return;
        }
        DestroyObject(other);
		levelGenerator.CreateObstaclesOnALine (other.GetComponent<Obstacle> ().j);
	}
}

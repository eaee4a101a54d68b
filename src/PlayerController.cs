/*
 * Drives the player ball. It ends the run on contact with an "Enemy" while the game runs, and
 * records the best height reached. It swaps itself for a shattered prefab when the game ends, and
 * setActive(true) later removes that prefab and puts the ball back at its start spot.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerController : MonoBehaviour
{
  
    public NewTouchController touchController;
    public EZCameraShake.CameraShakeInstance _cameraShake;
    public int colorType;
    public Material[] playerMaterials;

    public GameObject fracturedBallPref;
    public GameObject flatTrail;
    public GameObject sprayParticle1;
    public GameObject sprayParticle2;
    private GameObject fracturedBall;

    public void SetTrail(int type)
    {
        // Case 1 hides the flat trail and case 2 hides both spray particles. Any other value
        // leaves all of them as they are.
        switch (type)
        {
            case 1:
                flatTrail.SetActive(false);
                break;
            case 2:
                sprayParticle1.SetActive(false);
                sprayParticle2.SetActive(false);
                break;
            default:
                return;
        }
    }

    public void setColorAndShape(Color color, int colorIndex, int shape)
    {
        GameManager.instance.uiManager.imgs.img_bar.color = color;
        this.colorType = colorIndex;
    }

    public void setActive(bool isActive)
    {
        touchController.enabled = isActive;

        if (isActive)
        {
            this.gameObject.SetActive(true);
            Destroy(fracturedBall);
            // The ball returns to a fixed local start position each time it is reactivated.
            this.transform.localPosition = Vector3.down * 3.53f + Vector3.forward * 3.094f;
            touchController.SetActive(true);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject == null)
        {
            return;
        }
        if (!GameManager.isRunning)
        {
            return;
        }
        if (!collision.gameObject.CompareTag("Enemy"))
        {
            return;
        }

        Obstacle obs = collision.gameObject.GetComponent<Obstacle>();
        if (obs != null)
        {
            // The hit obstacle's row plus one becomes the game-over line. With data_column_length
            // 100 and j 39 the height is 60, and it is stored only if it beats bestHeight.
            LevelGenerator.gameOverLine = obs.j + 1;
            if (GameManager.instance.levelGenerator.bestHeight < GameManager.instance.levelGenerator.data_column_length - LevelGenerator.gameOverLine)
            {
                GameManager.instance.levelGenerator.bestHeight = (GameManager.instance.levelGenerator.data_column_length - LevelGenerator.gameOverLine);
            }
        }

        GameManager.instance.gameOver();
    }

    public void gameOverAnimation()
    {
        EZCameraShake.CameraShaker.Instance.Shake(EZCameraShake.CameraShakePresets.Bump);
        // setActive(false) only disables touch input. The next line hides the ball itself.
        setActive(false);
        this.gameObject.SetActive(false);

        fracturedBall = Instantiate(fracturedBallPref, this.transform.parent);

        Rigidbody[] shatters = fracturedBall.transform.GetComponentsInChildren<Rigidbody>();

        fracturedBall.transform.position = transform.position;
        Vector3 playerVelocity = GetComponent<Rigidbody>().velocity;
        foreach (Rigidbody shatter in shatters)
        {
            // Each shard keeps the player's velocity, scaled by a random 1–2 on each axis, plus an
            // outward push along its local position of 0.5–1.5.
            shatter.velocity = new Vector3(Random.Range(1f, 2f) * playerVelocity.x, Random.Range(1f, 2f) * playerVelocity.y, Random.Range(1f, 2f) * playerVelocity.z) + shatter.transform.localPosition.normalized * Random.Range(0.5f, 1.5f);
        }
   }
}

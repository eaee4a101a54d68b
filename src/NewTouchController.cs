/*
 * Drag input pushes a rigidbody. In each physics step while the button is held, the clamped screen
 * delta plus a share of the camera's velocity, minus a fraction of the body's own velocity, is
 * applied as a velocity change. When released, the body is only pulled along while slower than the
 * camera.
 */
using UnityEngine;

public class NewTouchController : MonoBehaviour
{
    public static NewTouchController instance;
	public Rigidbody rb;

    public float sensitivity = 0.16f;
    public float clampDelta = 42f;
    private Vector3 lastMousePos = new Vector3 ();

    private void Awake(){
        instance = this;
    }
    void Update()
    {
        if (Input.GetMouseButtonDown(0)){
            lastMousePos = Input.mousePosition;
        }
    }
    void FixedUpdate()
    {
        // Resetting on press here too makes the first delta of a drag zero.
        if (Input.GetMouseButtonDown(0)){
            lastMousePos = Input.mousePosition;
        }
        if (Input.GetMouseButton (0)) {
            Vector3 delta = lastMousePos - Input.mousePosition;
            lastMousePos = Input.mousePosition;

            // A drag longer than 30 pixels in one step starts the game.
            if(!GameManager.isRunning && (delta.magnitude > 30)){
                GameManager.instance.startGame();
			}
            if(GameManager.isRunning){
                // clamp to 'clampDelta'
                delta = Vector3.ClampMagnitude(delta, clampDelta);
                Vector3 force = GameManager.instance.cameraController.rigid.velocity / 4.2f;
                // delta is last minus current, so negating it follows the finger. For example, a
                // 100-pixel drag is clamped to 42 and gives 6.72 units.
                Vector3 move = (-delta * sensitivity) - rb.velocity / 5f;
                rb.AddForce(force + move, ForceMode.VelocityChange);
            }


		} else{
			if(rb.velocity.magnitude < GameManager.instance.cameraController.rigid.velocity.magnitude) {
				Vector3 force = (GameManager.instance.cameraController.rigid.velocity / 4.2f) - (rb.velocity / 5f);
				rb.AddForce(force, ForceMode.VelocityChange);
			}
		}  

    }

    static readonly Plane touchPlane = new Plane(Vector3.forward, new Vector3(0f, 0f, 0f));
    public Vector3 GetWorldPositionOnPlane(Vector3 screenPosition, float z){
        Ray ray = Camera.main.ScreenPointToRay(screenPosition);

        float distance;
        touchPlane.Raycast(ray, out distance);
        return ray.GetPoint(distance);
    }

    /// <summary>
    /// Passing false does nothing.
    /// </summary>
    public void SetActive(bool isActive){
        if (isActive == false){
            return;
		}
        rb.velocity = Vector2.zero;
        rb.transform.localPosition = Vector3.zero;
    }
}

/*
 * Places the camera rig and its helper objects relative to a world point at the screen's left
 * edge, half-way up, and moves the rig upward at a speed set through setSpeed. Start measures that
 * point, puts bottomLimit just above it and calls SetCamera, which records the starting pose and
 * sizes the orthographic camera. resetCamera stops the rig and returns it to the recorded pose.
 * With no-ads owned, the rig starts 1.2 units higher; SetCameraAfterPurchase applies the same
 * shift later.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public Rigidbody rigid;
    public Transform bottomLimit;
    public Transform bottomDestroyer;
    public Transform motionTrigger;

    const float speed = 108;
    static float camDir;

    Vector3 initPos;
    Vector3 camSpeed;
    /// <summary>
    /// World point at viewport (0, 0.5), measured once in Start; later positions are offsets from
    /// it.
    /// </summary>
    Vector3 mostBottom;
    Vector3 mostBottomLocal;
    Quaternion initRot;

    void Start()
    {
        mostBottom = Camera.main.ViewportToWorldPoint(new Vector2(0, 0.5f));
        bottomLimit.position = mostBottom + Vector3.up * 0.3f;
        mostBottomLocal = bottomLimit.localPosition;
        SetCamera();
    }

    public void SetCamera()
    {
        if (SaveLoadManager.hasNoAds())
            rigid.transform.position += Vector3.up * 1.2f;
        initPos = rigid.transform.position;
        initRot = rigid.transform.rotation;
        setCameraOrt();
    }

    /// <summary>
    /// Shifts the stored start pose too, so a later resetCamera keeps the 1.2-unit offset.
    /// </summary>
    public void SetCameraAfterPurchase()
    {
        initPos += Vector3.up * 1.2f;
        rigid.transform.position = initPos;
    }

    // Update is called once per frame
    void Update()
    {
        // Restored each frame so bottomLimit keeps its starting local position while the rig
        // moves.
        bottomLimit.localPosition = mostBottomLocal;
    }

    /// <summary>
    /// Velocity is 108 * f * fixedDeltaTime units per second upward; with f = 1 and a fixed step of
    /// 0.02 that is 2.16. Passing 0 stops the rig.
    /// </summary>
    public void setSpeed(float f)
    {
        rigid.velocity = Vector2.up * speed * f * Time.fixedDeltaTime;
    }

    /// <summary>
    /// Scales the resolution by 196 / DPI: a 392-DPI screen gets half the width and height.
    /// </summary>
    void SetAndroidResolution()
    {
        var refRes = 196f;
        var dpi = GetDPI();
        var multiply = refRes / dpi;
        Screen.SetResolution((int)(Screen.width * multiply), (int)(Screen.height * multiply), true, 60);
    }

    void setCameraOrt()
    {
        // Size is 3.75 * height / width, which keeps the visible width at 7.5 units. A 1080x1920
        // screen gives size 6.667.
        var cameraRatio = (float)Screen.height / Screen.width;
        var cameraSize = 7.5f * cameraRatio * 0.5f;
        Camera.main.orthographicSize = cameraSize;
        GameManager.instance.uiManager.setWelcomeTextHeight(cameraSize - 2f);
        bottomLimit.position = mostBottom + Vector3.up * 0.3f;
        bottomDestroyer.position = mostBottom - new Vector3(0, 0.5f, 0);

        // For size 6.667: (5.4 + 13.333) / cos(1/6 rad) = 18.733 / 0.986, about 19 units above
        // mostBottom.
        motionTrigger.position = mostBottom + new Vector3(0, (5.4f + 2 * (Camera.main.orthographicSize)) / Mathf.Cos(1f / 6f), 0);
    }

    public void resetCamera()
    {
        setSpeed(0);
        rigid.transform.position = initPos;
        rigid.transform.rotation = initRot;
    }

    /// <summary>
    /// Reads display metrics through JNI, so it only works on an Android device; it returns the
    /// mean of the horizontal and vertical DPI.
    /// </summary>
    float GetDPI()
    {
        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject metrics = new AndroidJavaObject("android.util.DisplayMetrics");
        currentActivity.Call<AndroidJavaObject>("getWindowManager").Call<AndroidJavaObject>("getDefaultDisplay").Call("getMetrics", metrics);

        return (metrics.Get<float>("xdpi") + metrics.Get<float>("ydpi")) / 2;
    }
}

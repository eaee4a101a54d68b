// Stand-in for EZCameraShake: a CameraShaker keeps the shakes it is given; the camera is not moved.
using System.Collections.Generic;
using UnityEngine;

namespace EZCameraShake
{
    public class CameraShakeInstance { }

    public static class CameraShakePresets
    {
        public static CameraShakeInstance Bump => new CameraShakeInstance();
    }

    public class CameraShaker : MonoBehaviour
    {
        public static CameraShaker Instance;
        public List<CameraShakeInstance> cameraShakeInstances = new List<CameraShakeInstance>();

        void Awake()
        {
            Instance = this;
        }

        public CameraShakeInstance Shake(CameraShakeInstance shake)
        {
            cameraShakeInstances.Add(shake);
            return shake;
        }
    }
}

// Engine stand-in: a virtual camera whose lens drives the main camera.
using System;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float OrthographicSize;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public LensSettings m_Lens = new LensSettings { OrthographicSize = 5f };

        internal override void EngineUpdate()
        {
            Camera camera = Camera.main;
            if (enabled && camera != null)
                camera.orthographicSize = m_Lens.OrthographicSize;
        }
    }
}

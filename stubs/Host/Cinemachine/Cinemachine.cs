/* Stand-in for the Cinemachine camera package: a POV component that knows its virtual camera, and
 * the virtual camera's lens. */
using UnityEngine;

namespace Cinemachine;

public partial struct LensSettings
{
    public float FieldOfView;
}

public partial class CinemachineVirtualCameraBase : MonoBehaviour
{
}

public partial class CinemachineVirtualCamera : CinemachineVirtualCameraBase
{
    public LensSettings m_Lens;
}

public partial class CinemachinePOV : MonoBehaviour
{
    public CinemachineVirtualCameraBase VirtualCamera { get; set; }
}

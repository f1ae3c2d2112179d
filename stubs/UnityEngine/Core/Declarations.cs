// Stand-in for the Unity engine: the engine and UI types that several stand-ins share, declared here with
// their base classes only. Each is filled, as a partial class, in the folder of the area that owns it.
namespace UnityEngine
{
    // stubs/UnityEngine/World: physics, rendering, animation
    public partial class Camera : Behaviour { }
    public partial class Renderer : Component { }
    public partial class MeshRenderer : Renderer { }
    public partial class SkinnedMeshRenderer : Renderer { }
    public partial class LineRenderer : Renderer { }
    public partial class SpriteRenderer : Renderer { }
    public partial class Material : Object { }
    public partial class Shader : Object { }
    public partial class Texture : Object { }
    public partial class Texture2D : Texture { }
    public partial class RenderTexture : Texture { }
    public partial class Sprite : Object { }
    public partial class Mesh : Object { }
    public partial class Collider : Component { }
    public partial class BoxCollider : Collider { }
    public partial class SphereCollider : Collider { }
    public partial class CapsuleCollider : Collider { }
    public partial class MeshCollider : Collider { }
    public partial class Rigidbody : Component { }
    public partial struct RaycastHit { }
    public partial struct LayerMask { }
    public partial class Animator : Behaviour { }
    public partial class Light : Behaviour { }
    public partial class ParticleSystem : Component { }

    // stubs/UnityEngine/Services: application, assets, audio
    public partial class AudioClip : Object { }
    public partial class AudioSource : Behaviour { }
    public partial class TextAsset : Object { }

    // stubs/UnityEngine.UI
    public partial class RectTransform : Transform { }
    public partial class Canvas : Behaviour { }
    public partial class CanvasGroup : Behaviour { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    // stubs/UnityEngine.UI
    public abstract partial class UnityEventBase { }
    public partial class UnityEvent : UnityEventBase { }
    public abstract partial class UnityEvent<T0> : UnityEventBase { }
    public abstract partial class UnityEvent<T0, T1> : UnityEventBase { }
    public abstract partial class UnityEvent<T0, T1, T2> : UnityEventBase { }
}

namespace UnityEngine.EventSystems
{
    // stubs/UnityEngine.UI
    public abstract partial class UIBehaviour : MonoBehaviour { }
    public partial class EventSystem : UIBehaviour { }
    public partial class BaseEventData { }
    public partial class PointerEventData : BaseEventData { }
}

namespace UnityEngine.UI
{
    // stubs/UnityEngine.UI
    public abstract partial class Graphic : UnityEngine.EventSystems.UIBehaviour { }
    public abstract partial class MaskableGraphic : Graphic { }
    public partial class Image : MaskableGraphic { }
    public partial class RawImage : MaskableGraphic { }
    public partial class Text : MaskableGraphic { }
    public partial class Selectable : UnityEngine.EventSystems.UIBehaviour { }
    public partial class Button : Selectable { }
    public partial class Toggle : Selectable { }
    public partial class Slider : Selectable { }
}

namespace TMPro
{
    // stubs/TMPro
    public abstract partial class TMP_Text : UnityEngine.UI.MaskableGraphic { }
    public partial class TextMeshProUGUI : TMP_Text { }
    public partial class TextMeshPro : TMP_Text { }
}

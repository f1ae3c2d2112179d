// Stand-in for VRTK 3.x (VR Toolkit): the pointer renderers (base, straight, bezier) with the protected members
// the game's RALRENOR_StraightPointerRenderer and RALRENOR_BezierPointerRenderer use and override. Nothing is
// drawn; tracer/cursor objects are plain GameObjects. No controller is present, so the pointer is never
// activated by a button here; a driver may call UpdateRenderer to run one cast.
// Awake and Update are left to the game's subclasses (they declare their own), so the base work is done on
// enable.
using UnityEngine;

namespace VRTK
{
    public abstract class VRTK_BasePointerRenderer : MonoBehaviour
    {
        public enum VisibilityStates
        {
            OnWhenActive,
            AlwaysOn,
            AlwaysOff
        }

        public VisibilityStates tracerVisibility = VisibilityStates.OnWhenActive;
        public VisibilityStates cursorVisibility = VisibilityStates.OnWhenActive;
        public Color validCollisionColor = Color.green;
        public Color invalidCollisionColor = Color.red;

        protected Transform cachedPointerAttachPoint;
        protected VRTK_TransformFollow pointerOriginTransformFollow;
        protected GameObject pointerOriginTransformFollowGameObject;
        protected RaycastHit destinationHit = new RaycastHit();
        protected VRTK_PolicyList invalidListPolicy;
        protected Color currentColor;
        protected bool pointerObjectsCreated;
        protected bool pointerVisible;

        /// <summary>Whether the pointer's tracer or cursor is to be shown.</summary>
        public virtual bool IsVisible()
        {
            return tracerVisibility == VisibilityStates.AlwaysOn || cursorVisibility == VisibilityStates.AlwaysOn || pointerVisible;
        }

        /// <summary>Runs one update of the renderer (VRTK calls this from the active pointer each frame).</summary>
        public virtual void UpdateRenderer()
        {
        }

        protected virtual void OnEnable()
        {
            if (pointerOriginTransformFollowGameObject == null)
            {
                CreatePointerOriginTransformFollow();
            }
            if (!pointerObjectsCreated)
            {
                pointerObjectsCreated = true;
                CreatePointerObjects();
            }
        }

        protected virtual void OnDisable()
        {
            pointerVisible = false;
        }

        protected abstract void CreatePointerObjects();

        protected virtual void CreatePointerOriginTransformFollow()
        {
            pointerOriginTransformFollowGameObject = new GameObject(VRTK_SharedMethods.GenerateVRTKObjectName(true, gameObject.name, "BasePointerRenderer_Origin_Smoothed"));
            pointerOriginTransformFollow = pointerOriginTransformFollowGameObject.AddComponent<VRTK_TransformFollow>();
            pointerOriginTransformFollow.enabled = false;
            pointerOriginTransformFollow.moment = VRTK_TransformFollow.FollowMoment.OnFixedUpdate;
            pointerOriginTransformFollow.followsScale = false;
        }

        protected virtual void UpdatePointerOriginTransformFollow()
        {
            if (pointerOriginTransformFollow == null)
            {
                return;
            }
            Transform origin = cachedPointerAttachPoint != null ? cachedPointerAttachPoint : transform;
            pointerOriginTransformFollow.gameObjectToFollow = origin.gameObject;
            pointerOriginTransformFollow.gameObjectToChange = pointerOriginTransformFollowGameObject;
        }

        protected virtual Transform GetOrigin()
        {
            return pointerOriginTransformFollowGameObject != null ? pointerOriginTransformFollowGameObject.transform : transform;
        }

        /// <summary>
        /// Empty in this stub. In VRTK the renderer passes the hit to its controlling pointer,
        /// which raises the pointer's destination-enter event, so here CheckRayHit fires no event.
        /// </summary>
        protected virtual void PointerEnter(RaycastHit givenHit)
        {
        }

        /// <summary>
        /// Empty in this stub as well. In VRTK the exit is forwarded to the controlling pointer,
        /// which raises its destination-exit event.
        /// </summary>
        protected virtual void PointerExit(RaycastHit givenHit)
        {
        }

        /// <summary>
        /// This stub counts any collider as a valid destination and ignores invalidListPolicy. VRTK
        /// also rejects a hit object that the invalid list policy matches.
        /// </summary>
        protected virtual bool ValidDestination()
        {
            return destinationHit.collider != null;
        }

        protected virtual void CheckRayMiss(bool rayHit, RaycastHit pointerCollidedWith)
        {
            if (!rayHit || (destinationHit.collider != null && destinationHit.collider != pointerCollidedWith.collider))
            {
                if (destinationHit.collider != null)
                {
                    PointerExit(destinationHit);
                }
                destinationHit = new RaycastHit();
                ChangeColor(invalidCollisionColor);
            }
        }

        protected virtual void CheckRayHit(bool rayHit, RaycastHit pointerCollidedWith)
        {
            if (rayHit)
            {
                PointerEnter(pointerCollidedWith);
                destinationHit = pointerCollidedWith;
                ChangeColor(validCollisionColor);
            }
        }

        protected virtual void ChangeColor(Color givenColor)
        {
            currentColor = givenColor;
        }
    }

    public class VRTK_StraightPointerRenderer : VRTK_BasePointerRenderer
    {
        public float maximumLength = 100f;
        public float cursorScaleMultiplier = 10f;
        public GameObject customTracer;
        public GameObject customCursor;

        protected GameObject actualContainer;
        protected GameObject actualTracer;
        protected GameObject actualCursor;

        public override void UpdateRenderer()
        {
            CastRayForward();
        }

        protected override void CreatePointerObjects()
        {
            actualContainer = new GameObject(VRTK_SharedMethods.GenerateVRTKObjectName(true, gameObject.name, "StraightPointerRenderer_Container"));
            actualContainer.transform.SetParent(transform);
            VRTK_PlayerObject.SetPlayerObject(actualContainer, VRTK_PlayerObject.ObjectTypes.Pointer);
            CreateTracer();
            CreateCursor();
            actualContainer.SetActive(false);
        }

        protected virtual void CreateTracer()
        {
            actualTracer = customTracer != null ? Instantiate(customTracer) : new GameObject();
            actualTracer.name = VRTK_SharedMethods.GenerateVRTKObjectName(true, gameObject.name, "StraightPointerRenderer_Tracer");
            actualTracer.transform.SetParent(actualContainer.transform);
            VRTK_PlayerObject.SetPlayerObject(actualTracer, VRTK_PlayerObject.ObjectTypes.Pointer);
        }

        protected virtual void CreateCursor()
        {
            actualCursor = customCursor != null ? Instantiate(customCursor) : new GameObject();
            actualCursor.name = VRTK_SharedMethods.GenerateVRTKObjectName(true, gameObject.name, "StraightPointerRenderer_Cursor");
            actualCursor.transform.SetParent(actualContainer.transform);
            VRTK_PlayerObject.SetPlayerObject(actualCursor, VRTK_PlayerObject.ObjectTypes.Pointer);
        }

        /// <summary>Casts the pointer ray forward from the origin; returns the length of the beam.</summary>
        protected virtual float CastRayForward()
        {
            Transform origin = GetOrigin();
            Ray pointerRaycast = new Ray(origin.position, origin.forward);
            RaycastHit pointerCollidedWith;
            bool rayHit = Physics.Raycast(pointerRaycast, out pointerCollidedWith, maximumLength);

            CheckRayMiss(rayHit, pointerCollidedWith);
            CheckRayHit(rayHit, pointerCollidedWith);

            return rayHit ? pointerCollidedWith.distance : maximumLength;
        }
    }

    public class VRTK_BezierPointerRenderer : VRTK_BasePointerRenderer
    {
        public GameObject customCursor;
        public GameObject validLocationObject;
        public GameObject invalidLocationObject;

        protected GameObject actualContainer;
        protected GameObject actualCursor;
        protected GameObject actualValidLocationObject;
        protected GameObject actualInvalidLocationObject;

        protected override void CreatePointerObjects()
        {
            actualContainer = new GameObject(VRTK_SharedMethods.GenerateVRTKObjectName(true, gameObject.name, "BezierPointerRenderer_Container"));
            VRTK_PlayerObject.SetPlayerObject(actualContainer, VRTK_PlayerObject.ObjectTypes.Pointer);
            CreateCursor();
            actualContainer.SetActive(false);
        }

        protected virtual GameObject CreateCursorObject()
        {
            return new GameObject();
        }

        protected virtual void CreateCursorLocations()
        {
            if (validLocationObject != null)
            {
                actualValidLocationObject = Instantiate(validLocationObject);
                actualValidLocationObject.name = VRTK_SharedMethods.GenerateVRTKObjectName(true, gameObject.name, "BezierPointerRenderer_ValidLocation");
                actualValidLocationObject.transform.SetParent(actualCursor.transform);
                actualValidLocationObject.SetActive(false);
            }
            if (invalidLocationObject != null)
            {
                actualInvalidLocationObject = Instantiate(invalidLocationObject);
                actualInvalidLocationObject.name = VRTK_SharedMethods.GenerateVRTKObjectName(true, gameObject.name, "BezierPointerRenderer_InvalidLocation");
                actualInvalidLocationObject.transform.SetParent(actualCursor.transform);
                actualInvalidLocationObject.SetActive(false);
            }
        }

        protected virtual void CreateCursor()
        {
            actualCursor = customCursor != null ? Instantiate(customCursor) : CreateCursorObject();
            CreateCursorLocations();
            actualCursor.name = VRTK_SharedMethods.GenerateVRTKObjectName(true, gameObject.name, "BezierPointerRenderer_Cursor");
            VRTK_PlayerObject.SetPlayerObject(actualCursor, VRTK_PlayerObject.ObjectTypes.Pointer);
            actualCursor.SetActive(false);
        }
    }
}

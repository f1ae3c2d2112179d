// Stand-in for VRTK 3.x (VR Toolkit): VRTK_TransformFollow, which copies the position, rotation and scale of
// one GameObject onto another at the chosen moment of the frame (OnPreRender and OnPreCull follow in
// LateUpdate here, the last step before rendering).
using UnityEngine;

namespace VRTK
{
    public class VRTK_TransformFollow : MonoBehaviour
    {
        public enum FollowMoment
        {
            OnFixedUpdate,
            OnUpdate,
            OnLateUpdate,
            OnPreRender,
            OnPreCull
        }

        public GameObject gameObjectToFollow;
        public GameObject gameObjectToChange;
        public bool followsPosition = true;
        public bool followsRotation = true;
        public bool followsScale = true;
        public FollowMoment moment = FollowMoment.OnPreRender;

        protected Transform transformToFollow;
        protected Transform transformToChange;

        /// <summary>Copies the followed transform onto the changed one now.</summary>
        public virtual void Follow()
        {
            CacheTransforms();
            if (transformToFollow == null || transformToChange == null)
            {
                return;
            }
            if (followsPosition)
            {
                transformToChange.position = transformToFollow.position;
            }
            if (followsRotation)
            {
                transformToChange.rotation = transformToFollow.rotation;
            }
            if (followsScale)
            {
                transformToChange.localScale = transformToFollow.localScale;
            }
        }

        protected virtual void OnEnable()
        {
            CacheTransforms();
        }

        protected virtual void Update()
        {
            if (moment == FollowMoment.OnUpdate)
            {
                Follow();
            }
        }

        protected virtual void LateUpdate()
        {
            if (moment == FollowMoment.OnLateUpdate || moment == FollowMoment.OnPreRender || moment == FollowMoment.OnPreCull)
            {
                Follow();
            }
        }

        protected virtual void FixedUpdate()
        {
            if (moment == FollowMoment.OnFixedUpdate)
            {
                Follow();
            }
        }

        protected virtual void CacheTransforms()
        {
            if (transformToFollow == null && gameObjectToFollow != null)
            {
                transformToFollow = gameObjectToFollow.transform;
            }
            if (transformToChange == null)
            {
                transformToChange = gameObjectToChange != null ? gameObjectToChange.transform : transform;
            }
        }
    }
}

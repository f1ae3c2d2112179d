/*
 * Holds baked-animation data records and static helpers for skinned meshes. The skin-matrix
 * helpers climb from a bone to the top of its transform hierarchy and express bone matrices in
 * that root's space. MergeBone gathers the distinct bones of several renderers into one array,
 * with a bind-pose list kept aligned to it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.Gfx
{
    public class AnimationEvent
    {
        public string function;
        public int intParameter;
        public float floatParameter;
        public string stringParameter;
        public string objectParameter;
        public float time;
    }
    public class ExtractedBoneBakeInfo
    {
        public string BoneName;
        public List<Matrix4x4> BoneMatrices;
    }
    public class AnimationInfo
    {
        public string animationName;
        public int animationNameHash;
        public int animationNameAnimHash;
        public int totalFrame;
        public int fps;

        public int animationIndex;
        public int textureIndex;
        public bool rootMotion;
        public WrapMode wrapMode;
        public Vector3[] velocity;
        public Vector3[] angularVelocity;
        public List<AnimationEvent> eventList;
        public List<ExtractedBoneBakeInfo> extractedBones;
    }


    public class AnimInstUtils
    {
        /// <summary>
        /// Builds one matrix per bone as rootInverse * boneWorld * bindPose[i]. rootInverse is the
        /// world-to-local matrix of the topmost ancestor of bonePose[0], so results are relative to
        /// the hierarchy root, not world space. bindPose needs at least bonePose.Length entries in
        /// the same order. When test is given, it receives the same matrices without the bind pose.
        /// </summary>
        public static Matrix4x4[] CalculateSkinMatrix(Transform[] bonePose, Matrix4x4[] bindPose, Matrix4x4 rootMatrix1stFrame, bool haveRootMotion, Matrix4x4[] test = null)
        {
            // An empty bone array yields null rather than an empty array.
            if (bonePose.Length == 0)
            {
                return null;
            }

            Transform scelet;
            for (scelet = bonePose[0]; scelet.parent != null; scelet = scelet.parent)
            {
            }
            Matrix4x4 rootMotionMatrix = scelet.worldToLocalMatrix;
            Matrix4x4[] array = new Matrix4x4[bonePose.Length];
            for (int i = 0; i != bonePose.Length; i++)
            {
                array[i] = rootMotionMatrix * bonePose[i].localToWorldMatrix * bindPose[i];
                if (test != null)
                {
                    test[i] = rootMotionMatrix * bonePose[i].localToWorldMatrix;
                }
            }
            return array;
        }

        /// <summary>
        /// Single-bone form: returns the bone's world matrix in its own hierarchy root's local
        /// space, with no bind pose. For a bone that is itself the root, this is the identity.
        /// </summary>
        public static Matrix4x4 CalculateSkinMatrix(Transform bonePose)
        {

            Transform scelet;
            for (scelet = bonePose; scelet.parent != null; scelet = scelet.parent)
            {
            }
            Matrix4x4 rootMotionMatrix = scelet.worldToLocalMatrix;

            return ( rootMotionMatrix * bonePose.localToWorldMatrix);
            
        }

        /// <summary>
        /// Returns distinct transforms in first-seen order, with bindPose[k] belonging to the k-th
        /// returned bone; bindPose must start empty for that to hold. A bone shared by two
        /// renderers keeps its first position but takes the later renderer's bind pose. Each
        /// renderer is disabled once merged.
        /// </summary>
        public static Transform[] MergeBone(SkinnedMeshRenderer[] meshRender, List<Matrix4x4> bindPose)
        {
            List<Transform> list = new List<Transform>(150);
            for (int i = 0; i != meshRender.Length; i++)
            {
                Transform[] transforms = meshRender[i].bones;
                Matrix4x4[] bindposes = meshRender[i].sharedMesh.bindposes;
                for (int j = 0; j != transforms.Length; j++)
                {
                    int num = list.FindIndex((Transform q) => { return q == transforms[j]; });
                    if (num < 0)
                    {
                        list.Add(transforms[j]);
                        if (bindPose != null)
                        {
                            bindPose.Add(bindposes[j]);
                        }
                    }
                    else if (bindPose != null)
                    {
                        bindPose[num] = bindposes[j];
                    }
                }
                meshRender[i].enabled = false;
            }
            return list.ToArray();
        }

        /// <summary>
        /// Uses the third column (local z) as forward and the second column (local y) as up. For
        /// the identity matrix this gives (0,0,1) and (0,1,0), hence the identity rotation.
        /// </summary>
        public static Quaternion QuaternionFromMatrix(Matrix4x4 mat)
        {
            Vector3 forward;
            forward.x = mat.m02;
            forward.y = mat.m12;
            forward.z = mat.m22;
            Vector3 upwards;
            upwards.x = mat.m01;
            upwards.y = mat.m11;
            upwards.z = mat.m21;
            return Quaternion.LookRotation(forward, upwards);
        }
    }
}

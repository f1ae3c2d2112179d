using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace RALRENOR.Gfx {

	// Keeps track of every AnimInst (GPU-instanced animated character). Each instance registers itself on
	// start and removes itself on destroy. Characters made from the same data file share one VertexCache
	// (mesh, bind pose, shadow and layer settings); characters drawn with the same material share one
	// MaterialBlock, the batch of per-instance data (transform, team and status colour, clip height and
	// animation frames) rebuilt every frame after the animations advance.
	public class AnimInstManager : MonoBehaviour {

		[Serializable]
		public class VertexCache {
			public string DataFile;
			public Mesh Mesh;
			public int BonesPerVertex;
			public Matrix4x4[] BindPose = new Matrix4x4[0];
			public Transform[] Bones;
			public ShadowCastingMode shadowcastingMode;
			public bool receiveShadow;
			public int layer;

			/// <summary>
			/// Runtime-only list of the instances drawing this cache's mesh. It is not serialized,
			/// so it starts empty on load and is refilled by AddMeshVertex.
			/// </summary>
			[NonSerialized]
			public readonly List<AnimInst> Instances = new List<AnimInst>();
		}

		[Serializable]
		public class MaterialBlock {
			public Material Material;

			// One entry per instance drawn this frame.
			[NonSerialized] public readonly List<Matrix4x4> Matrices = new List<Matrix4x4>();
			[NonSerialized] public readonly List<Vector4> TeamColours = new List<Vector4>();
			[NonSerialized] public readonly List<Vector4> StatusColours = new List<Vector4>();
			[NonSerialized] public readonly List<float> StatusAmounts = new List<float>();
			[NonSerialized] public readonly List<float> YClipValues = new List<float>();
			// x: texture index of the animation, y: frame, z: texture index of the previous animation,
			// w: its frame; TransitionProgresses blends the two.
			[NonSerialized] public readonly List<Vector4> Frames = new List<Vector4>();
			[NonSerialized] public readonly List<float> TransitionProgresses = new List<float>();

			public int Count {
				get { return Matrices.Count; }
			}

			public void Clear() {
				Matrices.Clear();
				TeamColours.Clear();
				StatusColours.Clear();
				StatusAmounts.Clear();
				YClipValues.Clear();
				Frames.Clear();
				TransitionProgresses.Clear();
			}

			public void Add(AnimInst inst) {
				// Falls back to the instance's own transform when no separate WorldTransform is
				// set.
				Matrices.Add(inst.WorldTransform != null ? inst.WorldTransform.localToWorldMatrix : inst.transform.localToWorldMatrix);
				TeamColours.Add(inst.teamColour);
				StatusColours.Add(inst.statusColour);
				StatusAmounts.Add(inst.statusAmount);
				YClipValues.Add(inst.YClipValue);
				Frames.Add(new Vector4(_textureIndex(inst, inst.AnimationIndex), inst.CurrentFrame,
					_textureIndex(inst, inst.PreviousAnimationIndex), inst.PreviousFrame));
				TransitionProgresses.Add(inst.TransitionProgress);
			}

			/// <summary>
			/// Returns -1 when the index is out of range or no animations are set.
			/// PreviousAnimationIndex is -1 whenever no transition is running, so this is the
			/// normal value for z outside transitions.
			/// </summary>
			private static float _textureIndex(AnimInst inst, int animationIndex) {
				if (inst.Animations != null && animationIndex >= 0 && animationIndex < inst.Animations.Count) {
					return inst.Animations[animationIndex].textureIndex;
				}
				return -1;
			}
		}

		public static AnimInstManager Instance { get; private set; }

		private readonly List<AnimInst> m_instances = new List<AnimInst>();
		private readonly Dictionary<string, VertexCache> m_vertexCaches = new Dictionary<string, VertexCache>();
		private readonly Dictionary<Material, MaterialBlock> m_materialBlocks = new Dictionary<Material, MaterialBlock>();
		private readonly Dictionary<string, List<AnimationInfo>> m_animations = new Dictionary<string, List<AnimationInfo>>();

		public void Awake() {
			// A second manager logs and leaves Instance pointing at the first.
			if (Instance != null && Instance != this) {
				Debug.LogError("More than one AnimInstManager in the scene");
				return;
			}
			Instance = this;
		}

		public void OnDestroy() {
			if (Instance == this) {
				Instance = null;
			}
		}

		// Registers the baked animations of a data file and its animator states (what the bake of the
		// character produced); instances of that file that were waiting start animating.
		public void RegisterAnimationData(string dataFile, List<AnimationInfo> animations, SimpleAnimator.AnimatorData animator) {
			if (string.IsNullOrEmpty(dataFile) || animations == null || animations.Count == 0) {
				return;
			}
			SimpleAnimator.RegisterAnimator(dataFile, ref animator);
			m_animations[dataFile] = animations;
			// Instances already initialized, or without a data file, are skipped inside
			// _tryInitialize.
			for (int i = 0; i < m_instances.Count; ++i) {
				_tryInitialize(m_instances[i]);
			}
		}

		public void AddInstance(GameObject go) {
			if (go == null) {
				return;
			}
			AnimInst inst = go.GetComponent<AnimInst>();
			// Objects without an AnimInst, and instances already registered, are ignored.
			if (inst == null || m_instances.Contains(inst)) {
				return;
			}
			m_instances.Add(inst);
			_tryInitialize(inst);
		}

		public void RemoveInstance(AnimInst inst) {
			m_instances.Remove(inst);
			if (inst != null && inst.VertexCache != null) {
				inst.VertexCache.Instances.Remove(inst);
			}
		}

		// Attaches the instance to the vertex cache of its data file (made on first use) and to the material
		// blocks of its materials.
		public void AddMeshVertex(string dataFile, AnimInst inst, List<Matrix4x4> bindPose, int bonesPerVertex, Transform[] bones) {
			if (inst == null) {
				return;
			}
			// A null data file shares the cache stored under the empty key.
			string key = dataFile ?? "";
			VertexCache cache;
			if (!m_vertexCaches.TryGetValue(key, out cache)) {
				cache = new VertexCache();
				cache.DataFile = key;
				cache.Mesh = inst.Mesh;
				m_vertexCaches[key] = cache;
			}
			// The mesh comes from the first instance that creates the cache. BonesPerVertex is
			// overwritten on every call, and bind pose and bones only when non-empty.
			cache.BonesPerVertex = bonesPerVertex;
			if (bindPose != null && bindPose.Count > 0) {
				cache.BindPose = bindPose.ToArray();
			}
			if (bones != null) {
				cache.Bones = bones;
			}
			if (cache.Mesh == null) {
				cache.Mesh = inst.Mesh;
			}
			// Moves the instance out of its previous cache so it is never listed in two caches.
			if (inst.VertexCache != null && inst.VertexCache != cache) {
				inst.VertexCache.Instances.Remove(inst);
			}
			if (!cache.Instances.Contains(inst)) {
				cache.Instances.Add(inst);
			}
			inst.VertexCache = cache;

			// A null material gives a null block, and LateUpdate skips instances whose chosen
			// block is null.
			inst.MaterialBlock = _getMaterialBlock(inst.Material);
			inst.HardenMaterialBlock = _getMaterialBlock(inst.HardenMaterial);
		}

		public void Update() {
			// Walks backwards so RemoveAt does not skip the next entry. Destroyed Unity objects
			// compare equal to null here.
			for (int i = m_instances.Count - 1; i >= 0; --i) {
				AnimInst inst = m_instances[i];
				if (inst == null) {
					m_instances.RemoveAt(i);
					continue;
				}
				if (inst.Enabled && _isInitialized(inst)) {
					inst.UpdateAnimation();
				}
			}
		}

		public void LateUpdate() {
			// Every block is emptied first, so a material with no visible instance this frame ends
			// with Count 0.
			foreach (MaterialBlock block in m_materialBlocks.Values) {
				block.Clear();
			}
			for (int i = 0; i < m_instances.Count; ++i) {
				AnimInst inst = m_instances[i];
				if (inst == null || !inst.Enabled || !inst.Visible || !_isInitialized(inst)) {
					continue;
				}
				// Falls back to the normal block when the harden material has none.
				MaterialBlock block = inst.UseHarden && inst.HardenMaterialBlock != null ? inst.HardenMaterialBlock : inst.MaterialBlock;
				if (block != null) {
					block.Add(inst);
				}
			}
		}

		private MaterialBlock _getMaterialBlock(Material material) {
			if (material == null) {
				return null;
			}
			MaterialBlock block;
			if (!m_materialBlocks.TryGetValue(material, out block)) {
				block = new MaterialBlock();
				block.Material = material;
				m_materialBlocks[material] = block;
			}
			return block;
		}

		private static bool _isInitialized(AnimInst inst) {
			return inst.Animations != null && inst.VertexCache != null;
		}

		private void _tryInitialize(AnimInst inst) {
			// An instance without a data file, or whose file has no registered animations yet,
			// stays uninitialized until RegisterAnimationData runs for that file.
			if (inst == null || _isInitialized(inst) || string.IsNullOrEmpty(inst.DataFile)) {
				return;
			}
			List<AnimationInfo> animations;
			if (m_animations.TryGetValue(inst.DataFile, out animations)) {
				inst.InitializeAnimation(animations);
			}
		}
	}
}

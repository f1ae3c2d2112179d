using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Sirenix.OdinInspector;
using Debug = UnityEngine.Debug;

namespace RALRENOR.Gfx {

	// Each character consists of the prefab asset and a single AnimInst
	// component. it is responsible for looking after the prefab and
	// exposing an interface to the systems for querying state and playing
	// animations.
	// There is also an AnimInstManager component that keeps track of all
	// AnimInst instances; each instance registers itself on start and
	// removes itself on destroy.
	public class AnimInst : MonoBehaviour, SimpleAnimator.IEventListener {
		// defines the number of bone influences for each vertex.
		public const int BONES_PER_VERTEX = 2;

		/// <summary>
		/// Receives the event parameter for animator events, and the name for behaviour enter and
		/// exit.
		/// </summary>
		public delegate void AnimEventHandler(string eventName);

		// Index of the current animation in Animations.
		[System.NonSerialized]
		public int AnimationIndex = -1;
		// Index of the previously playing animation.
		[System.NonSerialized]
		public int PreviousAnimationIndex = -1;
		// Texture index of the animation data. Set when the animation is initialized.
		[System.NonSerialized]
		public int AnimationTextureIndex = -1;
		// Previous texture index of the animation data. Set when the animation is initialized.
		[System.NonSerialized]
		public int PreAniTextureIndex = -1;

		[System.NonSerialized]
		public float CurrentFrame;

		[System.NonSerialized]
		public float PreviousFrame;

		// The tranform component of the object being animated. This is set when the
		// component starts.
		[System.NonSerialized]
		public Transform WorldTransform;
	
		// A reference to the cache this character is using to keep track of
		// its vertex/mesh data.
		public AnimInstManager.VertexCache VertexCache;

		// instance data
		[System.NonSerialized]
		public Vector4 teamColour = Color.magenta;
		[System.NonSerialized]
		public Vector4 statusColour = new Vector4(0,0,0,1);
		[System.NonSerialized]
		public float statusAmount = 1;
	
		public AnimInstManager.MaterialBlock MaterialBlock;
		public AnimInstManager.MaterialBlock HardenMaterialBlock;
		public List<AnimationInfo> Animations;

		[System.NonSerialized]
		public float TransitionProgress;

		// The layer number to be used when rendering the character's mesh.
		[System.NonSerialized]
		public int Layer;

		public ShadowCastingMode ShadowCastMode;
		public bool ReceiveShadow;
		public bool ApplyRootMotion;
		public bool Visible;

		// If true, YClipValue is taken from the object's y position on start.
		[System.NonSerialized]
		public bool ShouldSetYClip = true;
		public float YClipValue;

		public void Start() {
			UseHarden = false;
			WorldTransform = GetComponent<Transform>();
			Layer = this.gameObject.layer;
			Visible = true;
			YClipValue = (ShouldSetYClip) ? transform.position.y : -1000.0f;
			if (AnimInstManager.Instance != null) {
				AnimInstManager.Instance.AddInstance(this.gameObject);
			}
		}

		public void OnDestroy() {
			if (AnimInstManager.Instance != null) {
				AnimInstManager.Instance.RemoveInstance(this);
			}
		}

		public void OnEnable() {
			Visible = true;
		}

		public void OnDisable() {
			Visible = false;
		}

		/// <summary>
		/// Only one handler is kept, and registering replaces the previous one.
		/// </summary>
		public void RegisterEventHandler(AnimEventHandler handler) {
			m_eventHandler = handler;
		}
		/// <summary>
		/// Clears whichever handler is set, even if it is not the one passed.
		/// </summary>
		public void UnregisterEventHandler(AnimEventHandler handler) {
			m_eventHandler = null;
		}

		/// <summary>
		/// Before InitializeAnimation creates the animator, the speed is stored and applied when
		/// the animator is created.
		/// </summary>
		public void SetAnimationSpeed(float speed) {
			if (m_simpleAnimator != null) {
				m_simpleAnimator.SetAnimationSpeed(speed);
			} else {
				m_pendingInitialSpeed = speed;
			}
		}

		public void BeginAnimations() {
			if (m_simpleAnimator != null) {
				m_simpleAnimator.Begin();
			}
		}

		/// <summary>
		/// Before initialization only the last request is remembered; InitializeAnimation then
		/// begins the animator and plays it.
		/// </summary>
		public void SetAnimDirect(int nameHash, float normalizedTime) {
			if (m_simpleAnimator != null) {
				m_simpleAnimator.SetAnimDirect(nameHash, normalizedTime);
			} else {
				m_startAnimHash = nameHash;
				m_startAnimStartTime = normalizedTime;
			}
		}

		/// <summary>
		/// Triggers, floats and bools set before initialization are dropped; use QueueSetBool for a
		/// bool that must survive.
		/// </summary>
		public void SetTrigger(int nameHash) {
			if (m_simpleAnimator != null) {
				m_simpleAnimator.SetTrigger(nameHash);
			}
		}

		public void SetFloat(int nameHash, float val) {
			if (m_simpleAnimator != null) {
				m_simpleAnimator.SetFloat(nameHash, val);
			}
		}

		public void SetBool(int nameHash, bool val) {
			if (m_simpleAnimator != null) {
				m_simpleAnimator.SetBool(nameHash, val);
			}
		}

		public void SetTrigger(string name) {
			if (m_simpleAnimator != null) {
				m_simpleAnimator.SetTrigger(name);
			}
		}

		public void SetFloat(string name, float val) {
			if (m_simpleAnimator != null) {
				m_simpleAnimator.SetFloat(name, val);
			}
		}

		public void SetBool(string name, bool val) {
			if (m_simpleAnimator != null) {
				m_simpleAnimator.SetBool(name, val);
			}
		}

		/// <summary>
		/// Applied only inside InitializeAnimation, and only if a start animation was requested
		/// through SetAnimDirect first. A later call replaces the queued one.
		/// </summary>
		public void QueueSetBool(int nameHash, bool val) {
			m_queuedBoolVal = val;
			m_queuedBoolHash = nameHash;
		}

		/// <summary>
		/// Forwards the parameter, not the event name.
		/// </summary>
		public void HandleEvent(string eventName, string param) {
			if (m_eventHandler != null) {
				m_eventHandler(param);
			}
		}
		public void HandleBehaviourOnEnter(string eventName) {
			if (m_eventHandler != null) {
				m_eventHandler(eventName);
			}
		}
		public void HandleBehaviourOnExit(string eventName) {
			if (m_eventHandler != null) {
				m_eventHandler(eventName);
			}
		}

		/// <summary>
		/// Needs AnimInstManager.Instance and at least one entry in anims, since anims[0] is read.
		/// Always returns true.
		/// </summary>
		public bool InitializeAnimation(List<AnimationInfo> anims) {
			Animations = anims;
		
			// pass the mesh data to the mesh instance manager.
			List<Matrix4x4> bindPose = new List<Matrix4x4>(150); // MAX_BONES
		
			// VertexCache must be set when this returns, because the lines below write to it.
			AnimInstManager.Instance.AddMeshVertex(
				this.DataFile, // File path to the mesh data asset.
				this, // pass a reference to this component to the manager
				bindPose, // Bind pose to pass to the instance.
				2,
				null
				);

			VertexCache.shadowcastingMode = ShadowCastMode;
			VertexCache.receiveShadow = ReceiveShadow;
			VertexCache.layer = Layer;
	
			// From here on, the setters forward to the animator instead of storing pending values.
			m_simpleAnimator = new SimpleAnimator(SimpleAnimator.GetAnimator(DataFile), this, this);
			m_simpleAnimator.SetAnimationSpeed(m_pendingInitialSpeed);
		
			AnimationTextureIndex = PreAniTextureIndex = anims[0].textureIndex;

			if (m_startAnimHash != -1) {
				m_simpleAnimator.Begin();

				// The queued bool is set after Begin but before the start animation is applied.
				if (m_queuedBoolHash != -1) {
					m_simpleAnimator.SetBool(m_queuedBoolHash, m_queuedBoolVal);
					m_queuedBoolHash = -1;
				}

				m_simpleAnimator.SetAnimDirect(m_startAnimHash, m_startAnimStartTime);
			}

			return true;
		}

		public AnimationInfo GetCurrentAnimationInfo() {
			if (Animations != null && 0<=AnimationIndex && AnimationIndex< Animations.Count) {
				return Animations[AnimationIndex];
			}
		
			return null;
		}
	
		public Matrix4x4 GetBone(string boneName) {
			AnimationInfo ai = GetCurrentAnimationInfo();
			if (ai != null) {
				for (int i=0; i<ai.extractedBones.Count; ++i) {
					if (ai.extractedBones[i].BoneName == boneName) {
						// Uses the animator's current frame. Returns identity when there is no
						// valid current animation or no bone by that name.
						return gameObject.transform.localToWorldMatrix * ai.extractedBones[i].BoneMatrices[m_simpleAnimator.CurrentFrame];
					}
				}
			}
			return Matrix4x4.identity;
		}
	
		/// <summary>
		/// Needs InitializeAnimation to have run first, because the animator is null before that.
		/// </summary>
		public float GetCurrentAnimDuration() {
			return m_simpleAnimator.GetCurrentAnimDuration();
		}

		// NOTE: MUST BE CALLED FROM MAIN THREAD
		// THIS WILL PROGRESS THIS INSTANCES STATE INTO THE NEXT FRAME OF ANIMATION DATA
		public void UpdateAnimation() { 
			// Disabled instances do not advance, since OnDisable clears Visible.
			if (Visible == false) { 	
				return; 
			}
		
			m_simpleAnimator.SetApplyToAnimInst(true);
			m_simpleAnimator.Update(Time.deltaTime);

			if (VertexCache != null) {
				// Re-read every frame, so layer changes made after Start reach rendering.
				VertexCache.layer = this.gameObject.layer;
			}
		}

		private AnimEventHandler m_eventHandler;
		public bool Enabled = true;

		[FoldoutGroup("Debug Tools")]
		public int DebugOtherFrame = -1;
		[FoldoutGroup("Debug Tools")]
		public int DebugBlend = 1;
		[FoldoutGroup("Debug Tools")]
		public int DebugPrevAnimIndex = -1;
		[FoldoutGroup("Debug Tools")]
		public bool DebugOverride;
		[FoldoutGroup("Debug Tools")]
		public int DebugFrame = 0;
		[FoldoutGroup("Debug Tools")]
		public int DebugAnimIndex = 0;
		[FoldoutGroup("Debug Tools")]
		public String[] DebugExtractedBones;

		[FoldoutGroup("Internal")]
		public string DataFile;

		[FoldoutGroup("Internal")]
		public Material Material;
		[FoldoutGroup("Internal")]
		public Material HardenMaterial;
		[FoldoutGroup("Internal")]
		public bool UseHarden;

		[FoldoutGroup("Internal")]
		public Mesh Mesh;
		[FoldoutGroup("Internal")]
		public GameObject SkinnedOriginalPrefab;

		private SimpleAnimator m_simpleAnimator;

		private bool m_queuedBoolVal;
		private int m_queuedBoolHash = -1;
		private int m_startAnimHash = -1;
		private float m_startAnimStartTime;
		private float m_pendingInitialSpeed = 1;
	}
}

/*
 * Plays the intro cutscene. On entry it loads the intro scene additively, swaps the skybox, snaps
 * the camera rig to its spawn point and makes sure a local player exists. Once the scene has
 * loaded, it shows the paper scroll and fades in; after ScrollOpenTime it instantiates the
 * cutscene UI and opens the scroll. SignalTimelineEnded closes the scroll and starts a countdown;
 * TimeoutAfterEnd seconds later the camera fades out, the scene unloads, and the state switches to
 * InRealmState when the fade completes.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utilities;
using RALRENOR.UI;
using RALRENOR.Util;

namespace RALRENOR.GameStates
{
    public class IntroCutsceneState : GameState
    {
        const float NORMAL_ANIM_SPEED = 1f;
        public float TimeoutAfterEnd;
        public float CutsceneScale = 0.7f;
        public GameState InRealmState;
        public SceneField IntroScene;
        public float FadeInTime = 3f;
        public float FadeOutTime = 3f;
        public float ScrollOpenTime = 3f;
        public float ScrollOpenSpeed = .3f;
        public float ScrollCloseSpeed = .5f;
        public Player PlayerPrefab;
        public Material IntroSkyboxMaterial;
        public GameObject ParentCanvasObject;
        /// <summary>
        /// Holds actions to run after a delay; it only advances inside _onUpdateState, so delays
        /// are measured in state update time.
        /// </summary>
        DelayedActionHandler m_delayedActions = new DelayedActionHandler();

        VRRig m_cameraController;
        GameObject m_introCutscenePrefab;
        GameObject m_introCutscene;

        /// <summary>
        /// Guards against starting the fade-out more than once.
        /// </summary>
        bool m_hasFaded;
        /// <summary>
        /// Seconds since SignalTimelineEnded; it only counts while m_timelineFinished is set.
        /// </summary>
        float m_currTime = 0f;

        bool m_timelineFinished = false;
        Animator m_scrollAnimator;

        /// <summary>
        /// Called when the cutscene timeline ends: the scroll closes at ScrollCloseSpeed, and the
        /// animator returns to normal speed once closing finishes.
        /// </summary>
        public void SignalTimelineEnded()
        {
            m_timelineFinished = true;
            var scroll = MainUI.Instance.PaperScroll;
            m_scrollAnimator.speed = ScrollCloseSpeed;
			scroll.Close(() =>
			{ 
				m_scrollAnimator.speed = NORMAL_ANIM_SPEED;
			});
        }

        protected override void _onEnterState()
        {
            m_timelineFinished = false;
            m_hasFaded = false;
            m_currTime = 0f;
            // Subscribed before LoadScene so the handler is in place when the intro scene finishes
            // loading.
            SceneManager.sceneLoaded += _onSceneLoaded;

            SceneManager.LoadScene(IntroScene,LoadSceneMode.Additive);
            RenderSettings.skybox = IntroSkyboxMaterial;
            var cameraRig = BootstrapMainUI.Instance.CameraRig;
            m_scrollAnimator = MainUI.Instance.PaperScroll.GetComponentInChildren<Animator>();

            // If this resource is missing, the cast yields null and _instantiateCutscene creates
            // no cutscene UI.
            m_introCutscenePrefab = Resources.Load("IntroCutscene") as GameObject;

            //Snap the rig before we show it. Even though we just loaded from a movie scene, we may have leftover position data
            //from gameplay (if a quit is done), or some editor setting (if play from main menu)
            cameraRig.VRControls.ResetCamera();
            cameraRig.transform.position = cameraRig.InitialSpawnPoint.position;
            cameraRig.transform.rotation = cameraRig.InitialSpawnPoint.rotation;
            cameraRig.CameraHeight = 0f;

            if (m_cameraController == null)
            {
                m_cameraController = FindObjectOfType<VRRig>();
            }

            // Spawns a player that persists across scene loads when there is no local player.
            if (Player.LocalPlayer == null)
            {
                Player p = Instantiate(PlayerPrefab);
                DontDestroyOnLoad(p);
            }

            if (BootstrapMainUI.Instance.VRMode)
            {
                Player.LocalPlayer.DisableControllerLogic();
            }
        }

        /// <summary>
        /// Forces the cutscene canvas into world space with sorting order 1 and, when the scroll
        /// has a render target camera, assigns that camera to it.
        /// </summary>
        private void _instantiateCutscene()
        {
            Debug.Log("_instantiateCutscene time:" + Time.realtimeSinceStartup);

            if (m_introCutscenePrefab)
            {
                m_introCutscene = Instantiate(m_introCutscenePrefab);
                Canvas canvas = m_introCutscene.GetComponentInChildren<Canvas>();
                canvas.sortingOrder = 1;
                canvas.planeDistance = 0f;
                canvas.renderMode = RenderMode.WorldSpace;
                UIRenderTargetCamera renderCamera = MainUI.Instance.PaperScroll.GetUIRenderTargetCamera();
                if (renderCamera != null)
                {
                    Camera cam = renderCamera.GetComponent<Camera>();
                    canvas.worldCamera = cam;
                }
            }
        }

        protected override void _onUpdateState(float delta)
        {
            if (m_timelineFinished)
            {
                m_currTime += delta;
            }
            
            m_delayedActions.UpdateDelayedActions(delta);

            // Position and scale are reapplied every frame, pinning the cutscene canvas to its
            // parent's origin at CutsceneScale.
            if (m_introCutscene)
            {
                RectTransform r = m_introCutscene.GetComponentInChildren<Canvas>().GetComponent<RectTransform>();
                r.localPosition = Vector3.zero;
                m_introCutscene.transform.localScale = new Vector3(CutsceneScale, CutsceneScale, CutsceneScale);
            }

            // Example: with TimeoutAfterEnd at 2, the fade-out starts on the first update at least
            // 2 s after SignalTimelineEnded, and m_hasFaded stops it from repeating.
            if (m_timelineFinished && !m_hasFaded && m_currTime >= TimeoutAfterEnd)
            {
                _switchState();
                m_hasFaded = true;
            }
        }

        /// <summary>
        /// Reverses what the cutscene may have turned off: controller logic and the graphic
        /// raycasters are re-enabled, and the cutscene object is destroyed.
        /// </summary>
        protected override void _onExitState()
        {
            Player.LocalPlayer.EnabledControllerLogic();
            SingletonBehaviour<RaycasterManager>.Instance.EnableGraphicRaycasters();
            Destroy(m_introCutscene);
        }

        private void _switchState()
        {
            
            BootstrapMainUI.Instance.CameraRig.FadeOut(FadeOutTime);
            // Unloading starts alongside the fade-out, while the state switch waits for
            // OnFadeComplete.
            SceneManager.UnloadSceneAsync(IntroScene);
            m_cameraController.Fader.OnFadeComplete += _fadeComplete;
        }

        private void _fadeComplete()
        {
            ParentState.SwitchState(InRealmState);
            m_cameraController.Fader.OnFadeComplete -= _fadeComplete;
        }

        private void _onSceneLoaded(Scene scene,LoadSceneMode mode)
        {
            PaperScroll scroll = MainUI.Instance.PaperScroll;
            scroll.ClearPages();
            scroll.Show();
            // SceneName may be a path, but GetSceneByName needs only the part after the last
            // slash. For example, "Scenes/Intro" gives index 7 and length 5, so "Intro"; a name
            // with no slash is used whole, since LastIndexOf returns -1.
            var substringStart = IntroScene.SceneName.LastIndexOf("/") + 1;
            var substringLength = IntroScene.SceneName.Length - substringStart;
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(IntroScene.SceneName.Substring(substringStart, substringLength)));
            SceneManager.sceneLoaded -= _onSceneLoaded;
            var cameraRig = BootstrapMainUI.Instance.CameraRig;
            cameraRig.FadeIn(FadeInTime);
            // After ScrollOpenTime seconds of updates, the cutscene UI appears, the scroll opens
            // slowly at ScrollOpenSpeed, and graphic raycasters stay off until exit.
            m_delayedActions.Add(() => {
                _instantiateCutscene();
                scroll.Open();
                m_scrollAnimator.speed = ScrollOpenSpeed;
                SingletonBehaviour<RaycasterManager>.Instance.DisableGraphicRaycasters();
            }, ScrollOpenTime);

            // Outside VR, the rig jumps to the current point of interest and the player then moves
            // to the next one with POIs disabled. When that move ends, controller logic is
            // disabled and the rig's rotation is reset to the spawn rotation.
            if (!BootstrapMainUI.Instance.isVRMode)
            {
                PointsOfInterest pois = FindObjectOfType<PointsOfInterest>();
                if(pois != null)
                {
                    cameraRig.transform.position = pois.CurrentPosition.transform.position;
                    cameraRig.transform.rotation = pois.CurrentPosition.transform.rotation;
                    Player.LocalPlayer.SetPOIsEnabled(false);
                    Player.LocalPlayer.MoveToNextPOI(()=> {
                        Player.LocalPlayer.DisableControllerLogic();
                        VRRig rig = BootstrapMainUI.Instance.CameraRig;
                        rig.transform.rotation = rig.InitialSpawnPoint.rotation;

                    });
                }
            }
        }
    }
}

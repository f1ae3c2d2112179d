/*
 * Singleton that tracks which controllers are shown and keeps a stack of the modal ones, fed by
 * Controller.Show and its close through RegisterController and UnregisterController. At Awake it
 * hides every controller flagged ShouldDisable and, in VR mode, turns the non-VR canvas into a
 * world-space panel placed on VRUIHolder. It also instantiates persistent controllers from
 * prefabs, polls ShouldClose each frame, and destroys each one once its hide finishes. The
 * Controllers property picks the VR or non-VR provider asset.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace RALRENOR.UI.Controllers
{
    public class ControllerManager : MonoBehaviour
    {
        public static ControllerManager Instance { get; private set; }
        public ControllerProviderSO VRControllers;
        public ControllerProviderSO NonVRControllers;
        //HACK: provide a bunch of controllers we should probably be more generic
        public CodexDataNavigation MainCodexPage;
        public BoxCollider VRUIHolder;
        public Canvas NonVRUICanvas;
        
        public ControllerProviderSO Controllers {
            get
            {
                // Chosen by the platform's UseVRControllers setting, which is read separately from
                // the isVRMode flag used elsewhere in this class.
                if(BootstrapMainUI.Instance.PlatformSettings.UseVRControllers)
                {
                    return VRControllers;
                }
                else
                {
                    return NonVRControllers;
                }
            }
        }

        private HashSet<Controller> m_allControllers = new HashSet<Controller>();
        private List<PersistentController> m_persistentControllers = new List<PersistentController>();

        private Stack<Controller> m_modalStack = new Stack<Controller>();

        private void Awake()
        {
            // Instance is set first so the Hide calls below can unregister through it.
            Instance = this;
            _hideAllControllers();

            // Setup the UI controller positions
            if (BootstrapMainUI.Instance.isVRMode)
            {
                NonVRUICanvas.renderMode = RenderMode.WorldSpace;

                NonVRUICanvas.transform.position = VRUIHolder.transform.position;
                float w = VRUIHolder.transform.localScale.x;
                float h = VRUIHolder.transform.localScale.y;
                // Canvas scale follows the holder's scale: a holder of 4 by 1.44 gives 0.002 on
                // every axis, with z following the height.
                Vector3 scale = new Vector3(w / 2000.0f, h / 720.0f, h / 720.0f);

                NonVRUICanvas.transform.localRotation = VRUIHolder.transform.localRotation;
                
                NonVRUICanvas.transform.localScale = scale;
            }
            else
            {
                NonVRUICanvas.renderMode = RenderMode.ScreenSpaceCamera;
            }
            // The holder is hidden in both modes after serving as a placement reference.
            VRUIHolder.gameObject.SetActive(false);
        }

        public void Update()
        {
            // Controllers are collected first and hidden after the loop, because a Hide without a
            // transition runs the finish callback at once and removes entries from
            // m_persistentControllers.
            List<PersistentController> removeList = null;
            for (int i=0; i<m_persistentControllers.Count; ++i)
            {
                PersistentController controller = m_persistentControllers[i];
                if (controller.ShouldClose())
                {
                    // lazy so only if needed
                    if (removeList == null) { removeList = new List<PersistentController>(); }
                    removeList.Add(controller);
                }
            }

            if (removeList != null)
            {
                for (int i=0; i<removeList.Count; ++i)
                {
                    removeList[i].Hide(_persistentControllerFinishedHiding);
                }
            }
        }
        
        private void _persistentControllerFinishedHiding(Controller ctrl)
        {
            m_persistentControllers.Remove((PersistentController)ctrl);
            Destroy(ctrl.gameObject);
        }


        public void AddPersistentController(GameObject prefab) 
        {
            GameObject newController = Instantiate(prefab, Vector3.zero, Quaternion.identity);
            
            // In VR the instance keeps its world position under this manager; otherwise it is laid
            // out under the canvas with worldPositionStays false.
            if(BootstrapMainUI.Instance.isVRMode)
            {
                newController.transform.SetParent(this.transform);
            }
            else
            {
                newController.transform.SetParent(NonVRUICanvas.transform, false);
            }
            
            PersistentController controller = newController.GetComponent<PersistentController>();
            if (controller == null)
            {
                throw new Exception("Tried to AddPersistentController with a prefab that doesn't contain a persistent controller at top level");
            }
            m_persistentControllers.Add(controller);
            controller.Show();
        }

        public void RegisterController(Controller controller)
        {
            // Repeat registrations are ignored, so a modal controller is pushed only once per
            // showing.
            if (m_allControllers.Contains(controller))
            {
                return;
            }
            else
            {
                if (controller.IsModal())
                {
                    m_modalStack.Push(controller);
                }
                m_allControllers.Add(controller);
            }
        }

        public void UnregisterController(Controller controller)
        {
            // Pops only when the controller is on top of the stack; a modal closed out of order
            // leaves the stack untouched but is still removed from the set.
            if (controller.IsModal() && m_modalStack.Count > 0 && controller == m_modalStack.Peek())
            {
                m_modalStack.Pop();
            }
            m_allControllers.Remove(controller);
        }

        private void _hideAllControllers()
        {
            // FindObjectsOfTypeAll also returns inactive controllers, which FindObjectsOfType
            // would skip.
            Controller[] controllers = Resources.FindObjectsOfTypeAll<Controller>();
            for (int i=0; i<controllers.Length; ++i)
            {
                if(controllers[i].ShouldDisable)
                {
                    controllers[i].Hide();
                }
            }
        }
    }
}

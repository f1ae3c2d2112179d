/*
 * Drives one chooser card as a 3D object with a rigged card base and an instantiated unit model.
 * SetModel builds the model and collects the renderers, which SetTeam and SignalAvailability then
 * work on through a parallel list of material swappers. Highlight and selection both drive one
 * Animator bool. Selection also fills the widget's single shared tooltip instead of instantiating
 * one. Init finds rig bones by name, so it depends on the card prefab's hierarchy.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.VR;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.Animations;

namespace RALRENOR
{
    /// <summary>
    /// Visual information and animation for a ChooserWidgetElement with a 3D spatial UI.
    /// </summary>
    public class ChooserWidgetElementVisualsVR : ChooserWidgetElementVisualsBase
    {
        public ChooserWidgetElementInfoBar InfoBar;

        public Shader UnavailableShader;

        private GameObject m_model;
        Animator m_modelAnimator;
        /// <summary>
        /// Index-aligned with m_swappers: entry i of one belongs to entry i of the other. Both are
        /// rebuilt together in _setupMeshRenderers.
        /// </summary>
        private List<Renderer> m_meshRenderers;
        private List<MaterialSwapper> m_swappers;
        private ParticleSystem[] m_particleEmitters;

        /// <summary>
        /// Hashes of "Highlight_Idle" and "Closed", kept separate from the 2D class's statics, so
        /// the two visuals can use different Animator parameter names.
        /// </summary>
        static int s_highlightHash;
		static int s_closedHash;
		static bool s_hasCalculatedHashes;

        #region ChooserWidgetElementVisualsBase

        public override void Init()
        {
            if (m_infoBar == null)
            {
                // The info bar rides on the rig's base bone so it moves with the card animation.
                Transform baseBone = transform.FindDeepChild("cardbases_rig:BaseBone");
                
                m_infoBar = Instantiate(InfoBar, baseBone);
            }

            var highlight = GetHighlightTransform();
            // Reparenting the recharge timer to the flag-bar bone makes it follow the highlight
            // motion.
            this.RechargeTimer.transform.SetParent(highlight);

            _calculateHashes();
            m_animator = GetComponent<Animator>();
        }

        public override void SetTeam(God god)
        {
            // Uses m_meshRenderers, so SetModel must have run first. Materials are cached under
            // the team color's name before the team color is applied to them.
            SingletonBehaviour<MaterialCacheManager>.Instance.CacheMaterialOnRenderers(m_meshRenderers, god.TeamColor.ToString());
            TeamColors.SetTeamColorOnRenderers(m_meshRenderers, god.TeamColor);
        }

        public override void SetModel(GameObject m, Vector3 offset)
        {
            if (m != null)
            {
                var parent = UnitPositionLocator;
                m_model = Instantiate(m, parent);
                m_model.AddComponent<DummyAnimEventListener>();
                // Scale and rotation come from the card; only the position offset comes from the
                // caller.
                m_model.transform.localScale = m_card.ModelScaleVR;
                m_model.transform.localPosition = offset;
                m_model.transform.localRotation = Quaternion.Euler(m_card.ModelRotationVR);
                var renderers = m_model.GetComponentsInChildren<SkinnedMeshRenderer>();
                if (renderers != null)
                {
                    for (int i = 0; i < renderers.Length; ++i)
                    {
                        // Light and reflection probes are switched off for every skinned mesh of
                        // the model.
                        renderers[i].lightProbeUsage = LightProbeUsage.Off;
                        renderers[i].reflectionProbeUsage = ReflectionProbeUsage.Off;
                    }
                }

                m_modelAnimator = m_model.GetComponent<Animator>();
                if (m_modelAnimator != null)
                {
                    // Swaps in the card's animator controller when the model has an Animator.
                    m_modelAnimator.runtimeAnimatorController = m_card.OverrideController;
                }

                m_model.UpdateLayerRecursively(8);
            }

            // Runs even when no model is given, so the renderer and swapper lists always exist
            // afterwards.
            _setupMeshRenderers();

        }

        public override Transform GetHighlightTransform()
        {
            return transform.FindDeepChild("cardbases_rig:FlagBarBone");
        }

        public override void SignalAvailability(bool availability)
        {

            m_infoBar.SetType(m_card.Data.EntityType);
            m_infoBar.SetSpawnCost((int)m_card.Data.MatchSpawnCost());

            // Restoring calls every swapper and re-enables all particle systems. Disabling touches
            // only renderers whose swapper does not report IsInstanced: it gives each such
            // renderer an instance through its swapper, sets UnavailableShader on it and hides the
            // particles.
            int meshCount = m_swappers.Count;
            if (availability)
            {
                for (int i = 0; i < meshCount; i++)
                {
                    m_swappers[i].RestoreSharedMatMaterial();
                    
                    if(m_particleEmitters != null)
                    {
                        for(int j=0; j<this.m_particleEmitters.Length; ++j)
                        {
                            this.m_particleEmitters[j].gameObject.SetActive(true);
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < meshCount; i++)
                {
                    if (!m_swappers[i].IsInstanced)
                    {
                        m_swappers[i].SetMaterialInstance(m_meshRenderers[i]);
                        m_meshRenderers[i].sharedMaterial.shader = UnavailableShader;
                        if(m_particleEmitters != null)
                        {
                            for(int j=0; j<this.m_particleEmitters.Length; ++j)
                            {
                                this.m_particleEmitters[j].gameObject.SetActive(false);
                            }
                        }
                    }
                }
            }
        }

        public override void SignalHighlighted(bool isHighlighted)
        {
            m_animator.SetBool(s_highlightHash, isHighlighted);
        }

        public override void SignalSelected(bool isSelected)
        {
            // Selection reuses the highlight parameter, so selected and highlighted look the same
            // here.
            m_animator.SetBool(s_highlightHash, isSelected);
            // The tooltip is shown only while the widget is neither closed nor closing.
            if (isSelected && m_widget.IsClosedOrClosing() == false)
            {
                ShowTooltip();
            }
        }

        public override void SignalClosing()
        {
            m_animator.SetTrigger(s_closedHash);
        }

        protected override void _updateCardData()
        {
            m_infoBar.SetType(m_card.Data.EntityType);
            m_infoBar.SetSpawnCost((int)m_card.Data.MatchSpawnCost());
        }

        #endregion

        private void _setupMeshRenderers()
        {
            m_meshRenderers = GetComponentsInChildren<Renderer>().ToList();
            // Renderers on objects named with the "unit_level_" or "FlagCard" prefixes are left
            // out, so availability and team coloring never touch them.
            m_meshRenderers.RemoveAll(r => r.gameObject.name.StartsWith("unit_level_") || r.gameObject.name.StartsWith("FlagCard"));
            int meshCount = m_meshRenderers.Count;
            m_swappers = new List<MaterialSwapper>(meshCount);
            for (int i = 0; i < meshCount; i++)
            {
                m_swappers.Add(new MaterialSwapper());
            }
            // Collects every particle system under the card, model included, for
            // SignalAvailability to toggle.
            m_particleEmitters = GetComponentsInChildren<ParticleSystem>();
        }

        private static void _calculateHashes()
        {
            if(s_hasCalculatedHashes)
            {
                return;
            }

            s_highlightHash = Animator.StringToHash("Highlight_Idle");
            s_closedHash = Animator.StringToHash("Closed");
            s_hasCalculatedHashes = true;
        }

        public override void ToggleDisabledAppearance(bool disabled)
        {
            this.SignalAvailability(!disabled);
        }

        public override void ShowTooltip()
        {
            if(LocalSettings.HUDData.expanded_tooltips == true)
            {
                // Fills the widget's one shared tooltip, only when expanded tooltips are on and
                // only for a non-mercenary widget; no instance is created or destroyed per card.
                ChooserWidgetVR widget = (ChooserWidgetVR)m_widget;
                if (widget.IsMercenaryWidget == false)
                {
                    widget.Tooltip.gameObject.SetActive(true);
                    widget.Tooltip.SetupFromCardData(m_card.Data);
                }
            }
        }

        public override void DestroyToolTip()
        {
        }

        public override void GamePaused()
        {
            
        }
    }
}

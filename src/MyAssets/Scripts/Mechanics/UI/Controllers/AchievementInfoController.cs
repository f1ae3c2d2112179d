/*
 * Fills one achievement row: localized title and description, a progress fraction, and an icon
 * whose highlight depends on completion. SetProgress stores completion and SetIcon reads it, so
 * SetProgress must run first for the highlight to match.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
    public class AchievementInfoController : InfoController
    {
        public TextMeshProUGUI AchievementTitle = null;
        public TextMeshProUGUI AchievementDescription = null;
        public Image AchievementIcon = null;
        public Image AchievementIconHighlight = null;

        public TextMeshProUGUI Progress = null;

        private bool m_completed = false;

        public void SetProgress( int progress, int maxProgress, bool completed )
        {
            // A max of 0 is shown as a single step: 0/1 until completed, then 1/1.
            if( maxProgress == 0 ) {
                Progress.SetText( (completed ? 1 : 0) + "/1" );
            } else {
                Progress.SetText( progress + "/" + maxProgress );
            }

            m_completed = completed;
        }

        public void SetDescription( string descriptionKey )
        {
            if( AchievementDescription ) {
                AchievementDescription.SetLocTerm( descriptionKey );
            }
        }

        public void SetIcon( AchievementIcons.AchievementIconPair pair )
        {
            if( AchievementIcon ) {
                AchievementIcon.sprite = pair.NormalIcon;
                if( AchievementIconHighlight ) {
                    // The highlight shows only for a completed achievement. Otherwise it is hidden
                    // and keeps its old sprite.
                    AchievementIconHighlight.gameObject.SetActive( m_completed );
                    if( m_completed ) {
                        AchievementIconHighlight.sprite = pair.HighlightIcon;
                    }
                }
            }
        }

        public void SetTitle( string title )
        {
            if( AchievementTitle ) {
                AchievementTitle.SetLocTerm( title );
            }
        }

    }
}

/*
 * Connects the audio settings menu's increase and decrease buttons for five volume channels to the
 * stored LocalSettings audio values. The constructor copies each stored volume, truncated to int,
 * into m_volumeValues, shows it in the matching label and registers ten handlers. Each press steps
 * that channel's int by one and wraps it into 0–11 with _wrappingClamp. It then writes the value
 * back to LocalSettings, applies it and refreshes the label. m_volumeValues is the working copy
 * the buttons change; LocalSettings gets a new value only after a press.
 */
using TMPro;
using RALRENOR.UI.Controllers;

namespace RALRENOR
{
    public class AudioSettingsHandlers
    {
        private AudioSettingsController m_audioController;
        /// <summary>
        /// Indexed by ChangeableVolumes; MAX aliases the last member, so MAX + 1 gives exactly one
        /// slot per channel, five in all.
        /// </summary>
        private int[] m_volumeValues = new int[(int)ChangeableVolumes.MAX + 1];
        
        public AudioSettingsHandlers(AudioSettingsController controller)
        {
            m_audioController = controller;
            // The cast truncates stored floats, so 7.9 shows as 7. A stored value above 11 becomes
            // 0 on the next press in either direction, and one below 0 becomes 11.
            m_volumeValues[(int)ChangeableVolumes.Master] = (int)LocalSettings.AudioData.MasterVolume;
            m_volumeValues[(int)ChangeableVolumes.Music] = (int)LocalSettings.AudioData.MusicVolume;
            m_volumeValues[(int)ChangeableVolumes.Voice] = (int)LocalSettings.AudioData.VoiceVolume;
            m_volumeValues[(int)ChangeableVolumes.SFX] = (int)LocalSettings.AudioData.SFXVolume;
            m_volumeValues[(int)ChangeableVolumes.Commentator] = (int)LocalSettings.AudioData.CommentatorVolume;
            
            // Labels show the integer working copies, not the raw stored floats.
            controller.MasterVolumeValueText.text = m_volumeValues[(int)ChangeableVolumes.Master].ToString();
            controller.MusicVolumeValueText.text= m_volumeValues[(int)ChangeableVolumes.Music].ToString();
            controller.SFXVolumeValueText.text= m_volumeValues[(int)ChangeableVolumes.SFX].ToString();
            controller.VoiceVolumeValueText.text = m_volumeValues[(int)ChangeableVolumes.Voice].ToString();
            controller.CommentatorVolumeValueText.text = m_volumeValues[(int)ChangeableVolumes.Commentator].ToString();

            controller.AddEventHandler(AudioSettingsController.Event.IncreaseMasterVolumePressed, _onMasterVolumeIncreasedPressed);
            controller.AddEventHandler(AudioSettingsController.Event.DecreaseMasterVolumePressed, _onMasterVolumeDecreasedPressed);
            controller.AddEventHandler(AudioSettingsController.Event.IncreaseMusicVolumePressed, _onMusicVolumeIncreasedPressed);
            controller.AddEventHandler(AudioSettingsController.Event.DecreaseMusicVolumePressed, _onMusicVolumeDecreasedPressed);
            controller.AddEventHandler(AudioSettingsController.Event.IncreaseSFXVolumePressed, _onSFXVolumeIncreasedPressed);
            controller.AddEventHandler(AudioSettingsController.Event.DecreaseSFXVolumePressed, _onSFXVolumeDecreasedPressed);
            controller.AddEventHandler(AudioSettingsController.Event.IncreaseVoiceVolumePressed, _onVoiceVolumeIncreasedPressed);
            controller.AddEventHandler(AudioSettingsController.Event.DecreaseVoiceVolumePressed, _onVoiceVolumeDecreasedPressed);
            controller.AddEventHandler(AudioSettingsController.Event.IncreaseCommentatorVolumePressed, _onCommentatorVolumeIncreasedPressed);
            controller.AddEventHandler(AudioSettingsController.Event.DecreaseCommentatorVolumePressed, _onCommentatorVolumeDecreasedPressed);
        }


        #region Volume Changers Handlers
        
        /// <summary>
        /// Member order sets the array slots. MAX must equal the last member for the array to cover
        /// every channel, so a new channel needs MAX moved onto it.
        /// </summary>
        private enum ChangeableVolumes
        {
            Master,
            Music,
            SFX,
            Voice,
            Commentator,
            MAX = Commentator
        }
        
        /// <summary>
        /// All ten button handlers follow this pattern: step the working int, wrap it, then push it
        /// out. The source controller argument is not read.
        /// </summary>
        private void _onMasterVolumeIncreasedPressed(Controller source)
        {
            // Example: at 11 an increase gives 12, which the wrap turns into 0.
            m_volumeValues[(int)ChangeableVolumes.Master]++;
            _wrappingClamp(ChangeableVolumes.Master);
            _onMasterVolumeChanged(m_volumeValues[(int)ChangeableVolumes.Master]);
        }

        private void _onMasterVolumeDecreasedPressed(Controller source)
        {
            // Example: at 0 a decrease gives -1, which the wrap turns into 11.
            m_volumeValues[(int)ChangeableVolumes.Master]--;
            _wrappingClamp(ChangeableVolumes.Master);
            _onMasterVolumeChanged(m_volumeValues[(int)ChangeableVolumes.Master]);
        }

        /// <summary>
        /// Receives the already wrapped int widened to float, so after any press the stored volume
        /// is a whole number from 0 to 11.
        /// </summary>
        private void _onMasterVolumeChanged(float val)
        {
            LocalSettings.AudioData.MasterVolume = val;
            LocalSettings.AudioData.ApplyMasterVolume();
            m_audioController.MasterVolumeValueText.text = ((int)val).ToString();
        }
        
        /// <summary>
        /// Same step, wrap and apply flow as Master, on the Music slot.
        /// </summary>
        private void _onMusicVolumeIncreasedPressed(Controller source)
        {
            m_volumeValues[(int)ChangeableVolumes.Music]++;
            _wrappingClamp(ChangeableVolumes.Music);
            _onMusicVolumeChanged(m_volumeValues[(int)ChangeableVolumes.Music]);
        }

        private void _onMusicVolumeDecreasedPressed(Controller source)
        {
            m_volumeValues[(int)ChangeableVolumes.Music]--;
            _wrappingClamp(ChangeableVolumes.Music);
            _onMusicVolumeChanged(m_volumeValues[(int)ChangeableVolumes.Music]);
        }

        /// <summary>
        /// Writes the stored value first, then calls ApplyMusicVolume and updates the label.
        /// </summary>
        private void _onMusicVolumeChanged(float val)
        {
            LocalSettings.AudioData.MusicVolume = val;
            LocalSettings.AudioData.ApplyMusicVolume();
            m_audioController.MusicVolumeValueText.text = ((int)val).ToString();
        }

        /// <summary>
        /// Same flow as Master, on the SFX slot.
        /// </summary>
        private void _onSFXVolumeIncreasedPressed(Controller source)
        {
            m_volumeValues[(int)ChangeableVolumes.SFX]++;
            _wrappingClamp(ChangeableVolumes.SFX);
            _onSFXVolumeChanged(m_volumeValues[(int)ChangeableVolumes.SFX]);
        }

        private void _onSFXVolumeDecreasedPressed(Controller source)
        {
            m_volumeValues[(int)ChangeableVolumes.SFX]--;
            _wrappingClamp(ChangeableVolumes.SFX);
            _onSFXVolumeChanged(m_volumeValues[(int)ChangeableVolumes.SFX]);
        }

        private void _onSFXVolumeChanged(float val)
        {
            LocalSettings.AudioData.SFXVolume = val;
            LocalSettings.AudioData.ApplySFXVolume();
            m_audioController.SFXVolumeValueText.text = ((int)val).ToString();
        }
        
        /// <summary>
        /// Same flow as Master, on the Voice slot.
        /// </summary>
        private void _onVoiceVolumeIncreasedPressed(Controller source)
        {
            m_volumeValues[(int)ChangeableVolumes.Voice]++;
            _wrappingClamp(ChangeableVolumes.Voice);
            _onVoiceVolumeChanged(m_volumeValues[(int)ChangeableVolumes.Voice]);
        }

        private void _onVoiceVolumeDecreasedPressed(Controller source)
        {
            m_volumeValues[(int)ChangeableVolumes.Voice]--;
            _wrappingClamp(ChangeableVolumes.Voice);
            _onVoiceVolumeChanged(m_volumeValues[(int)ChangeableVolumes.Voice]);
        }

        private void _onVoiceVolumeChanged(float val)
        {
            LocalSettings.AudioData.VoiceVolume = val;
            LocalSettings.AudioData.ApplyVoiceVolume();
            m_audioController.VoiceVolumeValueText.text = ((int)val).ToString();
        }
        
        /// <summary>
        /// Same flow as Master, on the Commentator slot.
        /// </summary>
        private void _onCommentatorVolumeIncreasedPressed(Controller source)
        {
            m_volumeValues[(int)ChangeableVolumes.Commentator]++;
            _wrappingClamp(ChangeableVolumes.Commentator);
            _onCommentatorVolumeChanged(m_volumeValues[(int)ChangeableVolumes.Commentator]);
        }

        private void _onCommentatorVolumeDecreasedPressed(Controller source)
        {
            m_volumeValues[(int)ChangeableVolumes.Commentator]--;
            _wrappingClamp(ChangeableVolumes.Commentator);
            _onCommentatorVolumeChanged(m_volumeValues[(int)ChangeableVolumes.Commentator]);
        }

        private void _onCommentatorVolumeChanged(float val)
        {
            LocalSettings.AudioData.CommentatorVolume = val;
            LocalSettings.AudioData.ApplyCommentatorVolume();
            m_audioController.CommentatorVolumeValueText.text = ((int)val).ToString();
        }
        #endregion
        
        //wraps the volume levels from 0-11 (as those are the values displayed to the user).
        private void _wrappingClamp(ChangeableVolumes index)
        {
            // Any value above 11 goes to 0 and any value below 0 goes to 11, not just 12 and -1.
            // In-range values are left untouched.
            if (m_volumeValues[(int)index] > 11)
            {
                m_volumeValues[(int)index] = 0;
                return;
            }
            if (m_volumeValues[(int)index] < 0)
            {
                m_volumeValues[(int)index] = 11;
                return;
            }
        }
    }
}

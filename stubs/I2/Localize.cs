// Stand-in for I2 Localization components and helpers (namespace I2.Loc): Localize (puts the translation of
// its term, with parameters applied, into the text of a component on its object: any component with a
// writable string property "text", such as TextMeshPro or UI.Text), LocalizationParamsManager (named
// parameters of one object), RegisterGlobalParameters (base of the game's global parameter source),
// LocalizedString and ScriptLocalization (the terms the scripts read by name).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        internal static readonly List<Localize> s_live = new List<Localize>();

        public string mTerm = string.Empty;
        public string mTermSecondary = string.Empty;

        [NonSerialized] public string FinalTerm;
        [NonSerialized] public string LastLocalizedLanguage;

        public string Term
        {
            get { return mTerm; }
            set { SetTerm(value); }
        }

        public void SetTerm(string primary)
        {
            SetTerm(primary, null);
        }

        public void SetTerm(string primary, string secondary)
        {
            if (primary != null)
            {
                mTerm = primary;
                FinalTerm = primary;
            }
            if (secondary != null)
            {
                mTermSecondary = secondary;
            }
            OnLocalize(true);
        }

        private void OnEnable()
        {
            if (!s_live.Contains(this))
            {
                s_live.Add(this);
            }
            OnLocalize();
        }

        private void OnDisable()
        {
            s_live.Remove(this);
        }

        private void OnDestroy()
        {
            s_live.Remove(this);
        }

        // Writes the translation of the term into the object's text; without Force only while active.
        public void OnLocalize(bool Force = false)
        {
            // Unlike I2, this stub goes on even when no language is loaded, and the text then
            // becomes the term itself. It also does not skip a non-forced call when
            // LastLocalizedLanguage already equals the current language.
            if (!Force && !isActiveAndEnabled)
            {
                return;
            }
            if (string.IsNullOrEmpty(mTerm))
            {
                return;
            }
            FinalTerm = mTerm;
            string translation = LocalizationManager.GetTranslation(mTerm, true, 0, true, false, null, null);
            LocalizationManager.ApplyLocalizationParams(ref translation, gameObject);
            LastLocalizedLanguage = LocalizationManager.CurrentLanguage;
            _setText(translation);
        }

        /// <summary>
        /// Writes to the first other component that has a public, writable string property named
        /// text. I2 uses a dedicated target for each component type and also applies mTermSecondary
        /// as a font or material; this stub stores mTermSecondary but never reads it.
        /// </summary>
        private void _setText(string value)
        {
            foreach (Component component in GetComponents<Component>())
            {
                if (component == null || component == this)
                {
                    continue;
                }
                PropertyInfo text = component.GetType().GetProperty("text", BindingFlags.Instance | BindingFlags.Public, null, typeof(string), Type.EmptyTypes, null);
                if (text != null && text.CanWrite)
                {
                    text.SetValue(component, value, null);
                    return;
                }
            }
        }
    }

    public class LocalizationParamsManager : MonoBehaviour, ILocalizationParamsManager
    {
        [Serializable]
        public struct ParamValue
        {
            public string Name;
            public string Value;
        }

        public List<ParamValue> _Params = new List<ParamValue>();
        public bool _IsGlobalManager;

        public string GetParameterValue(string ParamName)
        {
            if (_Params != null)
            {
                foreach (ParamValue param in _Params)
                {
                    if (param.Name == ParamName)
                    {
                        return param.Value;
                    }
                }
            }
            return null;
        }

        // Sets a parameter; with localize, the Localize component of this object is updated at once.
        public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
        {
            bool found = false;
            for (int i = 0; i < _Params.Count; i++)
            {
                if (_Params[i].Name == ParamName)
                {
                    ParamValue param = _Params[i];
                    param.Value = ParamValue;
                    _Params[i] = param;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                _Params.Add(new ParamValue { Name = ParamName, Value = ParamValue });
            }
            if (localize)
            {
                OnLocalize();
            }
        }

        public void OnLocalize()
        {
            Localize localize = GetComponent<Localize>();
            if (localize != null)
            {
                localize.OnLocalize(true);
            }
        }

        public virtual void OnEnable()
        {
            if (_IsGlobalManager && !LocalizationManager.ParamManagers.Contains(this))
            {
                LocalizationManager.ParamManagers.Add(this);
                LocalizationManager.LocalizeAll(true);
            }
        }

        public virtual void OnDisable()
        {
            if (_IsGlobalManager)
            {
                LocalizationManager.ParamManagers.Remove(this);
            }
        }
    }

    // Base of a global parameter source: registered while enabled; subclasses answer GetParameterValue.
    public abstract class RegisterGlobalParameters : MonoBehaviour, ILocalizationParamsManager
    {
        public virtual void OnEnable()
        {
            if (!LocalizationManager.ParamManagers.Contains(this))
            {
                LocalizationManager.ParamManagers.Add(this);
                LocalizationManager.LocalizeAll(true);
            }
        }

        public virtual void OnDisable()
        {
            LocalizationManager.ParamManagers.Remove(this);
        }

        public virtual string GetParameterValue(string ParamName)
        {
            return null;
        }
    }

    [Serializable]
    public struct LocalizedString
    {
        public string mTerm;
        public bool mRTL_IgnoreArabicFix;
        public int mRTL_MaxLineLength;
        public bool mRTL_ConvertNumbers;
        public bool m_DontLocalizeParameters;

        public LocalizedString(string term)
        {
            mTerm = term;
            mRTL_IgnoreArabicFix = false;
            mRTL_MaxLineLength = 0;
            mRTL_ConvertNumbers = false;
            m_DontLocalizeParameters = false;
        }

        public override string ToString()
        {
            string translation = LocalizationManager.GetTranslation(mTerm, !mRTL_IgnoreArabicFix, mRTL_MaxLineLength, !mRTL_ConvertNumbers, true, null, null);
            LocalizationManager.ApplyLocalizationParams(ref translation, !m_DontLocalizeParameters);
            return translation;
        }
    }

    // The terms the scripts read by name.
    public static class ScriptLocalization
    {
        public static string MNU_Play
        {
            get { return LocalizationManager.GetTranslation("MNU_Play"); }
        }

        public static string MNU_Practice
        {
            get { return LocalizationManager.GetTranslation("MNU_Practice"); }
        }

        public static string MNU_Metres
        {
            get { return LocalizationManager.GetTranslation("MNU_Metres"); }
        }
    }
}

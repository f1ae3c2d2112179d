using System;
using UnityEngine;

namespace RALRENOR
{
	/// <summary>
	/// The rebindable keyboard map of the desktop (non-VR) controls, saved in LocalSettings.json.
	/// LocalSettings fills it with its default keys merged with the saved ones; the key-mapping screen changes one
	/// key at a time. While the chat input or the rebind screen has focus the bindings are off: every semantic
	/// then reads KeyCode.None, which no key press matches.
	/// </summary>
	[Serializable]
	public class KeyMappingsData
	{
		/// <summary>What a key does.</summary>
		public enum KeySemantic
		{
			CamMoveForward,
			CamMoveBackward,
			CamMoveLeft,
			CamMoveRight,
			CamMoveUp,
			CamMoveDown,
			ViewMasksOrArenaScreen,
			CycleSelectionForward,
			CycleSelectionBackward,
			TowerToggle,
			PrevView,
			NextView,
			MinimapToggle,
			MinimapPosition,
			Slot1,
			Slot2,
			Slot3,
			Slot4,
			Slot5,
			Slot6,
			Slot7,
			Slot8,
			PushToTalk
		}

		/// <summary>One binding: the semantic, the localization term of its name, and its key.</summary>
		[Serializable]
		public class KeyMapping
		{
			public KeySemantic Semantic;
			public string MappingNameTerm;
			public KeyCode Key;

			public KeyMapping()
			{
			}

			public KeyMapping(KeySemantic semantic, string localizeTerm, KeyCode key)
			{
				Semantic = semantic;
				MappingNameTerm = localizeTerm;
				Key = key;
			}
		}

		public KeyMapping[] KeyMappings;

		[NonSerialized]
		private bool m_keysDisabled;

		/// <summary>The key bound to the semantic; KeyCode.None while the bindings are off or when it has no key.</summary>
		public KeyCode GetKeyForSemantic(KeySemantic semantic)
		{
			if (m_keysDisabled)
			{
				return KeyCode.None;
			}

			KeyMapping mapping = _find(semantic);
			return mapping != null ? mapping.Key : KeyCode.None;
		}

		/// <summary>Binds the semantic to another key (conflicts are the key-mapping screen's to mark).</summary>
		public void ChangeKeyForSemantic(KeySemantic semantic, KeyCode key)
		{
			KeyMapping mapping = _find(semantic);
			if (mapping != null)
			{
				mapping.Key = key;
			}
		}

		/// <summary>Turns the bindings back on.</summary>
		public void EnableKeys()
		{
			m_keysDisabled = false;
		}

		/// <summary>Turns the bindings off, e.g. while text is typed into the chat.</summary>
		public void DisableKeys()
		{
			m_keysDisabled = true;
		}

		private KeyMapping _find(KeySemantic semantic)
		{
			if (KeyMappings == null)
			{
				return null;
			}

			for (int i = 0; i < KeyMappings.Length; i++)
			{
				if (KeyMappings[i] != null && KeyMappings[i].Semantic == semantic)
				{
					return KeyMappings[i];
				}
			}
			return null;
		}
	}
}

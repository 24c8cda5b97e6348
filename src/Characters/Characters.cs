/*
 * Defines the character data assets: a sheet holding a display name, sprite and animation prefix,
 * a list value and a reference typed to sheets, and a table that maps sheets to audio clips.
 * Callers look up a sheet's sound by passing the sheet itself.
 */
using System;
using System.Collections.Generic;
using Rentetor.Tools.References;
using UnityEngine;
using Values;

namespace Rentetor.MetalSlug.Characters
{
    public class CharacterSheet : ScriptableObject
    {
        [SerializeField] string _displayName;
        [SerializeField] Sprite _sprite;
        /// <summary>
        /// The id of the character's animation tables.
        /// </summary>
        [SerializeField] string _prefix;

        public string DisplayName => _displayName;
        public Sprite Sprite => _sprite;
        public string Prefix => _prefix;
    }

    /// <summary>
    /// The characters the player has.
    /// </summary>
    public class CharacterList : ListValue<CharacterSheet> { }

    public class CharacterReference : Reference<CharacterSheet> { }

    /// <summary>
    /// The sound each character plays.
    /// </summary>
    public class CharacterAudioEventTable : ScriptableObject
    {
        [Serializable]
        class Entry
        {
            public CharacterSheet sheet;
            public AudioClip audioEvent;
        }

        [SerializeField] List<Entry> _entries;

        public bool TryGetValue(CharacterSheet sheet, out AudioClip audioEvent)
        {
            // Find returns the first matching entry, so with duplicate sheets the earlier one
            // wins. No match gives null through the ?. step.
            audioEvent = _entries.Find(e => e.sheet == sheet)?.audioEvent;
            // The clip converts to bool through Unity's object test, so a missing entry, a null
            // clip and a destroyed clip all return false.
            return audioEvent;
        }
    }
}

/*
 * Asset that holds the team as a list of character slots. Init rebuilds the list with the given
 * number of empty slots. The query and edit methods scan the slots in order. Changing a slot's
 * sheet first runs that slot's own update callbacks and then raises the list-level change
 * notification.
 */
using System.Collections.Generic;
using Rentetor.MetalSlug.Characters;
using Values;
using UnityEngine;

namespace Rentetor.MetalSlug.TeamSelection {
    [CreateAssetMenu(fileName = "TeamConfig", menuName = "MetalSlug/Team Selection/TeamConfig")]
    public class TeamConfig : ListValue<CharacterConfig> {
        public void Init(int count) {
            // The existing list is reused and cleared when present. With a count of 0 the team
            // ends up empty.
            if (_value == null) {
                _value = new List<CharacterConfig>(count);
            } else {
                _value.Clear();
            }

            for (int i = 0; i < count; i++) {
                _value.Add(new CharacterConfig());
            }

            CallOnValueChanged();
        }

        /// <summary>
        /// True only when every slot has a sheet, so an empty team also counts as complete.
        /// </summary>
        public bool GetIsComplete() {
            foreach (CharacterConfig config in _value) {
                if (!config.IsComplete) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A null sheet never matches, even though empty slots hold null.
        /// </summary>
        public bool Contains(CharacterSheet characterSheet) {
            if (characterSheet == null) {
                return false;
            }

            foreach (CharacterConfig config in _value) {
                if (config != null && characterSheet == config.Sheet) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears only the first slot that holds the sheet. A null argument matches the first empty
        /// slot, clears it again and still returns true.
        /// </summary>
        public bool TryRemove(CharacterSheet characterSheet) {
            foreach (CharacterConfig config in _value) {
                if (config != null && characterSheet == config.Sheet) {
                    config.Sheet = null;
                    CallOnValueChanged();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each slot raises its own update callback, and a single list notification follows at the
        /// end.
        /// </summary>
        public void ClearSheets() {
            foreach (CharacterConfig config in _value) {
                config.Sheet = null;
            }

            CallOnValueChanged();
        }
    }
}

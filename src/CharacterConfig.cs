/*
 * Holds the character sheet chosen for one team slot and tells registered listeners whenever the
 * slot changes. Setting Sheet or calling Reset both assign the field and then run the update
 * callbacks. This lets any view subscribed through RegisterUpdateCallback refresh itself. Sprite
 * and DisplayName return null while no sheet is assigned.
 */
using System;
using Rentetor.MetalSlug.Characters;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.MetalSlug.TeamSelection {
    [Serializable]
    public class CharacterConfig : ISelectable, IUpdateable, IUpdateable<Action> {
        [SerializeField] private CharacterSheet _sheet;

        public bool IsComplete => _sheet != null;

        public void Reset() {
            _sheet = null;
            CallUpdate();
        }

        public CharacterSheet Sheet {
            get => _sheet;
            set {
                _sheet = value;
                CallUpdate();
            }
        }

        private Action _onUpdate;

        public void CallUpdate() {
            _onUpdate?.Invoke();
        }

        /// <summary>
        /// A true toggle adds the callback and a false toggle removes it. The same delegate
        /// instance must be passed both times, or the removal has no effect.
        /// </summary>
        public void RegisterUpdateCallback(Action callback, bool toggle) {
            if (toggle) {
                _onUpdate += callback;
            } else {
                _onUpdate -= callback;
            }
        }

        public Sprite Sprite => _sheet ? _sheet.Sprite : null;
        public string DisplayName => _sheet ? _sheet.DisplayName : null;
    }
}

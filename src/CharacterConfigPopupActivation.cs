/*
 * Mirrors a popup's open state into a CharacterReference while this component is enabled. When the
 * popup opens, the reference is set to the selector item's sheet. When it closes, the reference is
 * cleared, but only if it still holds that same sheet.
 */
using UnityEngine;
using Rentetor.MetalSlug.Characters;
using Rentetor.Tools.GUI.Popups;
using System;

namespace Rentetor.MetalSlug.TeamSelection
{
    internal class CharacterConfigPopupActivation : MonoBehaviour
    {
        [SerializeField] private CharacterConfigSelectorItem _characterConfig;
        [SerializeField] private CharacterReference _characterReference;
        [SerializeField] private PopupTrigger _trigger;

        private Action<bool> _onPopupTriggerCallback;
        /// <summary>
        /// Cached so the same delegate instance is passed when listening and when stopping.
        /// </summary>
        private Action<bool> OnPopupTriggerCallback => _onPopupTriggerCallback ?? (_onPopupTriggerCallback = (v) => OnPopupTrigger(v));

        private void OnEnable()
        {
            Register(true);
        }

        private void OnDisable()
        {
            Register(false);
        }

        private void Register(bool toggle)
        {
            _trigger.Listen(OnPopupTriggerCallback, toggle);
        }

        private void OnPopupTrigger(bool isOpen)
        {
            // If any link from the item to its sheet is missing, the trigger is ignored.
            if (_characterConfig == null
            || _characterConfig.Item == null
            || _characterConfig.Item.Sheet == null) return;
            var sheet = _characterConfig.Item.Sheet;
            if (isOpen)
            {
                _characterReference.SetObject(sheet);
            }
            else
            {
                // The reference is cleared only when it still holds this sheet, so a sheet set by
                // another source meanwhile is kept.
                if (_characterReference.Object == sheet) _characterReference.SetObject(null);
            }
        }
    }
}

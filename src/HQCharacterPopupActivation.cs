/*
 * Keeps a shared character reference pointing at an HQ figure's sheet while a popup is open,
 * listening to the trigger only while enabled.
 */
using Rentetor.MetalSlug.Characters;
using Rentetor.Tools.GUI.Popups;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.MetalSlug.TeamSelection
{
    class HQCharacterPopupActivation : MonoBehaviour
    {
        [SerializeField] HQCharacter _hqCharacter;
        
        [SerializeField] CharacterReference _characterReference;

        [SerializeField] PopupTrigger _trigger;
        
        System.Action<bool> _onPopupTriggerCallback;
        System.Action<bool> OnPopupTriggerCallback => 
            _onPopupTriggerCallback ??= (v) => OnPopupTrigger(v);
        
        void OnEnable() => Register(true);
        void OnDisable() => Register(false);

        void Register(bool toggle)
        {
            _trigger.Listen(OnPopupTriggerCallback, toggle);
        }

        void OnPopupTrigger(bool isOpen)
        {
            if (_hqCharacter == null || _hqCharacter.CharacterSheet == null)
            {
                return;
            }
            
            var sheet = _hqCharacter.CharacterSheet;
            if (isOpen)
            {
                _characterReference.SetObject(sheet);
            }
            else 
            {
                // Clears the reference only if it still holds this sheet, so a sheet set by
                // another opener is left in place.
                if (_characterReference.Object == sheet)
                {
                    _characterReference.SetObject(null);
                }
            }
        }
    }
}

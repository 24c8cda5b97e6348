/*
 * FSM state controller for picking a single character. It shows the selector while the state is
 * prepared and hides it on cleanup. Any change reported by the selected character reference
 * requests the next state.
 */
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Characters.UI;
using Rentetor.Tools.FSM;
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Rentetor.MetalSlug.TeamSelection
{
    [AddComponentMenu("MetalSlug/Team Selection/Flow/CharacterSelectionController")]
    internal class CharacterSelectionController : StateController
    {
        [SerializeField] private CharacterReference _selectedCharacterReference;
        [SerializeField] private CharacterSelector _selector;

        private Action _onCharacterSelectCallback;
        /// <summary>
        /// Cached so registering and unregistering use the same delegate instance.
        /// </summary>
        private Action OnCharacterSelectCallback => _onCharacterSelectCallback ?? (_onCharacterSelectCallback = OnCharacterSelect);

        protected override void Prepare()
        {
            base.Prepare();
            _selector?.Show(true);
        }

        protected override void AdditionalRegister(bool toggle)
        {
            // Toggles the subscription to the selected character reference with the controller's
            // own registration.
            _selectedCharacterReference.Register(this, OnCharacterSelectCallback, toggle);
        }

        protected override void Activate()
        {

        }

        protected override void Deactivate()
        {

        }

        protected override void CleanUp()
        {
            _selector?.Show(false);
        }

        private void OnCharacterSelect()
        {
            // Any reported selection advances the state; the value itself is not checked here.
            TryRequestNextState();
        }
    }
}

/*
 * Shows the starting kit chosen for the character in the shown slot. SetUp reads the kit index
 * stored for that sheet in the runtime table, uses index 0 when none is stored, and fetches the
 * matching configuration. An empty slot clears the view. The element also listens to the runtime
 * table, so any kit change re-runs setup through ResetCurrent.
 */
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Characters.UI;
using Rentetor.Tools;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.MetalSlug.TeamSelection {
    internal class CharacterConfigStartingKitView : CharacterConfigUiElement {
        [SerializeField] private CharacterStartingConfigurationsTable _startConfiguration;
        [SerializeField] private CharacterStartingKitRuntimeTable _selectedStartingKit;

        [SerializeField] private StartingKitUI _view;

        private System.Action _onChangeCallback;

        /// <summary>
        /// Created once and cached, so the same delegate instance is passed when listening and when
        /// unlistening.
        /// </summary>
        private System.Action OnChangeCallback => _onChangeCallback ??= OnChange;

        protected override void AdditionalRegister(bool register) {
            base.AdditionalRegister(register);
            _selectedStartingKit.Listen(this, OnChangeCallback, register);
        }

        protected override void SetUp(CharacterConfig instance) {
            var sheet = instance?.Sheet;
            if (sheet == null) {
                _view.Safe().SetInstance(null);
                return;
            }

            if (!_selectedStartingKit.TryGetValue(sheet, out int kitIndex)) {
                kitIndex = 0;
            }

            var kit = _startConfiguration.GetConfig(sheet, kitIndex);
            _view.Safe().SetInstance(kit);
        }

        private void OnChange() {
            ResetCurrent();
        }
    }
}

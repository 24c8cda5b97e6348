/*
 * Forwards the sheet of the shown team slot to a CharacterSheetUI. It passes null when there is no
 * slot or the slot is empty.
 */
using Rentetor.MetalSlug.Characters.UI;

namespace Rentetor.MetalSlug.TeamSelection {
    internal class CharacterConfigSheetView : CharacterConfigUiElement {
        [UnityEngine.SerializeField] private CharacterSheetUI _characterUI;

        protected override void SetUp(CharacterConfig instance) {
            var sheet = instance?.Sheet;
            _characterUI.SetInstance(sheet);
        }
    }
}

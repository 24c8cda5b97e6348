/*
 * When a character sheet is shown, it is stored in a CharacterReference so that code reading that
 * reference sees this character. A null sheet leaves the reference's earlier value in place.
 */
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Characters.UI;
using Rentetor.Tools.References;

namespace Rentetor.MetalSlug.TeamSelection {
    public class CharacterDetailsButtonView : CharacterSheetUiElement {
        [UnityEngine.SerializeField] private CharacterReference _barracksReference;

        protected override void SetUp(CharacterSheet instance) {
            if (instance != null) {
                _barracksReference.SetObject(instance);
            }
        }
    }
}

/*
 * Writes the display name of the shown character sheet into a text component. A null sheet leaves
 * the text unchanged, so the previously written name stays visible.
 */
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Characters.UI;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TeamSelection {
    [AddComponentMenu("MetalSlug/Team Selection/UI/CharacterNameView")]
    public class CharacterNameView : CharacterSheetUiElement {
        [SerializeField] private RentetorText _text;

        protected override void SetUp(CharacterSheet instance) {
            if (instance != null) {
                _text.SetText(instance.DisplayName);
            }
        }
    }
}

/*
 * Sets a bool target to true when the shown team slot is missing or has no character sheet, and to
 * false otherwise.
 */
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.MetalSlug.TeamSelection {
    [AddComponentMenu("MetalSlug/Team Selection/UI/NullCharacterConfigSheetView")]
    internal class NullCharacterConfigSheetView : CharacterConfigUiElement {
        [SerializeField] private BoolTarget _isNull;

        protected override void SetUp(CharacterConfig instance) {
            _isNull.SafeSetValue(instance?.Sheet == null);
        }
    }
}

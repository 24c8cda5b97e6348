/*
 * Selector entry for one team slot. Each time the base reports an update, it pushes the slot into
 * its CharacterConfigUI, and it skips the push when Safe() yields null.
 */
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.MetalSlug.TeamSelection {
    [AddComponentMenu("MetalSlug/Team Selection/UI/CharacterConfigSelectorItem")]
    internal class CharacterConfigSelectorItem : SelectorItem<CharacterConfig> {
        [SerializeField] private CharacterConfigUI _view;

        protected override void OnUpdated() {
            base.OnUpdated();
            _view.Safe()?.SetInstance(_item);
        }
    }
}

/*
 * Adapts the generic Selector to team selection. The slots it lists come from the TeamConfig
 * asset, the chosen slot is written to a CharacterConfigReference, and the item widgets are taken
 * from a pool of CharacterConfigSelectorItem behaviours.
 */
using System;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.References;
using UnityEngine;
using Values;

namespace Rentetor.MetalSlug.TeamSelection {
    [AddComponentMenu("MetalSlug/Team Selection/UI/CharacterConfigSelector")]
    internal class CharacterConfigSelector : Selector<CharacterConfig, CharacterConfigSelectorItem> {
        [SerializeField] private CharacterConfigReference _selectedCharacter;

        [SerializeField] private TeamConfig _availableCharacters;

        [SerializeField] private CharacterConfigSelectorItemPooler _pooler;

        protected override ListValue<CharacterConfig> DataSource => _availableCharacters;
        protected override Reference<CharacterConfig> SelectedItem => _selectedCharacter;
        protected override Pooler<CharacterConfigSelectorItem> Pooler => _pooler;

        /// <summary>
        /// Closed subclass of the generic behaviour pooler, used as the type of the _pooler field.
        /// The constructor forwards count to the base.
        /// </summary>
        [Serializable]
        public class CharacterConfigSelectorItemPooler : BehaviourPooler<CharacterConfigSelectorItem> {
            public CharacterConfigSelectorItemPooler(int count) : base(count) { }
        }
    }
}

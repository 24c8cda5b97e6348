/*
 * Lists the abilities a character starts with under its currently chosen starting kit. SetUp reads
 * the kit index stored for the sheet, fills a pooled list with that kit's abilities, and resizes
 * the pooled ability views and separators to the same count. It then fills each view with a
 * context built from the ability's description type and dependency chain.
 */
using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Abilities.Descriptions;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Characters.UI;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.MetalSlug.TeamSelection {
    [AddComponentMenu("MetalSlug/Team Selection/UI/CharacterStartAbilitiesListView")]
    internal class CharacterStartAbilitiesListView : CharacterSheetUiElement {
        [SerializeField] private CharacterStartingConfigurationsTable _startConfiguration;
        [SerializeField] private AbilityDescriptionsTable _abilityDescriptionTable;
        [SerializeField] private AbilityDependencyChainsTable _abilityDependencies;

        [SerializeField] private CharacterStartingKitRuntimeTable _selectedStartingKit;

        [SerializeField] private AbilityViewPooler _abilitiesPooler;
        [SerializeField] private TransformPooler _separatorPooler;

        [SerializeField] private List<AbilityUI> _views;
        [SerializeField] private List<PoolableTransform> _separators;


        protected override void SetUp(CharacterSheet sheet) {
            // If there is no sheet or no starting configuration, the views and separators shrink
            // to zero, so no stale abilities stay on screen.
            if (sheet == null || !_startConfiguration.TryGetStartingConfiguration(sheet,
                    out CharacterStartingConfiguration config)) {
                _abilitiesPooler.FreeOrGetCount(_views, 0, _separatorPooler, _separators);
                return;
            }

            // Temporary list borrowed from a pool and returned when the using block ends.
            using (PoolableList<Ability>.Pool(out var abilities)) {
                // The result is ignored. When no entry is stored, the out value stays 0, so the
                // first kit is listed.
                _selectedStartingKit.TryGetValue(sheet, out int index);
                _startConfiguration.FillAbilities(sheet, abilities, index);
                _abilitiesPooler.FreeOrGetCount(_views, abilities.Count, _separatorPooler, _separators);

                for (int i = 0; i < abilities.Count; i++) {
                    var ability = abilities[i];
                    var view = _views[i];
                    // A null entry still occupies its position and shows as an empty view, so
                    // views stay aligned with the kit's ability order.
                    if (ability.IsNull()) {
                        view.SetInstance(null);
                    } else {
                        // Abilities without a dependency chain are shown as Single.
                        EChainType chainType = EChainType.Single;
                        DependencyChain dependencyChain = default;
                        if (_abilityDependencies.TryGetDependencyChain(ability, ref dependencyChain)) {
                            chainType = dependencyChain.ChainType;
                        }

                        var abilityType = _abilityDescriptionTable.GetTypeDescription(ability);
                        // Every listed ability is marked available and has no requirement.
                        var context = new AbilityContext() {
                            ability = ability, available = true, type = abilityType, chainType = chainType,
                            requirement = null
                        };
                        view.SetInstance(context);
                    }
                }
            }
        }

        [Serializable]
        private class AbilityViewPooler : BehaviourPooler<AbilityUI> {
            public AbilityViewPooler(int initialCount) : base(initialCount) { }
        }
    }
}

/*
 * Character picker entry for team selection that adds one rule to the base check. A character that
 * already fills any slot of the team cannot be selected again.
 */
using System;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Characters.UI;
using UnityEngine;

namespace Rentetor.MetalSlug.TeamSelection {
    [AddComponentMenu("MetalSlug/Team Selection/UI/CharacterSelectorItem")]
    internal class CharacterSelectorItem : Characters.UI.CharacterSelectorItem {
        [SerializeField] private TeamConfig _team;

        protected override bool CheckCanBeSelected() => base.CheckCanBeSelected() && !_team.Contains(Item);
    }
}

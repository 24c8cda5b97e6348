/*
 * FSM state controller for editing the player team. Two references carry pending picks: a team
 * slot and a character sheet. On Prepare, any pending pick is applied to the team, the selector is
 * shown, and both references are subscribed until Deactivate. Picking a slot requests the next
 * state. Picking a character removes it from the team if it is already there; otherwise the same
 * modification logic places it.
 */
using Rentetor.MetalSlug.Characters;
using Rentetor.Tools.FSM;
using System;
using System.Collections.Generic;
using UnityEngine;
using Values;

namespace Rentetor.MetalSlug.TeamSelection
{
    [AddComponentMenu("MetalSlug/Team Selection/Flow/TeamSelectionController")]
    public class TeamSelectionController : StateController
    {
        [SerializeField] private TeamConfig _playerTeam = default;
        [SerializeField] private CharacterConfigSelector _teamSelector = default;
        [SerializeField] private CharacterConfigReference _teamCharacterReference = default;
        [SerializeField] private CharacterReference _characterReference = default;
        [SerializeField] private CharacterStartingKitRuntimeTable _selectedStartingKit = default;

        private Action _onTeamSelectCallback;
        
        private Action _onCharacterSelectCallback;

        private Action OnTeamSelectCallback => _onTeamSelectCallback ?? (_onTeamSelectCallback = OnTeamSelect);
        private Action OnCharacterSelectCallback => _onCharacterSelectCallback ?? (_onCharacterSelectCallback = OnCharacterSelect);
        
        protected override void Prepare()
        {
            base.Prepare();
            var team = _playerTeam.GetValue;
            // The team is written back only when a slot actually changed.
            if (TryApplyModification(team))
            {
                _playerTeam.Set(team);
            }
            _teamSelector.Show(true);
            // The subscriptions start after TryApplyModification has already cleared both
            // references, so those clears do not reach this controller's callbacks.
            _characterReference.Register(this, OnCharacterSelectCallback, true);
            _teamCharacterReference.Register(this, OnTeamSelectCallback, true);
        }

        protected override void Activate()
        {

        }

        protected override void Deactivate()
        {
            _teamCharacterReference.Register(this, OnTeamSelectCallback, false);
            _characterReference.Register(this, OnCharacterSelectCallback, false);
        }

        protected override void CleanUp()
        {

        }

        /// <summary>
        /// Both picks are read and then cleared, so each one is used once. With a slot and a sheet,
        /// the slot's sheet is replaced, and the result is true only if it differed. With only a
        /// sheet, the first empty slot is filled. With only a slot, or with neither, nothing
        /// changes and the result is false.
        /// </summary>
        private bool TryApplyModification(List<CharacterConfig> team)
        {
            var slot = _teamCharacterReference.Object;
            var sheet = _characterReference.Object;

            _teamCharacterReference.SetObject(null);
            _characterReference.SetObject(null);

            if (slot == null && sheet == null) return false;
            if (sheet != null && slot != null)
            {
                bool change = slot.Sheet != sheet;
                slot.Sheet = sheet;
                return change;
            }
            if (sheet != null && slot == null) return AppendCharacter(team, sheet);
            return false;
        }

        private bool AppendCharacter(List<CharacterConfig> team, CharacterSheet sheet)
        {
            // With the team [A, empty, empty] and sheet B, slot 1 receives B and the result is
            // true. A full team returns false, and the sheet is dropped.
            for (int i = 0, c = team.Count; i < c; i++)
            {
                var slot = team[i];
                if (slot.Sheet == null)
                {
                    slot.Sheet = sheet;
                    return true;
                }
            }
            return false;
        }

        private void OnTeamSelect()
        {
            TryRequestNextState();
        }

        private void OnCharacterSelect()
        {
            // A null value is ignored, which includes the null written below after a removal if
            // that write triggers this callback again.
            if (_characterReference.Object == null) return;
            // Picking a character already on the team removes it instead of adding a second copy.
            if (_playerTeam.TryRemove(_characterReference.Object))
            {
                _characterReference.SetObject(null);
                return;
            }
            var team = _playerTeam.GetValue;
            // TryApplyModification also clears _characterReference, so the pick is not applied
            // twice.
            if (TryApplyModification(team)) _playerTeam.Set(team);
        }
    }
}

/*
 * FSM transition that resets the player team config to the size read from _playerTeamCount. It
 * completes in the same frame.
 */
using Rentetor.Tools.FSM;
using System.Collections;
using UnityEngine;
using Values;

namespace Rentetor.MetalSlug.TeamSelection
{
    [AddComponentMenu("MetalSlug/Team Selection/Flow/InitTeamTransition")]
    internal class InitTeamTransition : TransitionView
    {
        [SerializeField] private TeamConfig _playerTeam;
        [SerializeField] private IntValueRef _playerTeamCount;

        protected override IEnumerator GetRun()
        {
            _playerTeam.Init(_playerTeamCount.GetValue);
            // Nothing to wait for, so the transition ends right after the reset.
            yield break;
        }
    }
}

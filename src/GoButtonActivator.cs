/*
 * Button activator that allows the go button only when the team config is complete. It rechecks
 * whenever the team config reports an update.
 */
using System;
using UnityEngine;
using Rentetor.Tools.FSM;

namespace Rentetor.MetalSlug.TeamSelection
{
    [AddComponentMenu("MetalSlug/Team Selection/Flow/GoButtonActivator")]
    internal class GoButtonActivator : LButtonStateActivator
    {
        [SerializeField] private TeamConfig _teamConfig = default;

        private Action _onTeamUpdatedAction;
        private Action OnTeamUpdatedAction => _onTeamUpdatedAction ?? (_onTeamUpdatedAction = OnTeamUpdated);

        protected override void AdditionalRegister(bool toggle)
        {
            base.AdditionalRegister(toggle);
            // Keeps the team listener in step with the base registration.
            _teamConfig.Listen(this, OnTeamUpdatedAction, toggle);
        }

        protected override void SetCanActivate(bool toggle)
        {
            // Both conditions must hold. For example, true from the base with an incomplete team
            // yields false.
            base.SetCanActivate(toggle && CheckTeam());
        }

        private bool CheckTeam() => _teamConfig.GetIsComplete();

        private void OnTeamUpdated() => SetCanActivate(CheckTeam());
    }
}

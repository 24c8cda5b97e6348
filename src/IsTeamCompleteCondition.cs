/*
 * FSM condition asset that holds only when a team config is assigned and that config reports
 * itself complete.
 */
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.MetalSlug.TeamSelection
{
    [CreateAssetMenu(fileName ="IsTeamCompleteCondition", menuName ="MetalSlug/Team Selection/Flow/IsTeamCompleteCondition")]
    internal class IsTeamCompleteCondition : FsmCondition
    {
        [SerializeField] TeamConfig _teamConfig;

        public override bool IsValid()
        {
            // An unassigned config reads as not complete rather than throwing.
            return _teamConfig != null && _teamConfig.GetIsComplete();
        }
    }
}

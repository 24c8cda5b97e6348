/*
 * Runtime table asset that maps each character sheet to an int, creatable from the asset menu.
 */
using Rentetor.MetalSlug.Characters;
using Rentetor.Tools.Tables;
using UnityEngine;

namespace Rentetor.MetalSlug.TeamSelection
{
    [CreateAssetMenu(
        fileName = "CharacterStartingKitRuntimeTable.runtimeTable.asset",
        menuName = "MetalSlug/Team Selection/Flow/CharacterStartingKitRuntimeTable")]
    public class CharacterStartingKitRuntimeTable : RuntimeTable<CharacterSheet, int> { }
}

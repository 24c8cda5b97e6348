/*
 * Runtime table from character sheet to HQCharacter, where each figure registers itself under its
 * sheet.
 */
using Rentetor.MetalSlug.Characters;
using Rentetor.Tools.Tables;
using UnityEngine;

namespace Rentetor.MetalSlug.TeamSelection
{
    [CreateAssetMenu(fileName = "HQCharacterTable.asset", menuName = "MetalSlug/Team Selection/HQCharacterTable")]
    class HQCharacterTable : RuntimeTable<CharacterSheet, HQCharacter>{}
}

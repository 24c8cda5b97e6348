/*
 * Closed form of SelectableUI for team slots, tying CharacterConfig to its reference type and to
 * its element base class.
 */
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.MetalSlug.TeamSelection {
    [AddComponentMenu("MetalSlug/Team Selection/UI/CharacterConfigUI")]
    internal class CharacterConfigUI : SelectableUI<CharacterConfig, CharacterConfigReference, CharacterConfigUiElement> { }
}

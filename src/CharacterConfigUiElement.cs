/*
 * Common base for per-slot view elements that are set up with a CharacterConfig.
 */
using Rentetor.Tools.GUI;

namespace Rentetor.MetalSlug.TeamSelection {
    internal abstract class CharacterConfigUiElement : SelectableUiElement<CharacterConfig> { }
}

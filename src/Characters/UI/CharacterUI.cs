/*
 * Builds the character screens: a view bound to a character reference, text views for a starting
 * kit and for an ability context, and a selector that lists a character list through pooled items.
 * The selector supplies its data, reference and pool by overriding the base selector's abstract
 * members. A click on an item writes that sheet into the reference.
 */
using System;
using System.Linq;
using Rentetor.MetalSlug.Abilities;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.References;
using UnityEngine;
using Values;

namespace Rentetor.MetalSlug.Characters.UI
{
    public class CharacterSheetUI : SelectableUI<CharacterSheet, CharacterReference, CharacterSheetUiElement> { }

    public abstract class CharacterSheetUiElement : SelectableUiElement<CharacterSheet> { }

    /// <summary>
    /// Shows a starting kit: its name and abilities.
    /// </summary>
    public class StartingKitUI : MonoBehaviour
    {
        [SerializeField] RentetorText _text;

        /// <summary>
        /// A null kit blanks the text. Otherwise the abilities are joined with commas, and an empty
        /// or destroyed slot shows as "-". For example, a kit "K" holding A, empty, B gives "K: A,
        /// -, B".
        /// </summary>
        public void SetInstance(CharacterStartingKit kit) =>
            _text.SetText(kit == null ? string.Empty : $"{kit.Name}: {string.Join(", ", kit.Abilities.Select(a => a ? a.name : "-"))}");
    }

    public class AbilityContext
    {
        public Ability ability;
        public bool available;
        public string type;
        public EChainType chainType;
        public Ability requirement;
    }

    /// <summary>
    /// Shows an ability, its type and chain type; blank without one.
    /// </summary>
    public class AbilityUI : MonoBehaviour
    {
        [SerializeField] RentetorText _text;

        /// <summary>
        /// Only the ability name, type and chain type are shown; available and requirement are not
        /// read. A non-null context must carry an ability, since its name is read directly.
        /// </summary>
        public void SetInstance(AbilityContext context) =>
            _text.SetText(context == null ? string.Empty : $"{context.ability.name} ({context.type}, {context.chainType})");
    }

    /// <summary>
    /// Shows the characters of a list; the chosen one goes into the reference.
    /// </summary>
    public class CharacterSelector : Selector<CharacterSheet, CharacterSelectorItem>
    {
        [SerializeField] CharacterList _characters;
        [SerializeField] CharacterReference _selectedCharacter;
        [SerializeField] CharacterSelectorItemPooler _pooler;

        /// <summary>
        /// The base selector reads these three members, so their fields must be set before Show is
        /// called.
        /// </summary>
        protected override ListValue<CharacterSheet> DataSource => _characters;
        protected override Reference<CharacterSheet> SelectedItem => _selectedCharacter;
        protected override Pooler<CharacterSelectorItem> Pooler => _pooler;

        [Serializable]
        public class CharacterSelectorItemPooler : BehaviourPooler<CharacterSelectorItem>
        {
            /// <summary>
            /// The count sets how many hidden instances the pool makes on first use.
            /// </summary>
            public CharacterSelectorItemPooler(int count) : base(count) { }
        }
    }

    public class CharacterSelectorItem : SelectorItem<CharacterSheet> { }
}

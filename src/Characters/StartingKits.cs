using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using UnityEngine;

namespace Rentetor.MetalSlug.Characters
{
    /// <summary>
    /// A named list of abilities; an entry may be empty.
    /// </summary>
    [Serializable]
    public class CharacterStartingKit
    {
        [SerializeField] string _name;
        [SerializeField] List<Ability> _abilities;

        public string Name => _name;
        public List<Ability> Abilities => _abilities;
    }

    /// <summary>
    /// The kits a character can start with.
    /// </summary>
    [Serializable]
    public class CharacterStartingConfiguration
    {
        [SerializeField] CharacterSheet _sheet;
        [SerializeField] List<CharacterStartingKit> _kits;

        public CharacterSheet Sheet => _sheet;
        public List<CharacterStartingKit> Kits => _kits;
    }

    public class CharacterStartingConfigurationsTable : ScriptableObject
    {
        [SerializeField] List<CharacterStartingConfiguration> _configurations;

        public bool TryGetStartingConfiguration(CharacterSheet sheet, out CharacterStartingConfiguration configuration)
        {
            configuration = _configurations.Find(c => c.Sheet == sheet);
            return configuration != null;
        }

        /// <summary>
        /// The kit at that index, or null.
        /// </summary>
        public CharacterStartingKit GetConfig(CharacterSheet sheet, int kitIndex) =>
            TryGetStartingConfiguration(sheet, out var configuration) ? configuration.Kits.SafeGet(kitIndex) : null;

        /// <summary>
        /// Adds the kit's abilities in order, empty entries included.
        /// </summary>
        public void FillAbilities(CharacterSheet sheet, List<Ability> abilities, int kitIndex)
        {
            var kit = GetConfig(sheet, kitIndex);
            if (kit != null)
            {
                abilities.AddRange(kit.Abilities);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.Abilities
{
    public class Ability : ScriptableObject { }

    /// <summary>
    /// How an ability stands in its dependency chain; Single when it is in none.
    /// </summary>
    public enum EChainType
    {
        Single,
        Linear,
        Branching,
    }

    /// <summary>
    /// Abilities that depend on one another.
    /// </summary>
    [Serializable]
    public class DependencyChain
    {
        [SerializeField] EChainType _chainType;
        [SerializeField] List<Ability> _abilities;

        public EChainType ChainType => _chainType;
        public List<Ability> Abilities => _abilities;
    }

    public class AbilityDependencyChainsTable : ScriptableObject
    {
        [SerializeField] List<DependencyChain> _chains;

        /// <summary>
        /// True, with the chain, when the ability belongs to one.
        /// </summary>
        public bool TryGetDependencyChain(Ability ability, ref DependencyChain chain)
        {
            var found = _chains.Find(c => c.Abilities.Contains(ability));
            if (found == null)
            {
                return false;
            }
            chain = found;
            return true;
        }
    }
}

namespace Rentetor.MetalSlug.Abilities.Descriptions
{
    public class AbilityDescriptionsTable : ScriptableObject
    {
        [Serializable]
        class Entry
        {
            public Ability ability;
            public string type;
        }

        [SerializeField] List<Entry> _entries;

        /// <summary>
        /// The ability's type, as the views show it; null when it has none.
        /// </summary>
        public string GetTypeDescription(Ability ability) => _entries.Find(e => e.ability == ability)?.type;
    }
}

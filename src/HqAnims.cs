/*
 * Serializable animation data for the HQ scene. PropAnimsConfig groups prop animation handles with
 * delay, loop and fallback settings. HQAnimsTable is an asset holding a list of these configs,
 * looked up by their id. CharacterAnimHandle takes its table id from an assigned character sheet,
 * and PropAnimHandle names a single animation by id.
 */
using Rentetor.MetalSlug.Characters;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Rentetor.MetalSlug.TeamSelection
{
    [System.Serializable]
    internal class PropAnimsConfig 
    {
        public string id = "Empty";
        /// <summary>
        /// Returns the id, so config entries read by their ids where they are shown.
        /// </summary>
        public override string ToString() => id;
        public Vector2Int randomDelayInTicksRange;
        [FormerlySerializedAs("Sprite")] public bool singleSpriteMode = true;
        public List<PropAnimHandle> anims;
        public Sprite defaultSprite;
        public PropAnimHandle defaultAnim;
        public int maxConsecutiveLoops = 1;
        public bool freezeOnLastFrame;
    }

    [CreateAssetMenu(menuName = "MetalSlug/Team Selection/HQAnimsTable", fileName = "HQAnimsTable")]
    internal class HQAnimsTable : RentetorScriptableObject
    {
        [SerializeField] private string _animTableId;
        public string AnimTableId => _animTableId;

        [SerializeField] List<PropAnimsConfig> _entries;

        /// <summary>
        /// Returns a new list on each call, so callers can reorder or add to it without changing
        /// _entries. The config objects themselves are still shared.
        /// </summary>
        internal List<PropAnimsConfig> Entries => new List<PropAnimsConfig>(_entries);

        /// <summary>
        /// Linear search that returns the first config with a matching id. Duplicate ids resolve to
        /// the earliest entry, and an unknown id returns null.
        /// </summary>
        internal PropAnimsConfig Get(string id) 
        {
            foreach(var e in _entries) 
            {
                if(e.id == id) 
                {
                    return e;
                }
            }
            return null;
        }
    }

    [System.Serializable]
    internal abstract class CharacterAnimHandle : OrientedAnimHandle
    {
        /// <summary>
        /// Not serialized, so the sheet exists only once it is assigned at runtime.
        /// </summary>
        [System.NonSerialized] private CharacterSheet _sheet = default;
        public CharacterSheet Sheet
        {
            // A destroyed sheet reads as null, like a missing one.
            get => _sheet.Safe();
            set
            {
                _sheet = value;
                // Refreshing on every assignment keeps the table id in step with the current
                // sheet.
                RefreshTable();
            }
        }

        /// <summary>
        /// With no sheet assigned, the table id is null.
        /// </summary>
        protected override string GetTableId() => Sheet?.Prefix;
    }


    [System.Serializable]
    internal class PropAnimHandle 
    {
        [SerializeField] private string _id;

        private string _animTableId = string.Empty;
        public string Id => _id;
        /// <summary>
        /// An empty id and the literal "None" both count as no animation.
        /// </summary>
        public bool IsValid => !_id.IsNullOrEmpty() && _id != "None";
    }
}

/*
 * Weighted list of sequence ids. GetRandom passes each entry's Weight to the Random extension and
 * returns the id of the entry it picks, or null when it picks none. Each entry stores an id and a
 * weight.
 */
using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Characters;
using UnityEngine;

namespace Rentetor.MetalSlug.TeamSelection {
    [CreateAssetMenu(fileName = "SequenceConfig", menuName = "MetalSlug/Sequence/SequenceConfig")]
    internal class SequenceConfig : RentetorScriptableObject {
        [SerializeField] private HQAnimsTable _animTable;

        [SerializeField] private List<Entry> _entries;

        private void OnTableChanged() { }

        public string GetRandom() {
            var result = _entries.Random(e => e.Weight);
            return result?.Id;
        }

        [Serializable]
        public class Entry {
            [SerializeField]
            private string _id;

            /// <summary>
            /// The Range attribute limits the weight to 0 to 1 in the inspector, and the default is
            /// 1.
            /// </summary>
            [SerializeField, Range(0, 1)]
            private float _weight = 1;

            [NonSerialized] private HQAnimsTable _editorTable;

            public string Id => _id;
            public float Weight => _weight;

            /// <summary>
            /// Builds the list of ids from the editor table, or returns an empty list when no table
            /// is set.
            /// </summary>
            private List<string> GetConfigs() {
                if (_editorTable.IsNotNull()) {
                    return _editorTable.Entries.ConvertAll(c => c.id);
                }

                return new List<string>();
            }
        }
    }
}

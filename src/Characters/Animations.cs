using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.Tools;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.MetalSlug.Characters
{
    /// <summary>
    /// Named animations, stored in the catalog under the table's id.
    /// </summary>
    public class CharacterAnimationsTable : ScriptableObject
    {
        [SerializeField] List<MsAnimation> _anims;

        public static AsyncOperationHandle<CharacterAnimationsTable> LoadAsync(string id) =>
            Addressables.LoadAssetAsync<CharacterAnimationsTable>(id);

        /// <summary>
        /// Null for an unknown name.
        /// </summary>
        public MsAnimation GetAnim(string id) => _anims.Find(a => a.Id == id);

        /// <summary>
        /// The ids under which tables are stored, for an editor picker.
        /// </summary>
        public static IEnumerable<(string Text, string Value)> GetValueDropdownPrefixTable() =>
            Addressables.Catalog.Where(p => p.Value is CharacterAnimationsTable).Select(p => (p.Key, p.Key));
    }

    /// <summary>
    /// An animation with its variants per orientation; "" is the unoriented one.
    /// </summary>
    [Serializable]
    public class MsAnimation
    {
        [SerializeField] string _id;
        [SerializeField] List<OrientedMsAnimation> _orientedAnims;

        public string Id => _id;
        public List<OrientedMsAnimation> OrientedAnims => _orientedAnims;

        public OrientedMsAnimation GetOrientedAnim(string orientation) => _orientedAnims.Find(a => a.Orientation == orientation);
    }

    /// <summary>
    /// Sprites shown one per tick.
    /// </summary>
    [Serializable]
    public class OrientedMsAnimation
    {
        [SerializeField] string _orientation = string.Empty;
        [SerializeField] List<Sprite> _sprites;

        public string Orientation => _orientation;
        public List<Sprite> Sprites => _sprites;
        public int TickDuration => _sprites.Count;
    }

    /// <summary>
    /// An animation by name, from the table that GetTableId names.
    /// </summary>
    [Serializable]
    public class OrientedAnimHandle
    {
        [SerializeField] string _id;

        AsyncOperationHandle<CharacterAnimationsTable> _handle;

        CharacterAnimationsTable _table;

        public string Id => _id;

        protected virtual string GetTableId() => null;

        public AsyncOperationHandle<CharacterAnimationsTable> LoadTable()
        {
            ReleaseTable();
            _handle = CharacterAnimationsTable.LoadAsync(GetTableId());
            _table = _handle.Result;
            return _handle;
        }

        public virtual void ReleaseTable()
        {
            if (_table)
            {
                Addressables.Release(_handle);
                _table = null;
            }
        }

        /// <summary>
        /// Reloads a held table under the current id.
        /// </summary>
        public void RefreshTable()
        {
            if (_table)
            {
                LoadTable();
            }
        }

        /// <summary>
        /// The unoriented animation; the table is loaded at first use when nothing loaded it.
        /// </summary>
        public OrientedMsAnimation GetOrientedAnim() =>
            (_table ? _table : LoadTable().Result)?.GetAnim(_id)?.GetOrientedAnim(string.Empty);
    }

    /// <summary>
    /// Shows the current animation's next sprite on each tick, then goes back to its loop.
    /// </summary>
    public class CharacterAnimPlayer : MonoBehaviour
    {
        [SerializeField] SpriteRenderer _renderer;

        OrientedMsAnimation _loop;

        OrientedMsAnimation _current;

        bool _loopFlip;

        bool _flip;

        bool _looping;

        bool _ticking;

        int _frame;

        Action _onTick;

        Action OnTickAction => _onTick ??= OnTick;

        public SpriteRenderer Renderer => _renderer;

        public void InitTick()
        {
            if (!_ticking)
            {
                _ticking = true;
                Tick.Register(OnTickAction, true);
            }
        }

        public void StopTick()
        {
            if (_ticking)
            {
                _ticking = false;
                Tick.Register(OnTickAction, false);
            }
        }

        public void Loop(OrientedMsAnimation anim, bool flip)
        {
            _loop = anim;
            _loopFlip = flip;
            Play(anim, flip, true);
        }

        public void PlayOnce(OrientedMsAnimation anim, bool flip) => Play(anim, flip, false);

        public void CancelLoop() => _loop = null;

        public void ClearCurrent() => _current = null;

        public IEnumerator WaitForCurrentChange(OrientedMsAnimation anim)
        {
            while (_current == anim)
            {
                yield return null;
            }
        }

        void Play(OrientedMsAnimation anim, bool flip, bool looping)
        {
            _current = anim;
            _flip = flip;
            _looping = looping;
            _frame = 0;
        }

        void OnTick()
        {
            if (_current == null)
            {
                return;
            }
            _renderer.sprite = _current.Sprites.SafeGet(_frame);
            _renderer.flipX = _flip;
            if (++_frame < _current.TickDuration)
            {
                return;
            }
            if (_looping)
            {
                _frame = 0;
            }
            else
            {
                // The renderer keeps the last sprite when there is no loop to go back to.
                Play(_loop, _loopFlip, true);
            }
        }
    }
}

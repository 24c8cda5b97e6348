/*
 * Animates a prop sprite on the shared tick. A default animation or sprite holds for a random
 * number of ticks; then a randomly chosen animation from the config plays a random number of
 * passes, and the cycle restarts. The config is looked up by id in Awake. The animations table
 * loads synchronously on first use and is released in OnDestroy, and setting Current reports each
 * change through SequencedPropAnimation.onPlayAnim.
 */
using System;
using Rentetor.MetalSlug.Characters;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TeamSelection
{
    class RandomPropAnimation : MonoBehaviour
    {
        [SerializeField] SpriteRenderer _renderer;

        [SerializeField] HQAnimsTable _animsTable;

        [NonSerialized] PropAnimsConfig _config;

        [NonSerialized] int _ticksBeforeNextAnim;

        [SerializeField]
        string _configId;

        PropAnimHandle _currentPropAnim;
        
        OrientedMsAnimation _current;
        /// <summary>
        /// Every assignment, null included, is reported through the hook with the table's name and
        /// the current handle's id.
        /// </summary>
        OrientedMsAnimation? Current
        {
            get { return _current;}
            set
            {
                _current = value;
                SequencedPropAnimation.onPlayAnim?.Invoke(gameObject, _table?.name, _currentPropAnim?.Id);
            }
        }

        [NonSerialized] int _currentFrameId;

        private Action _onTick;
        Action OnTickAction => 
            _onTick ??= OnTick;

        CharacterAnimationsTable _table;
        UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<CharacterAnimationsTable> _tableLoadOperation;
        /// <summary>
        /// Loads the table on first read, blocking until the load completes.
        /// </summary>
        CharacterAnimationsTable Table
        {
            get
            {
                if (_table == null)
                {
                    LoadTable();
                }
                return _table;
            }
        }
        
        void Awake()
        {
            _config = _animsTable.Get(_configId);
        }
        
        [NonSerialized] int _consecutiveLoops;

        void OnEnable()
        {
            PickDelay();
            Register(true);
        }

        void OnDisable() => Register(false);

        void OnDestroy()
        {
            Register(false);
            ReleaseTable();
        }

        void Register(bool toggle)
        {
            Tick.Register(OnTickAction, toggle);
        }

        /// <summary>
        /// Releases any previous handle before loading, so only one load is held at a time.
        /// </summary>
        void LoadTable()
        {
            ReleaseTable();
            _tableLoadOperation = CharacterAnimationsTable.LoadAsync(_animsTable.AnimTableId);
            _table = _tableLoadOperation.WaitForCompletion();
        }

        void ReleaseTable()
        {
            if (_table != null)
            {
                UnityEngine.AddressableAssets.Addressables.Release(_tableLoadOperation);
                _table = null;
            }
        }

        /// <summary>
        /// The delay is drawn inclusively: a range of (30, 60) gives 30 to 60 ticks. With a
        /// positive delay and no freezeOnLastFrame, the default sprite, or the default animation
        /// from frame 0, shows during the wait; otherwise the renderer keeps its last sprite.
        /// </summary>
        void PickDelay()
        {
            if (_config == null)
            {
                return;
            }
            
            _ticksBeforeNextAnim = UnityEngine.Random.Range(_config.randomDelayInTicksRange.x, _config.randomDelayInTicksRange.y + 1);

            if (_ticksBeforeNextAnim > 0 && !_config.freezeOnLastFrame)
            {
                if (_config.singleSpriteMode)
                {
                    _renderer.sprite = _config.defaultSprite;
                }
                else
                {
                    _currentPropAnim = _config.defaultAnim;
                    Current = Table.GetAnim(_config.defaultAnim.Id).OrientedAnims.SafeGet(0);
                    _currentFrameId = 0;
                }
            }
        }

        void CheckDelay()
        {
            // Does nothing while a random animation is playing; the delay counts down while the
            // default one loops.
            if (Current != null && _currentPropAnim != _config.defaultAnim)
            {
                return;
            }

            if (_config == null)
            {
                return;
            }

            if (_ticksBeforeNextAnim > 0)
            {
                _ticksBeforeNextAnim -= 1;
                return;
            }

            var randomAnim = _config.anims.Random();
            _currentPropAnim = randomAnim;
            Current = Table.GetAnim(randomAnim.Id).OrientedAnims.SafeGet(0);
            _currentFrameId = 0;
            // The count is of passes after the first, from 0 to the max: a max of 3 gives one to
            // four passes.
            _consecutiveLoops = UnityEngine.Random.Range(0, _config.maxConsecutiveLoops + 1);
        }

        /// <summary>
        /// Each tick shows one frame, so an 8-sprite animation takes 8 ticks per pass. After the
        /// last frame, the default animation wraps to frame 0, and a random one wraps while passes
        /// remain. Otherwise the prop clears Current and draws a new delay.
        /// </summary>
        void OnTick()
        {
            CheckDelay();

            if (Current == null || Current.Sprites.IsNullOrEmpty())
            {
                return;
            }
            
            _renderer.sprite = Current.Sprites[_currentFrameId];
            _currentFrameId += 1;
            
            if (_currentFrameId >= Current.Sprites.Count)
            {
                if (_currentPropAnim == _config.defaultAnim)
                {
                    _currentFrameId = 0;
                }
                else if (_consecutiveLoops <= 0)
                {
                    _currentPropAnim = null;
                    Current = null;
                    PickDelay();
                }
                else
                {
                    _consecutiveLoops -= 1;
                    _currentFrameId = 0;
                }
            }
        }
        
        /// <summary>
        /// Lists the id of every config entry in the anims table.
        /// </summary>
        System.Collections.Generic.List<string> GetConfigs() =>
            _animsTable.Entries.ConvertAll((PropAnimsConfig c) => c.id);
    }
}

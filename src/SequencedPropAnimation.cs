/*
 * Drives a sprite prop animation frame by frame on the shared tick. Awake resolves the prop config
 * by id and starts the first animation. The character animations table behind it is loaded
 * synchronously through Addressables on first use. Each tick either counts down a random delay
 * while the default animation loops, or steps through the config's list of animations. After the
 * last entry it returns to the default animation and rolls a new delay. A prop can signal a target
 * prop at a chosen frame of a chosen animation, which restarts the target on a named animation.
 * The static onPlayAnim hook reports every change of animation.
 */
using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Characters;
using UnityEngine;

namespace Rentetor.MetalSlug.TeamSelection {
    public class SequencedPropAnimation : MonoBehaviour {
        [SerializeField] private SpriteRenderer _renderer;

        [SerializeField] private bool _randomSequence;

        [SerializeField] private HQAnimsTable _animsTable;

        [SerializeField] private string _configId;

        [SerializeField] private bool _playOnlyDefault;

        [SerializeField] private bool _receiveSignal;

        [SerializeField] private bool _sendSignal;

        [SerializeField] private string _atAnimation;

        [SerializeField] private int _atFrameIndex;

        [SerializeField] private SequencedPropAnimation _target;

        [SerializeField] private string _destinationAnimation;

        [NonSerialized] private PropAnimsConfig _config;

        internal PropAnimsConfig Config => _config;

        /// <summary>
        /// Index of the next sprite to draw from Current. It is reset to 0 when an animation wraps,
        /// when a cycle restarts after the delay, and when a signal arrives.
        /// </summary>
        [NonSerialized] private int _currentFrameId;
        [NonSerialized] private OrientedMsAnimation _current;

        private PropAnimHandle _currentPropAnim;
        /// <summary>
        /// Position of the next entry of _config.anims to play. A value equal to the count means
        /// the list is done, so the next UpdateCycle returns to the default animation.
        /// </summary>
        private int _currentAnimationIndex;

        /// <summary>
        /// Remaining ticks of the random pause. _lastDelayValue keeps the previous nonzero value,
        /// so DelayOver can detect the tick on which the countdown reached zero.
        /// </summary>
        private int _delay;
        private int _lastDelayValue;

        #region Anims

        private CharacterAnimationsTable _table;

        private UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<CharacterAnimationsTable>
            _tableLoadOperation;

        private OrientedMsAnimation Current {
            get => _current;
            // Assign _currentPropAnim before this setter, because the hook reports that handle's
            // id.
            set {
                _current = value;
                onPlayAnim?.Invoke(gameObject, _table?.name, _currentPropAnim?.Id);
            }
        }

        /// <summary>
        /// Loaded on first access, and LoadTable blocks until the load completes.
        /// </summary>
        private CharacterAnimationsTable Table {
            get {
                if (_table == null) {
                    LoadTable();
                }

                return _table;
            }
        }

        private Action _onTick;

        /// <summary>
        /// Cached so that Register passes the same delegate instance when adding it to the tick and
        /// when removing it.
        /// </summary>
        private Action OnTickAction => _onTick ??= OnTickUpdate;

        public static Action<GameObject, string, string> onPlayAnim;

        #endregion

        private void Awake() {
            Initialize();
            // Starts from the first list entry. UpdateCycle then selects that same entry again and
            // moves the index to 1.
            _currentPropAnim = _config.anims.SafeGet(0);
            Current = Table.GetAnim(_currentPropAnim.Id).OrientedAnims.SafeGet(0);
            UpdateCycle();
        }

        private void OnEnable() {
            Register(true);
        }

        private void OnDisable() {
            Register(false);
        }

        private void OnDestroy() {
            Register(false);
            ReleaseTable();
        }

        private void Register(bool toggle) {
            Tools.Tick.Register(OnTickAction, toggle);
        }

        public void Initialize() {
            _config = _animsTable.Get(_configId);
        }

        /// <summary>
        /// Ignored unless _receiveSignal is set and id names one of this prop's animations. The
        /// animation restarts at frame 0, but _currentAnimationIndex is untouched, so the list
        /// resumes where it was once this animation ends.
        /// </summary>
        public void ReceiveSignal(string id) {
            if (_receiveSignal && TryGetAnimById(id, out var animHandle)) {
                _currentFrameId = 0;
                _currentPropAnim = animHandle;
                Current = Table.GetAnim(_currentPropAnim.Id).OrientedAnims.SafeGet(0);
            }
        }

        private void LoadTable() {
            // Releases any handle kept from an earlier load first. WaitForCompletion then makes
            // the new load synchronous.
            ReleaseTable();
            _tableLoadOperation =
                CharacterAnimationsTable.LoadAsync(_animsTable.AnimTableId);
            _table = _tableLoadOperation.WaitForCompletion();
        }

        private void ReleaseTable() {
            if (_table != null) {
                UnityEngine.AddressableAssets.Addressables.Release(_tableLoadOperation);
                _table = null;
            }
        }

        /// <summary>
        /// After the last list entry, this wraps the index to 0 and rolls a new delay. Unless
        /// single sprite mode is on, it also switches to the default animation. Otherwise it plays
        /// the next list entry and advances the index. Current is refreshed in both cases.
        /// </summary>
        private void UpdateCycle() {
            if (_currentAnimationIndex >= _config.anims.Count) {
                _currentAnimationIndex = 0;
                ComputeDelay();
                if (!_config.singleSpriteMode) {
                    _currentPropAnim = _config.defaultAnim;
                }
            } else {
                _currentPropAnim = _config.anims.SafeGet(_currentAnimationIndex);
                _currentAnimationIndex++;
            }

            Current = Table.GetAnim(_currentPropAnim.Id).OrientedAnims.SafeGet(0);
        }

        private void OnTickUpdate() {
            // While the delay counts down, or always when _playOnlyDefault is set, only the
            // default loop or the single sprite is shown. UpdateDelay is evaluated first, so the
            // countdown still advances under _playOnlyDefault.
            if (!UpdateDelay() || _playOnlyDefault) {
                if (_config.singleSpriteMode) {
                    SingleSpriteMode();
                    return;
                }

                DefaultLoopAnimation();
                return;
            }

            // Example: a delay of 3 gives three ticks of default loop as it counts 3, 2, 1 down to
            // 0. On the fourth tick UpdateDelay returns true, DelayOver sees the drop to zero, and
            // the cycle restarts at the first list entry.
            if (DelayOver()) {
                _currentFrameId = 0;
                UpdateCycle();
            }

            Animate();
        }

        private bool DelayOver() {
            // Fires once per countdown, because clearing _lastDelayValue keeps it false on later
            // ticks at zero.
            if (_lastDelayValue > 0 && _delay == 0) {
                _lastDelayValue = _delay;
                return true;
            }

            return false;
        }

        private void SingleSpriteMode() {
            if (!_playOnlyDefault) {
                _renderer.sprite = _config.defaultSprite;
                _currentFrameId = 0;
            }
        }

        private void Animate() {
            // The signal is checked before the frame is drawn, so it fires on the tick that shows
            // frame _atFrameIndex of _atAnimation.
            if (_sendSignal && _currentPropAnim.Id == _atAnimation && _currentFrameId == _atFrameIndex) {
                SendSignal();
            }

            _renderer.sprite = Current.Sprites.SafeGet(_currentFrameId);

            _currentFrameId++;
            if (_currentFrameId >= Current.Sprites.Count) {
                _currentFrameId = 0;
                OnAnimationEnd();
            }
        }

        private void OnAnimationEnd() {
            UpdateCycle();
        }

        private void DefaultLoopAnimation() {
            _renderer.sprite = Current.Sprites[_currentFrameId];
            _currentFrameId++;
            if (_currentFrameId >= Current.Sprites.Count) {
                _currentFrameId = 0;
                OnDefaultAnimationEnd();
            }
        }

        private void OnDefaultAnimationEnd() {
            // Without _playOnlyDefault, the current animation simply loops from frame 0.
            if (_playOnlyDefault) {
                _currentPropAnim = _config.defaultAnim;
                Current = Table.GetAnim(_currentPropAnim.Id).OrientedAnims.SafeGet(0);
            }
        }

        private bool UpdateDelay() {
            if (_delay > 0) {
                _lastDelayValue = _delay;
                _delay--;
                return false;
            }

            return true;
        }

        private void ComputeDelay() {
            // Integer Random.Range excludes its maximum, so the +1 makes the range inclusive. For
            // example, x=2 and y=4 yield a delay of 2, 3 or 4 ticks.
            _delay = UnityEngine.Random.Range(_config.randomDelayInTicksRange.x, _config.randomDelayInTicksRange.y + 1);
        }

        private void SendSignal() {
            if (_sendSignal) {
                _target.ReceiveSignal(_destinationAnimation);
            }
        }

        private List<string> GetConfigs() {
            return _animsTable.Entries.ConvertAll(c => c.id);
        }

        /// <summary>
        /// Returns null when there is no target. If the target's config is not resolved yet, it is
        /// initialized first.
        /// </summary>
        private List<string> GetTargetAnimations() {
            if (_target.IsNull()) {
                return null;
            }

            if (_target.Config == null) {
                _target.Initialize();
            }

            return _target.Config.anims.ConvertAll(c => c.Id);
        }

        /// <summary>
        /// Returns an empty list when _randomSequence is set. Otherwise it returns the ids of this
        /// prop's animations, resolving the config on demand.
        /// </summary>
        private List<string> GetAnimations() {
            if (_randomSequence) {
                return new List<string>();
            }

            if (_config == null) {
                Initialize();
            }

            return _config.anims.ConvertAll(c => c.Id);
        }

        /// <summary>
        /// Linear search that returns the first handle whose Id matches.
        /// </summary>
        private bool TryGetAnimById(string id, out PropAnimHandle anim) {
            foreach (PropAnimHandle animHandle in _config.anims) {
                if (animHandle.Id == id) {
                    anim = animHandle;
                    return true;
                }
            }

            anim = null;
            return false;
        }
    }
}

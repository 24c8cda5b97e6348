/*
 * Drives one selectable character figure on a team-selection screen. It plays looping and random
 * idle animations on a main player, mirrors each one on synced secondary players, tints itself by
 * hover and team state, and plays a teleport-out before hiding. Animation tables load
 * synchronously in Awake and are released in OnDestroy. A shared tick callback counts ticks since
 * the last animation started; after a random delay, and at a point CanChangeAnimation allows, it
 * picks a new random idle from the list matching the selection state. Team changes start a
 * selection coroutine stored in _routine, which holds back random idles and which TpOut waits on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Characters;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.FSM;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using Values;
using Random = UnityEngine.Random;

namespace Rentetor.MetalSlug.TeamSelection
{
    public class HQCharacter : MonoBehaviour, IPointerClickHandler, ISubmitHandler, ICancelHandler, IPointerEnterHandler, ISelectHandler, IPointerExitHandler, IDeselectHandler
    {
        [Serializable]
        class SyncAnimPlayer
        {
            [SerializeField, FormerlySerializedAs("_animPrefix")] string _playerId = "computer_";

            public string PlayerId => _playerId;

            [SerializeField] CharacterAnimPlayer _animPlayer;

            /// <summary>
            /// Records whether ticking has started, so repeated InitTick or StopTick calls (Awake
            /// and OnEnable both make one) reach the inner player only once per change.
            /// </summary>
            bool _tick;

            public void InitTick()
            {
                if (_tick)
                {
                    return;
                }

                _tick = true;
                _animPlayer.InitTick();
            }

            /// <summary>
            /// With no override matching this player, the handle's InterruptSyncPlayer flag decides
            /// whether this player stops ticking or keeps its current animation. With a match, the
            /// override's Loop flag takes precedence over the caller's loop, and CancelLoop ends
            /// any running loop before the one-shot plays.
            /// </summary>
            public void PlayAnim(HQCharacterAnimHandle anim, bool loop)
            {
                if (anim == null)
                {
                    return;
                }
                OrientedMsAnimation result = anim.GetAnim(this, out SyncHQAnimHandle syncAnim);
                if (result == null)
                {
                    if (anim.InterruptSyncPlayer)
                    {
                        this.StopTick();
                    }
                    return;
                }
                this.InitTick();
                bool shouldLoop = syncAnim?.Loop ?? loop;
                if (shouldLoop)
                {
                    this._animPlayer.Loop(result, anim.flip);
                    return;
                }
                if (syncAnim != null && syncAnim.CancelLoop)
                {
                    this._animPlayer.CancelLoop();
                }
                this._animPlayer.PlayOnce(result, anim.flip);
            }

            public void StopTick()
            {
                if (!this._tick)
                {
                    return;
                }
                this._tick = false;
                this._animPlayer.StopTick();
            }
        }

        [Serializable]
        class SyncHQAnimHandle : OrientedAnimHandle
        {
            [SerializeField]
            string? _overrideTableId = "propHQ";
            
            [SerializeField, FormerlySerializedAs("animPrefix"), FormerlySerializedAs("playerId")] 
            string _playerId = "computer";

            public string PlayerId => _playerId;

            [SerializeField] bool _loop;

            public bool Loop => _loop;
            
            [SerializeField] bool _cancelLoop;

            public bool CancelLoop => _cancelLoop;

            protected override string GetTableId()
            {
                if (!_overrideTableId.IsNullOrEmpty())
                {
                    return _overrideTableId;
                }
                return "propHQ";
            }
            
            /// <summary>
            /// Lists the animations table's dropdown entries whose value contains "HQ".
            /// </summary>
            IEnumerable GetTableIds() => CharacterAnimationsTable
                .GetValueDropdownPrefixTable()
                .Where(t => t.Value.Contains("HQ"));
        }

        [Serializable]
        class HQCharacterAnimHandle : CharacterAnimHandle
        {
            protected override string GetTableId() =>
                base.GetTableId() 
                + "HQ";

            public bool flip;

            /// <summary>
            /// When true, CanChangeAnimation holds back a new random idle until the tick counter
            /// reaches the end of a play of this animation. When false, the animation can be
            /// replaced as soon as the delay runs out.
            /// </summary>
            [SerializeField] bool _waitEndOfAnimation = true;

            public bool InterruptSyncPlayer => _interruptSyncPlayer;

            public bool WaitEndOfAnimation => _waitEndOfAnimation;

            [SerializeField]
            bool _interruptSyncPlayer;
            
            [SerializeField] List<SyncHQAnimHandle> _syncOverride;
            
            public string TableId => GetTableId();

            /// <summary>
            /// Releases each override's table as well as its own.
            /// </summary>
            public override void ReleaseTable()
            {
                base.ReleaseTable();
                if (_syncOverride != null)
                {
                    foreach (SyncHQAnimHandle anim in _syncOverride)
                    {
                        anim.ReleaseTable();
                    }
                }
            }
            
            /// <summary>
            /// Returns the first override whose PlayerId matches the player's exactly, handing it
            /// back through anim so the caller can read its Loop and CancelLoop flags. When none
            /// matches, it returns null and sets anim to null.
            /// </summary>
            public OrientedMsAnimation GetAnim(SyncAnimPlayer syncAnim, out SyncHQAnimHandle anim)
            {
                foreach (SyncHQAnimHandle syncOverride in _syncOverride)
                {
                    if (string.Compare(syncOverride.PlayerId, syncAnim.PlayerId) == 0)
                    {
                        anim = syncOverride;
                        return syncOverride.GetOrientedAnim();
                    }
                }

                anim = null;
                return null;
            }
        }
        
        [SerializeField] HQCharacterTable _map; 
        
        [SerializeField] Color _notSelectedColor = Color.yellow;

        [SerializeField] Color _selectedColor = Color.yellow;

        [SerializeField] Color _teamFullColor = Color.yellow;

        [SerializeField] Color _hoverNotSelectedColor = Color.yellow;

        [SerializeField] Color _hoverSelectedColor = Color.red;

        [SerializeField] Color _hoverTeamFullColor = Color.gray;

        [SerializeField] Color _tpOutColor = Color.white.SetAlpha(0);

        [SerializeField] FlowPostProcess _postProcess;

        [SerializeField] StateActivator _activator;

        [SerializeField] CharacterSheet _sheet;

        [SerializeField] CharacterList _availableCharacters;

        [SerializeField] CharacterReference _selectedCharacter;

        [SerializeField] TeamConfig _team;

        [SerializeField] ColorTarget _colorTarget;
        
        [SerializeField] BoolTarget _isAvailable;

        [SerializeField] BoolTarget _isSelected;

        [SerializeField] CharacterAnimPlayer _animPlayer;

        [SerializeField] List<SyncAnimPlayer> _syncAnimPlayers;

        /// <summary>
        /// Tick-delay range for random idles; GetRandomDelay reads x as inclusive and y as
        /// exclusive.
        /// </summary>
        [SerializeField] Vector2IntValueRef _randomDelayInTicksRange;

        /// <summary>
        /// Last known team membership, compared in OnTeamUpdated so that work runs only when
        /// membership changes.
        /// </summary>
        bool _selected;

        [SerializeField] HQCharacterAnimHandle _idle;

        [SerializeField] List<HQCharacterAnimHandle> _idles;
        
        [SerializeField, FormerlySerializedAs("_onSelected")] HQCharacterAnimHandle _onSelectedTransition;
        
        [SerializeField] HQCharacterAnimHandle _selectedIdle;
        
        [SerializeField] List<HQCharacterAnimHandle> _selectedIdles;
        
        [SerializeField] HQCharacterAnimHandle _tpOut;

        /// <summary>
        /// Seconds that TpOut and OnSelectionRoutine wait for CanChangeAnimation before forcing the
        /// switch.
        /// </summary>
        [SerializeField] FloatValueRef _maxWaitTimeBeforeTpOut;

        HQCharacterAnimHandle _currentAnimation;

        /// <summary>
        /// Tick length of the current animation, or 0 when the handle gives no oriented animation.
        /// </summary>
        int _currentDuration;

        /// <summary>
        /// Counter advanced by OnTick. PlayAnim starts it at minus the duration, so the random
        /// delay is measured from the end of the first play.
        /// </summary>
        int _currentTickId;

        /// <summary>
        /// Value the counter must exceed before a random idle can start. TpOut sets it to
        /// Int32.MaxValue, so no random idle follows the teleport.
        /// </summary>
        int _nextTickId;

        /// <summary>
        /// Index of the last random pick, shared by both idle lists, so GetRandomAnim does not
        /// repeat it.
        /// </summary>
        int _lastAnimId;

        /// <summary>
        /// Coroutine of the current selection transition; while it runs, OnTick starts no random
        /// idle.
        /// </summary>
        WaitForRentetorCoroutine _routine;

        [SerializeField] CharacterAudioEventTable _audioTable;
        
        [SerializeField] AudioPlayer _audioPlayer;
        
        /// <summary>
        /// Each callback is created once and reused, so the same delegate instance goes to every
        /// register and unregister call.
        /// </summary>
        Action _onAvailableChangeCallback;
        Action OnAvailableChangeCallback =>
            _onAvailableChangeCallback ??= OnAvailableChange;

        Action _onTeamUpdatedAction;
        Action OnTeamUpdatedAction => 
            _onTeamUpdatedAction ??= OnTeamUpdated;

        Action _onTickCallback;
        Action OnTickCallback => _onTickCallback ??= () => OnTick();

        /// <summary>
        /// Static hook that reports every PlayAnim call with the object, table id and animation id,
        /// or with nulls when the handle is null.
        /// </summary>
        public static Action<GameObject, string, string> onPlayAnim;

        /// <summary>
        /// Availability and sheet-table registration happen once here and last until OnDestroy,
        /// unlike team and tick listening, which follow enable state. Handles get the sheet before
        /// their tables load, and then the idle starts looping.
        /// </summary>
        void Awake()
        {
            this.RegisterAvailability(true);
            this.SetAvailability();
            this.SetupSheet();
            LoadAnimations();
            PlayAnim(_idle, true, out _);
            _isSelected.SafeSetValue(_selected);
            
            _animPlayer.InitTick();
            foreach (SyncAnimPlayer syncAnim in _syncAnimPlayers)
            {
                syncAnim.InitTick();
            }
        }

        void OnEnable() => Register(true);

        void OnDisable() => Register(false);

        void OnDestroy()
        {
            UnloadAnimations();
            Register(false);
            RegisterAvailability(false);
        }

        /// <summary>
        /// Adds or removes this figure both as a listener on the available characters and in the
        /// sheet-to-figure table.
        /// </summary>
        void RegisterAvailability(bool toggle)
        {
            _availableCharacters.Listen(this, OnAvailableChangeCallback, toggle);
            _map.Register(_sheet, this, toggle);
        }

        /// <summary>
        /// Team and tick listening, plus the players' ticking, follow enable state, so a disabled
        /// figure neither reacts nor animates.
        /// </summary>
        void Register(bool toggle)
        {
            _team.Listen(this, OnTeamUpdatedAction, toggle);
            Tick.Register(OnTickCallback, toggle);
            
            if (toggle)
            {
                _animPlayer.InitTick();
                foreach (SyncAnimPlayer syncAnim in _syncAnimPlayers)
                {
                    syncAnim.InitTick();
                }
            }
            else
            {
                _animPlayer.StopTick();
                foreach (SyncAnimPlayer syncAnim in _syncAnimPlayers)
                {
                    syncAnim.StopTick();
                }
            }
        }

        public CharacterSheet CharacterSheet => _sheet;

        /// <summary>
        /// Waits for any running selection coroutine, then for up to the max wait time for an
        /// animation boundary. It then stops the routine, applies the teleport tint, ends looping
        /// and plays the teleport-out once. The object is deactivated once the player's current
        /// animation moves on from it, or at once if the handle gives no animation.
        /// </summary>
        public IEnumerator TpOut()
        {
            float time = 0;
            yield return _routine;
            while (time < _maxWaitTimeBeforeTpOut && !CanChangeAnimation())
            {
                yield return null;
                time += Time.deltaTime;
            }
            
            _routine.SafeStopIfRunning();
            _colorTarget.SafeSetValue(_tpOutColor);
            _animPlayer.CancelLoop();
            PlayAnim(_tpOut, false, out OrientedMsAnimation result);
            // An int counter can never exceed Int32.MaxValue, so OnTick cannot start a random idle
            // over the teleport.
            _nextTickId = Int32.MaxValue;
            if (result == null)
            {
                this.SafeSetGameobjectActive(false);
                yield break;
            }
            
            yield return _animPlayer.WaitForCurrentChange(result);
            
            this.SafeSetGameobjectActive(false);
        }

        /// <summary>
        /// Hover and keyboard selection share the hover tint; pointer enter and exit route here and
        /// to OnDeselect.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            this.SetHoverColor();
            eventData.Use();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnSelect(eventData);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            this.SetColor();
            eventData.Use();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnDeselect(eventData);
        }

        /// <summary>
        /// Left clicks also arrive here. The sheet is stored as the chosen character, and the
        /// post-process and state change run in a coroutine started through CoroutineHelper rather
        /// than on this component.
        /// </summary>
        public void OnSubmit(BaseEventData eventData)
        {
            _selectedCharacter.SafeSetObject(_sheet);
            CoroutineHelper.StartCoroutine(OnSubmitRoutine());
            SetHoverColor();
            eventData.Use();
        }

        /// <summary>
        /// Right clicks also arrive here; the event is consumed only when the sheet was actually
        /// removed from the team.
        /// </summary>
        public void OnCancel(BaseEventData eventData)
        {
            if (_team.TryRemove(CharacterSheet))
            {
                eventData.Use();
            }
        }

        /// <summary>
        /// Buttons other than left and right are ignored.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                OnSubmit(eventData);
                return;
            }

            if (eventData.button == PointerEventData.InputButton.Right)
            {
                OnCancel(eventData);
            }
        }

        /// <summary>
        /// Each table is loaded synchronously, blocking until done, so every handle can return its
        /// animation right after Awake.
        /// </summary>
        void LoadAnimations()
        {
            _idle.LoadTable().WaitForCompletion();
            foreach (HQCharacterAnimHandle anim in _idles)
            {
                anim.LoadTable().WaitForCompletion();
            }
            
            _onSelectedTransition.LoadTable().WaitForCompletion();
            
            _selectedIdle.LoadTable().WaitForCompletion();
            foreach (HQCharacterAnimHandle anim in _selectedIdles)
            {
                anim.LoadTable().WaitForCompletion();
            }
            
            _tpOut.LoadTable().WaitForCompletion();
        }

        /// <summary>
        /// Releases the same handles that LoadAnimations loaded.
        /// </summary>
        void UnloadAnimations()
        {
            _idle.ReleaseTable();
            foreach (HQCharacterAnimHandle anim in _idles)
            {
                anim.ReleaseTable();
            }
            
            _onSelectedTransition.ReleaseTable();
            
            _selectedIdle.ReleaseTable();
            foreach (HQCharacterAnimHandle anim in _selectedIdles)
            {
                anim.ReleaseTable();
            }

            _tpOut.ReleaseTable();
        }

        void OnAvailableChange()
        {
            SetAvailability();
        }

        void SetAvailability()
        {
            _isAvailable.SafeSetValue(_availableCharacters.Contains(_sheet));
        }

        /// <summary>
        /// Team membership is checked first, then a full team, then the plain hover tint, so a
        /// member of a full team still shows the selected hover color.
        /// </summary>
        void SetHoverColor()
        {
            Color color;
            if (_team.Contains(_sheet))
            {
                color = _hoverSelectedColor;
            }
            else if (_team.GetIsComplete())
            {
                color = _hoverTeamFullColor;
            }
            else
            {
                color = _hoverNotSelectedColor;
            }

            _colorTarget.SafeSetValue(color);
        }

        /// <summary>
        /// Uses the same priority as SetHoverColor with the non-hover colors; OnDeselect calls it
        /// to restore the tint.
        /// </summary>
        void SetColor()
        {
            Color color;
            if (_team.Contains(_sheet))
            {
                color = _selectedColor;
            }
            else if (_team.GetIsComplete())
            {
                color = _teamFullColor;
            }
            else
            {
                color = _notSelectedColor;
            }

            _colorTarget.SafeSetValue(color);
        }

        /// <summary>
        /// A null handle leaves the current animation and counters unchanged and only reports nulls
        /// through onPlayAnim. Otherwise the main player loops or plays once, every synced player
        /// follows, and the counters restart.
        /// </summary>
        void PlayAnim(HQCharacterAnimHandle anim, bool loop, out OrientedMsAnimation oriented)
        {
            if (anim == null)
            {
                oriented = null;
                onPlayAnim?.Invoke(gameObject, null, null);
                return;
            }
            
            _currentAnimation = anim;
            oriented = anim.GetOrientedAnim();
            if (loop)
            {
                _animPlayer.Loop(oriented, anim.flip);
            }
            else
            {
                _animPlayer.PlayOnce(oriented, anim.flip);
            }

            foreach (SyncAnimPlayer syncAnim in _syncAnimPlayers)
            {
                syncAnim.PlayAnim(anim, loop);
            }

            _currentDuration = oriented?.TickDuration ?? 0;
            // Example: a 20-tick animation with a delay of 10 starts the counter at -20, so OnTick
            // first gets past the delay check on the 31st tick.
            _currentTickId = -_currentDuration;
            _nextTickId = GetRandomDelay(_randomDelayInTicksRange);

            onPlayAnim?.Invoke(gameObject, anim.TableId, anim.Id);
        }

        /// <summary>
        /// Updates that leave membership unchanged are ignored, so the selection animation and
        /// voice play only when the figure joins the team. Any running selection routine is stopped
        /// before switching either way.
        /// </summary>
        void OnTeamUpdated()
        {
            bool selected = _team.Contains(_sheet);

            if (selected == _selected)
            {
                return;
            }

            _selected = selected;
            _isSelected.SafeSetValue(selected);
            
            _routine.SafeStopIfRunning();
            if (selected)
            {
                _routine = CoroutineHelper.StartCoroutine(OnSelectionRoutine());
                if (_audioTable.TryGetValue(_sheet, out var audioEvent))
                {
                    _audioPlayer.Play(audioEvent);
                }
            }
            else
            {
                PlayAnim(_idle, true, out _);
            }
        }

        /// <summary>
        /// The checks run in order: the delay has passed, the current animation allows a change,
        /// and no selection routine is running. Only then does a random idle from the list for the
        /// selection state play once.
        /// </summary>
        void OnTick()
        {
            _currentTickId++;
            if (_currentTickId <= _nextTickId)
            {
                return;
            }

            if (!CanChangeAnimation())
            {
                return;
            }

            if (!_routine.IsNullOrStopped())
            {
                return;
            }
            
            HQCharacterAnimHandle anim = _selected ? GetRandomAnim(_selectedIdles) : GetRandomAnim(_idles);
            PlayAnim(anim, false, out _);
        }

        /// <summary>
        /// True when nothing has played yet, when the current handle does not wait for its end, or
        /// when the counter's PositiveModulo by the duration is 0. With the counter starting at
        /// minus the duration, those are the values where a play of the animation ends.
        /// </summary>
        bool CanChangeAnimation()
        {
            return _currentAnimation == null 
                   || !_currentAnimation.WaitEndOfAnimation 
                   || _currentTickId.PositiveModulo(_currentDuration) == 0;
        }

        /// <summary>
        /// Lists of zero or one element return SafeGet(0) without touching _lastAnimId. Otherwise
        /// an index from 0 to count - 1 is drawn, and redrawn by recursion while it equals the last
        /// pick; with three idles and a last pick of 1, only 0 or 2 comes back.
        /// </summary>
        HQCharacterAnimHandle GetRandomAnim(List<HQCharacterAnimHandle> anims)
        {
            int count = anims.Count;

            if (count <= 1)
            {
                return anims.SafeGet(0);
            }

            int id = Random.Range(0, count);

            if (id == _lastAnimId)
            {
                return GetRandomAnim(anims);
            }

            _lastAnimId = id;
            return anims.SafeGet(id);
        }

        /// <summary>
        /// Unity's integer Random.Range excludes the max, so a range of (30, 60) gives 30 to 59.
        /// </summary>
        int GetRandomDelay(Vector2Int randomTickDelayRange)
        {
            return Random.Range(randomTickDelayRange.x, randomTickDelayRange.y);
        }

        /// <summary>
        /// Waits for an animation boundary, for at most the max wait time, before switching.
        /// </summary>
        IEnumerator OnSelectionRoutine()
        {
            float time = 0;
            while (time < _maxWaitTimeBeforeTpOut && !CanChangeAnimation())
            {
                yield return null;
                time += Time.deltaTime;
            }

            // The looping selected idle is set before the one-shot transition, so the transition
            // is the last PlayAnim and its duration drives the counters.
            PlayAnim(_selectedIdle, true, out _);
            PlayAnim(_onSelectedTransition, false, out _);
        }
        
        /// <summary>
        /// Each step is skipped when its component is absent, and the state change is requested
        /// only after the post-process finishes.
        /// </summary>
        IEnumerator OnSubmitRoutine()
        {
            if (_postProcess.IsNotNull())
            {
                yield return _postProcess.PostProcess();
            }

            if (_activator.IsNotNull())
            {
                _activator.RequestNextState();
            }
        }

        /// <summary>
        /// Reassigns the sheet to every handle and shows the first sprite of the idle for that
        /// sheet.
        /// </summary>
        void OnSheetChange()
        {
            SetupSheet();
            Preview(_idle);
        }

        /// <summary>
        /// Yields the four single handles, then both lists; Setup skips any null entry.
        /// </summary>
        IEnumerable<HQCharacterAnimHandle> GetAnims()
        {
            yield return _idle;
            yield return _selectedIdle;

            yield return _onSelectedTransition;
            yield return _tpOut;
            
            foreach (HQCharacterAnimHandle anim in _idles)
            {
                yield return anim;
            }
            
            foreach (HQCharacterAnimHandle anim in _selectedIdles)
            {
                yield return anim;
            }
        }

        void Setup(HQCharacterAnimHandle anim)
        {
            if (anim != null)
            {
                anim.Sheet = _sheet;
            }
        }

        /// <summary>
        /// Shows the first sprite of the handle's animation on the renderer without starting
        /// playback. It returns early if the player, its renderer or the animation is missing.
        /// </summary>
        void Preview(HQCharacterAnimHandle anim)
        {
            if (_animPlayer.IsNull() || _animPlayer.Renderer.IsNull())
            {
                return;
            }
            
            var result = anim.GetOrientedAnim();
            if (result == null)
            {
                return;
            }
            
            var firstSprite = result.Sprites.First();

            _animPlayer.Renderer.SafeSetSprite(firstSprite);
            _animPlayer.Renderer.RentetorSetDirty();
        }

        /// <summary>
        /// Without a sheet, the handles are left as they are.
        /// </summary>
        void SetupSheet()
        {
            if (_sheet.IsNull())
            {
                return;
            }

            foreach (HQCharacterAnimHandle anim in GetAnims())
            {
                this.Setup(anim);
            }
        }
    }
}

/*
 * Plays the car-select cutscene as an FSM transition. On the first run it loads a character
 * animation table through Addressables, and it releases that table when the object is destroyed.
 * The team from _players is split into a driver (the first member) and passengers sorted by
 * _passengerOrder. Three phases then run strictly one after another: teleport-out of the HQ
 * characters, teleport-in animations on the car's players, and start-car animations. Each phase
 * starts its coroutines together and waits for all of them. The animation players tick only while
 * this sequence runs.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Characters;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Values;

namespace Rentetor.MetalSlug.TeamSelection
{
    internal class CarSelectTransition : TransitionView
    {
        [SerializeField] private TeamConfig _players = default;
        [SerializeField] private HQCharacterTable _characters = default;
        [SerializeField] private string _animTablePrefix = "carselectHQ";
        /// <summary>
        /// Player slot for the driver; its prefixes and format string build the driver's animation
        /// names.
        /// </summary>
        [SerializeField] private CharacterAnim _driver = default;
        /// <summary>
        /// Indexed in parallel with the sorted passenger list, so passenger i plays on slot i.
        /// </summary>
        [SerializeField] private List<CharacterAnim> _passengers;
        /// <summary>
        /// Car animations that play alongside the characters in the teleport and start phases.
        /// </summary>
        [SerializeField] private List<CarAnim> _syncAnims;
        /// <summary>
        /// Ranking of sheets used to sort passengers into their seat slots.
        /// </summary>
        [SerializeField] private List<CharacterSheet> _passengerOrder;
        
        /// <summary>
        /// Set only after a successful load; null means the table is not loaded or has been
        /// released.
        /// </summary>
        private CharacterAnimationsTable _table;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ReleaseTable();
        }

        protected override IEnumerator GetRun()
        {
            // The load happens once, and later runs reuse the table. If the table is still null,
            // the next run tries the load again.
            if (_table == null)
            {
                yield return LoadTable();
            }
            yield return TeamSelectionAnim();
        }

        
        /// <summary>
        /// Kept so ReleaseTable can release the same operation that produced _table.
        /// </summary>
        private AsyncOperationHandle<CharacterAnimationsTable> _tableLoadOperation;
        
        private IEnumerator LoadTable()
        {
            _tableLoadOperation = CharacterAnimationsTable.LoadAsync(_animTablePrefix);
            yield return _tableLoadOperation;
            if (_tableLoadOperation.Status == AsyncOperationStatus.Succeeded)
            {
                _table = _tableLoadOperation.Result;
            }
        }

        private void ReleaseTable() 
        {
            // Releases only when the load succeeded. Clearing _table afterwards makes a second
            // call do nothing.
            if (_table != null)
            {
                Addressables.Release(_tableLoadOperation);
                _table = null;
            }
        }
        
        private IEnumerator TeamSelectionAnim()
        {
            // The using block scopes the pooled team list to the three animation phases.
            using (var team = PoolableList<CharacterConfig>.Pool(_players.GetValue))
            {
                var passengers = team.List;
                // The first team member becomes the driver, and the remaining entries are the
                // passengers.
                var driver = passengers.RemoveAtAndGet(0);
                // Sorts by each sheet's index in _passengerOrder. With the order [A, B, C], the
                // passengers [C, A] compare as 2 and 0 and become [A, C]. A sheet missing from the
                // order gets index -1 and sorts ahead of all listed sheets.
                passengers.Sort((p1, p2) => _passengerOrder.IndexOf(p1.Sheet) - _passengerOrder.IndexOf(p2.Sheet));

                // Ticking starts before the first phase. Each yield below waits for its whole
                // phase, so the phases never overlap.
                ToggleTick(true);
                yield return TPOutAllCharacters(driver, passengers);
                yield return TPInAllCharacters(driver, passengers);
                yield return StartCarAllCharacters(driver, passengers);
            }
            ToggleTick(false);
        }

        private IEnumerator TPInAllCharacters(CharacterConfig driver, List<CharacterConfig> passengers)
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                // Each routine starts immediately and is collected, so WaitForRoutines finishes
                // only after the slowest one.
                CoroutineHelper.StartAndAddRoutine(TPInAnimation(driver, _driver, _driver.TpPrefix), routines);
                for (int i = 0; i < passengers.Count; i++)
                {
                    var anim = _passengers.SafeGet(i);
                    CoroutineHelper.StartAndAddRoutine(TPInAnimation(passengers[i], anim, anim.TpPrefix), routines);
                }
                // CarAnimation contains no yield, so it runs as soon as it is called. It starts
                // the car animations as separate coroutines and returns null, so those animations
                // are not among the routines waited for below.
                CoroutineHelper.StartAndAddRoutine(CarAnimation("tp"), routines);
                yield return routines.WaitForRoutines();
            }
        }
        
        private IEnumerator TPOutAllCharacters(CharacterConfig driver, List<CharacterConfig> passengers)
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                CoroutineHelper.StartAndAddRoutine(TPOutCharacter(driver), routines);
                foreach (var passenger in passengers)
                {
                    CoroutineHelper.StartAndAddRoutine(TPOutCharacter(passenger), routines);
                }

                yield return routines.WaitForRoutines();
                routines.Clear();
            }
        }

        private IEnumerator StartCarAllCharacters(CharacterConfig driver, List<CharacterConfig> passengers)
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                CoroutineHelper.StartAndAddRoutine(StartCar(driver, _driver), routines);
                for (int i = 0; i < passengers.Count; i++) 
                {
                    CoroutineHelper.StartAndAddRoutine(StartCar(passengers[i], _passengers.SafeGet(i)), routines);
                }
                // Unlike the teleport phase, the car's start animations are collected here, so
                // this phase also waits for them.
                foreach (var anim in _syncAnims) CoroutineHelper.StartAndAddRoutine(StartCar(anim), routines);
                yield return routines.WaitForRoutines();
            }
        }

        private bool TryGetHQCharacter(CharacterConfig character, out HQCharacter hqCharacter)
        {
            // Characters without an entry in the HQ table are skipped by TPOutCharacter.
            return _characters.TryGetValue(character.Sheet, out hqCharacter);
        }

        private IEnumerator TPOutCharacter(CharacterConfig character)
        {
            if (TryGetHQCharacter(character, out var hqCharacter))
            {
                yield return hqCharacter.TpOut();
            }
        }

        private IEnumerator TPInAnimation(CharacterConfig character, CharacterAnim anim, string prefix)
        {
            // With prefix "tp", AnimPrefix "_{0}" and a sheet Prefix of "p", the name looked up is
            // "tp_p".
            yield return PlayAnimation(anim.Player, prefix + anim.GetAnimPrefix(character));
        }

        private IEnumerator CarAnimation(string prefix)
        {
            foreach (var anim in _syncAnims) CoroutineHelper.StartCoroutine(PlayAnimation(anim.Player, prefix + anim.AnimPrefix));
            return null;
        }
        
        private IEnumerator StartCar(CharacterConfig character, CharacterAnim anim)
        {
            // With the defaults, the name is "start" plus the formatted sheet part, for example
            // "start_p". The cleanup step runs only after the animation ends.
            yield return PlayAnimation(anim.Player, anim.StartPrefix + anim.GetAnimPrefix(character));
            OnAfterCarStart(anim);
        }

        private IEnumerator StartCar(CarAnim anim)
        {
            // With the default fields, this plays "start_carBack".
            yield return PlayAnimation(anim.Player, anim.StartPrefix + anim.AnimPrefix);
            OnAfterCarStart(anim);
        }
        
        private IEnumerator PlayAnimation(CharacterAnimPlayer player, string anim)
        {
            // The player is activated even if the name is missing from the table; in that case the
            // routine ends at once without playing anything.
            player.SafeSetGameobjectActive(true);
            var msAnimation = _table.GetAnim(anim);
            if (msAnimation == null) yield break;
            var animation =  msAnimation.GetOrientedAnim(string.Empty);
            player.ClearCurrent();
            player.PlayOnce(animation, false);
            yield return player.WaitForCurrentChange(animation);
        }

        private void OnAfterCarStart(Anim anim)
        {
            // When the flag is set, the animation is cleared and the sprite removed, so no last
            // frame stays on screen after the car starts.
            if (anim.DisableAfterCarStart)
            {
                anim.Player.ClearCurrent();
                anim.Player.Renderer.SafeSetSprite(null);
            }
            
        }

        private void ToggleTick(bool toggle) 
        {
            // Covers the driver, passenger and car players; the overload below skips any player
            // that is null.
            ToggleTick(_driver.Player, toggle);
            foreach (var anim in _passengers) ToggleTick(anim.Player, toggle);
            foreach (var anim in _syncAnims) ToggleTick(anim.Player, toggle);
        }

        private void ToggleTick(CharacterAnimPlayer player, bool toggle) 
        {
            if (player != null) 
            {
                if (toggle) player.InitTick();
                else player.StopTick();
            }
        }
        
        /// <summary>
        /// Settings shared by character and car slots: the player to drive and the prefixes that
        /// start its animation names.
        /// </summary>
        [System.Serializable]
        private class Anim 
        {
            public CharacterAnimPlayer Player;
            public string TpPrefix = "tp";
            public string StartPrefix = "start";
            /// <summary>
            /// FormerlySerializedAs lets values saved under the name DisableAtStartEnd still load
            /// into this field.
            /// </summary>
            [UnityEngine.Serialization.FormerlySerializedAs("DisableAtStartEnd")]
            public bool DisableAfterCarStart = false;
        }
        
        [System.Serializable]
        private class CharacterAnim : Anim
        {
            /// <summary>
            /// Format string in which {0} is replaced by the character sheet's Prefix.
            /// </summary>
            public string AnimPrefix = "_{0}";

            public string GetAnimPrefix(CharacterConfig character) => string.Format(AnimPrefix, character.Sheet.Prefix);
        }
        
        [System.Serializable]
        private class CarAnim : Anim
        {
            /// <summary>
            /// A plain suffix, not a format string, because car animations do not depend on a
            /// character.
            /// </summary>
            public string AnimPrefix = "_carBack";
        }
    }
}

/*
 * Checks the rules and failure paths of the team screen and of the tools it uses. xUnit makes a
 * new RuleTests for each test, so each test gets its own TeamScreen with seed 3, which is disposed
 * afterwards through Dispose. Commands go in as text through Run, and the tests then check the
 * report lines, the team, the picks and how often listeners ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.TeamSelection;
using Rentetor.Tools;
using UnityEngine;
using Xunit;
using static Example.Loader;

namespace Tests
{
    /// <summary>
    /// The rules and error paths that the screen rests on.
    /// </summary>
    public sealed class RuleTests : IDisposable
    {
        readonly TeamScreen _screen = new TeamScreen(seed: 3);

        public void Dispose() => _screen.Dispose();

        List<string> Run(params string[] commands)
        {
            Array.ForEach(commands, c => _screen.Run(c));
            return _screen.Report().ToList();
        }

        /// <summary>
        /// Lets a test set, and later change, the table id that the handle loads from.
        /// </summary>
        sealed class Handle : OrientedAnimHandle
        {
            public string Table;

            protected override string GetTableId() => Table;
        }

        [Fact]
        public void TeamConfigTakesNoNullSheetRemovesOnlyMembersAndAnEmptyTeamIsComplete()
        {
            var team = Asset<TeamConfig>("Team");
            int calls = 0;
            team.Listen(this, () => calls++, true);
            Assert.True(team.GetIsComplete());
            team.Init(2);
            team.Init(2);
            Assert.Equal(2, team.GetValue.Count);
            Assert.False(team.Contains(null));
            Assert.False(team.TryRemove(_screen.Sheets["Ada"]));
            // There is one call per Init; the checks and the failed removal notify no listener.
            Assert.Equal(2, calls);
        }

        [Fact]
        public void TheFlowFollowsOnlyTheCurrentStateAndItsConditions()
        {
            // With no recruit picked yet, neither the pick state nor Go may move the flow on.
            Assert.False(_screen.PickState.TryRequestNextState());
            Assert.False(_screen.Go.RequestNextState());
            Assert.Same(_screen.TeamState, _screen.Flow.Current);
            // A team update that leaves a recruit's membership as it was replays nothing for it.
            Run("click Ada");
            var events = Run("click Bo", "right Bo", "click Cy", "click Bo");
            Assert.DoesNotContain(events, e => e.StartsWith("anim Ada") || e.Contains("join_Ada"));
            // Bo is clicked twice in this run, and each of those clicks is expected to play Bo's
            // join sound.
            Assert.Equal(2, events.Count(e => e == "sound join_Bo"));
            // A recruit clicked when the team is full is dropped, and the pick is cleared.
            Run("click Dee");
            Assert.DoesNotContain(_screen.Team.GetValue, c => c.Sheet == _screen.Sheets["Dee"]);
            Assert.Null(_screen.Chosen.Object);
        }

        [Fact]
        public void TheCharacterSelectorFollowsTheListWhileShownAndFreesItsItemsAfter()
        {
            Run("slot 2");
            Assert.Equal(3, _screen.Picks().Count);
            _screen.Characters.Set(_screen.Sheets.Values.ToList());
            Assert.Equal(new[] { "Ada", "Bo", "Cy", "Dee" }, _screen.Picks().Select(p => p.Item.DisplayName));
            Run("pick Dee");
            Assert.Empty(_screen.Picks());
            // "slot 2" is expected to fill index 1 of the team, and the picks are freed once one
            // is chosen.
            Assert.Same(_screen.Sheets["Dee"], _screen.Team.GetValue[1].Sheet);
        }

        [Fact]
        public void ARuntimeTableRemovesAKeyOnlyWhileItMapsToThatValue()
        {
            var table = Asset<CharacterStartingKitRuntimeTable>("Kits");
            var sheet = _screen.Sheets["Bo"];
            int calls = 0;
            table.Listen(this, () => calls++, true);
            table.Register(sheet, 1, true);
            // This call is ignored because the key maps to 1, not 0, so nothing is removed and no
            // listener is called.
            table.Register(sheet, 0, false);
            Assert.True(table.TryGetValue(sheet, out int kit) && kit == 1);
            table.Register(sheet, 1, false);
            Assert.False(table.TryGetValue(sheet, out _));
            // The two calls come from the add and from the matching removal.
            Assert.Equal(2, calls);
        }

        [Fact]
        public void TheTickCallsEachCallbackOnceAndNoneRemovedDuringATick()
        {
            int calls = 0;
            Action counted = () => calls++;
            Action removing = () => Tick.Register(counted, false);
            Tick.Register(removing, true);
            Tick.Register(counted, true);
            Tick.Register(counted, true);
            // One tick of 1/12 second runs. The removing callback was registered first, so it runs
            // first and takes counted off, and counted is skipped.
            Host.RunFrame(Tick.Period);
            Assert.Equal(0, calls);
            Tick.Register(removing, false);
            Tick.Register(counted, true);
            Host.RunFrame(Tick.Period);
            // The callback list is static and outlives the test, so counted is taken off before
            // the assertion can fail.
            Tick.Register(counted, false);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void AnAnimHandleLoadsItsTableAtFirstUseAndReloadsItUnderANewId()
        {
            var handle = Set(new Handle { Table = "adaHQ" }, ("_id", "idle"));
            Assert.Equal("adaHQ/idle/0", handle.GetOrientedAnim().Sprites[0].name);
            handle.Table = "boHQ";
            // The table id changed but the handle was not refreshed, so the sprite still comes
            // from adaHQ.
            Assert.Equal("adaHQ/idle/0", handle.GetOrientedAnim().Sprites[0].name);
            handle.RefreshTable();
            Assert.Equal("boHQ/idle/0", handle.GetOrientedAnim().Sprites[0].name);
            Assert.Null(Set(new Handle { Table = "boHQ" }, ("_id", "dance")).GetOrientedAnim());
            Assert.Null(new Handle { Table = "nowhereHQ" }.GetOrientedAnim());
        }

        [Fact]
        public void ListsAndRoutinesKeepTheRulesTheScreenReliesOn()
        {
            var source = new List<int> { 1, 2 };
            var pooled = PoolableList<int>.Pool(source);
            pooled.List.Add(3);
            // The pooled list is a copy, so adding to it leaves the source at two items.
            Assert.Equal(2, source.Count);

            var routines = new List<WaitForRentetorCoroutine>();
            CoroutineHelper.StartAndAddRoutine(null, routines);
            // A null routine adds nothing to the list.
            Assert.Empty(routines);
        }
    }
}

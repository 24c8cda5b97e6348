/*
 * Tests drive a TeamScreen only through text commands such as "click", "slot", "pick", "go",
 * "hover", "popup" and "wait", and then check its report lines, team names, slot and recruit
 * descriptions and the sprite names on its renderers. Each command must be accepted, or the test
 * fails naming it. Frame-by-frame checks call "wait 1" in a loop and record each sprite change, so
 * the order of animation clips can be compared. The assembly attribute below turns off parallel
 * runs, so the tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.TeamSelection;
using Rentetor.Tools;
using UnityEngine;
using Xunit;
using static Example.Loader;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One test for each thing the screen does, built and driven as the example does it.
    /// </summary>
    public sealed class ScreenTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own screen. The fixed
        /// seed keeps its random choices the same from run to run.
        /// </summary>
        readonly TeamScreen _screen = new TeamScreen(seed: 7);

        /// <summary>
        /// xUnit calls this after each test, so each screen is disposed before the next test builds
        /// its own.
        /// </summary>
        public void Dispose() => _screen.Dispose();

        /// <summary>
        /// Runs the commands; what happened and what the screen shows.
        /// </summary>
        List<string> Run(params string[] commands)
        {
            foreach (string command in commands)
            {
                // The command text is the failure message, so an unaccepted command names itself.
                // With no commands this only collects the report.
                Assert.True(_screen.Run(command), command);
            }
            // The report is copied into a list so callers can search it or append later reports to
            // it.
            return _screen.Report().ToList();
        }

        /// <summary>
        /// An empty slot reads "-". The sheet is tested through its implicit bool conversion
        /// instead of a null check.
        /// </summary>
        string[] TeamNames => _screen.Team.GetValue.Select(c => c.Sheet ? c.Sheet.DisplayName : "-").ToArray();

        /// <summary>
        /// Slot numbers count from one: Slot(1) reads Slots()[0].
        /// </summary>
        string Slot(int number) => _screen.DescribeSlot(_screen.Slots()[number - 1]);

        string Recruit(string name) => _screen.DescribeRecruit(_screen.Recruits[name]);

        static string Sprite(Component owner) => TeamScreen.Anim(owner.GetComponent<SpriteRenderer>());

        /// <summary>
        /// Drops the frame index, so "adaHQ/selected_idle/3" becomes "adaHQ/selected_idle". A name
        /// with no '/' gives Substring a length of -1, which throws.
        /// </summary>
        static string Clip(string sprite) => sprite.Substring(0, sprite.LastIndexOf('/'));

        /// <summary>
        /// For example, Frames("x", 3) yields "x/0", "x/1" and "x/2".
        /// </summary>
        static IEnumerable<string> Frames(string anim, int count) => Enumerable.Range(0, count).Select(i => $"{anim}/{i}");

        [Fact]
        public void StartSetsUpThreeEmptySlotsAndGoCannotBePressed()
        {
            Assert.Equal(new[] { "-", "-", "-" }, TeamNames);
            Assert.False(_screen.Team.GetIsComplete());
            Assert.False(_screen.Go.CanActivate);
            Assert.Same(_screen.TeamState, _screen.Flow.Current);
            Assert.All(_screen.Slots(), slot => Assert.EndsWith("empty yes", _screen.DescribeSlot(slot)));
        }

        [Fact]
        public void ClickingARecruitAddsOrRemovesItAndARightClickTakesAMemberOut()
        {
            Run("click Bo", "click Cy");
            Assert.Equal(new[] { "Bo", "Cy", "-" }, TeamNames);
            Run("click Bo");
            // Removing Bo leaves slot 1 empty; Cy does not move up to fill it.
            Assert.Equal(new[] { "-", "Cy", "-" }, TeamNames);
            Assert.Contains("the click was used", Run("right Cy"));
            Assert.Equal(new[] { "-", "-", "-" }, TeamNames);
            // A right click on a recruit who is not in the team is reported as unused.
            Assert.Contains("the click was not used", Run("right Ada"));
        }

        [Fact]
        public void AClickedSlotIsFilledWithThePickedRecruitUnlessItIsInTheTeam()
        {
            Run("click Ada", "click Bo", "slot 1");
            Assert.Same(_screen.PickState, _screen.Flow.Current);
            // Bo is already in the team, so the pick is refused and the screen stays in pick
            // state.
            Assert.Contains("the click was not used", Run("pick Bo"));
            Assert.Same(_screen.PickState, _screen.Flow.Current);
            Run("pick Cy");
            Assert.Same(_screen.TeamState, _screen.Flow.Current);
            // Cy replaces Ada in the chosen slot, and the screen returns to team selection.
            Assert.Equal(new[] { "Cy", "Bo", "-" }, TeamNames);
        }

        [Fact]
        public void ASlotShowsItsRecruitsNameKitAndAbilitiesOrThatItIsEmpty()
        {
            // Bo's kit is set before he joins. The kit's empty middle ability shows as "-" in both
            // the kit and the ability list.
            Run("kit Bo 1", "click Ada", "click Bo");
            Assert.Equal("Ada | kit Assault: Shot, Burst, Grenade | abilities Shot (Attack, Linear); Burst (Attack, Linear); Grenade (Throw, Single) | empty no", Slot(1));
            Assert.Equal("Bo | kit Support: Shield, -, Medkit | abilities Shield (Support, Branching); -; Medkit (Support, Branching) | empty no", Slot(2));
            Assert.EndsWith("empty yes", Slot(3));
            Run("kit Ada 1");
            // Changing the kit of a member already in a slot updates that slot's description.
            Assert.StartsWith("Ada | kit Support: Shield, -, Medkit |", Slot(1));
        }

        [Fact]
        public void GoIsLiveOnlyWithAFullTeamInTeamSelectionAndPlaysTheCarSequence()
        {
            // With only two members, "go" is reported as unused.
            Assert.Contains("the click was not used", Run("click Ada", "click Bo", "go"));
            Run("click Cy");
            Assert.True(_screen.Go.CanActivate);
            Run("slot 1");
            // Choosing a slot leaves team selection, so "go" cannot be pressed even with a full
            // team.
            Assert.False(_screen.Go.CanActivate);
            // A recruit clicked while a slot is chosen fills it and goes back to team selection.
            Run("click Ada");
            Assert.True(_screen.Go.CanActivate);
            var events = Run("go");
            Assert.Contains("state: (transition)", events);
            // Each car part starts with its current sprite. The loop then records every later
            // change, so the lists hold the sequence of frames shown.
            var shown = _screen.CarPlayers.ToDictionary(p => p.Key, p => new List<string> { Sprite(p.Value) });
            for (int tick = 0; tick < 60; tick++)
            {
                events.AddRange(Run("wait 1"));
                foreach (var (name, player) in _screen.CarPlayers.Where(p => Sprite(p.Value) != shown[p.Key].Last()))
                {
                    shown[name].Add(Sprite(player));
                }
            }
            Assert.Equal("state: (screen left)", events.Last(e => e.StartsWith("state")));
            foreach (string name in new[] { "Ada", "Bo", "Cy" })
            {
                Assert.Contains($"anim {name}: {name.ToLowerInvariant()}HQ/tp_out", events);
                // Members are hidden when the car sequence runs; Dee, who is not in the team,
                // stays active.
                Assert.False(_screen.Recruits[name].gameObject.activeSelf);
            }
            Assert.True(_screen.Recruits["Dee"].gameObject.activeSelf);
            // The first member drives; the passengers sit in the passenger order: Cy before Bo.
            foreach (var (player, prefix) in new[] { ("driver", "ada"), ("passenger1", "cy"), ("passenger2", "bo") })
            {
                // Each person starts blank, shows four teleport frames, then three start frames,
                // and keeps the last one.
                Assert.Equal(Frames("carselectHQ/tp_" + prefix, 4).Concat(Frames("carselectHQ/start_" + prefix, 3)).Prepend("-"), shown[player]);
            }
            // A part marked so is cleared as its start clip ends: its last frame is not left
            // on screen.
            Assert.Equal(Frames("carselectHQ/tp_carBack", 3).Concat(Frames("carselectHQ/start_carBack", 4)).Prepend("-").Append("-"), shown["carBack"]);
            // The front part keeps its last start frame, unlike the back part.
            Assert.Equal(Frames("carselectHQ/tp_carFront", 3).Concat(Frames("carselectHQ/start_carFront", 4)).Prepend("-"), shown["carFront"]);
        }

        [Fact]
        public void ARecruitsColourFollowsTeamMembershipAndAFullTeamAndAvailabilityTheList()
        {
            // The colour is the text before the first comma of the recruit description.
            string Colour(string name) => Recruit(name).Split(',')[0];
            Run("hover Dee");
            Assert.Equal("colour hover free", Colour("Dee"));
            Run("leave Dee", "click Ada");
            Assert.Equal("colour free", Colour("Dee"));
            Assert.Equal("colour hover member", Colour("Ada"));
            Run("leave Ada");
            Assert.Equal("colour member", Colour("Ada"));
            Run("click Bo", "click Cy", "hover Dee");
            Assert.Equal("colour hover full", Colour("Dee"));
            Run("leave Dee", "hover Ada");
            // With the team full, Dee reads "full" instead of "free" once the hover ends.
            Assert.Equal("colour full", Colour("Dee"));
            Assert.Equal("colour hover member", Colour("Ada"));
            Assert.Contains("available no", Recruit("Dee"));
            _screen.Characters.Set(_screen.Sheets.Values.ToList());
            // Dee is unavailable until the Characters list is set to hold every sheet.
            Assert.Contains("available yes", Recruit("Dee"));
        }

        [Fact]
        public void ARecruitIdlesInALoopAndPlaysTheSelectedTransitionWhenItJoins()
        {
            var joined = Run("click Ada");
            // The selected idle clip is started before the selected transition in the events of
            // the join click.
            Assert.True(joined.IndexOf("anim Ada: adaHQ/selected_idle") < joined.IndexOf("anim Ada: adaHQ/selected_transition"));
            Assert.Contains("sound join_Ada", joined);
            Run("wait 1");
            Assert.Equal("adaHQ/selected_transition/0", Sprite(_screen.Recruits["Ada"]));
            // While Ada plays the transition, her "screen" child shows the cheer clip.
            Assert.Equal("propHQ/screen_cheer/0", Sprite(Path(_screen.Recruits["Ada"], "screen").transform));
            Run("wait 6");
            // Six ticks later the transition has ended and the selected idle has taken over.
            Assert.StartsWith("adaHQ/selected_idle", Sprite(_screen.Recruits["Ada"]));

            var anims = new List<string>();
            // Only changes of Dee's clip are recorded, so anims lists the clips in the order they
            // played.
            for (int tick = 0; tick < 120; tick++)
            {
                Run("wait 1");
                string anim = Clip(Sprite(_screen.Recruits["Dee"]));
                if (anims.LastOrDefault() != anim)
                {
                    anims.Add(anim);
                }
            }
            // The idle loop, then a random other idle each time, never the same twice in a row.
            Assert.True(anims.Count >= 5);
            for (int i = 0; i < anims.Count; i++)
            {
                Assert.Equal(i % 2 == 0, anims[i] == "deeHQ/idle");
                // Even entries are the main idle and odd entries are other idles. From index 3 on,
                // an odd entry must differ from the one two places before it.
                Assert.True(i % 2 == 0 || i < 3 || anims[i] != anims[i - 2]);
            }
        }

        [Fact]
        public void APopupSetsTheSharedReferenceAndClearsItOnlyWhileItHoldsItsRecruit()
        {
            // The report shows the details popup holding Bo and the barracks holding Ada.
            Assert.Contains("details: Bo (popup Bo), barracks: Ada", Run("click Ada", "popup Bo open"));
            Run("slotpopup 1 open");
            Assert.Same(_screen.Sheets["Ada"], _screen.Popup.Object);
            Run("popup Bo close");
            // Closing Bo's popup leaves the reference alone, because it now holds Ada.
            Assert.Same(_screen.Sheets["Ada"], _screen.Popup.Object);
            Run("slotpopup 1 close");
            // Only closing the popup whose recruit is held clears the reference.
            Assert.Null(_screen.Popup.Object);
        }

        [Fact]
        public void PropsAnimateAndOneRandomChildIsShown()
        {
            // Exactly one of the first three poster children is active.
            Assert.Single(Enumerable.Range(0, 3), i => _screen.Posters.transform.GetChild(i).gameObject.activeSelf);
            // A random prop with sprite mode off loops its default animation while the delay runs.
            var terminal = Child("Terminal", _screen.Root.transform, active: false);
            var looping = Add<RandomPropAnimation>(terminal, ("_animsTable", Get<HQAnimsTable>(_screen.Plant, "_animsTable")),
                ("_configId", "monitor"), ("_renderer", terminal.AddComponent<SpriteRenderer>()));
            terminal.SetActive(true);
            Run();
            var plant = new List<string>();
            var monitor = new List<string>();
            var shown = new List<(string Monitor, string Plant)>();
            var terminalShown = new List<string>();
            int signals = 0;
            for (int tick = 0; tick < 80; tick++)
            {
                var events = Run("wait 1");
                shown.Add((Sprite(_screen.Monitor), Sprite(_screen.Plant)));
                terminalShown.Add(Clip(Sprite(looping)));
                // Each plant event has the plant's current sprite appended, so the rest event can
                // be checked against its sprite.
                plant.AddRange(events.Where(e => e.StartsWith("prop Plant")).Select(e => e + " " + Sprite(_screen.Plant)));
                monitor.AddRange(events.Where(e => e.StartsWith("prop Monitor")));
                // The lamp check runs at every tick that shows frame 2 of the monitor's code clip.
                if (Sprite(_screen.Monitor) == "propsHQ/monitor_code/2")
                {
                    // The monitor's signal switches the lamp at that frame.
                    Assert.Contains("prop Lamp: propsHQ/lamp_blink", events);
                    signals++;
                }
            }
            Assert.True(signals >= 2);
            Assert.Matches("^prop Plant: propsHQ/plant_(sway|shake) ", plant[0]);
            // After the first random clip, the plant rests on its default sprite.
            Assert.Equal("prop Plant: propsHQ/- plant/default", plant[1]);
            // The text after the first underscore names the clip: "prop Monitor:
            // propsHQ/monitor_code" gives "code". The monitor cycles through code, idle and boot.
            Assert.Equal(new[] { "code", "idle", "boot", "code", "idle", "boot" }, monitor.Take(6).Select(e => e.Split('_')[1]));
            // Each new animation starts on its first frame, after a rest too.
            Assert.All(shown.Skip(1).Where((s, i) => Clip(s.Monitor) != Clip(shown[i].Monitor)), s => Assert.EndsWith("/0", s.Monitor));
            // With a max of one extra loop, a random animation plays once or twice.
            var passes = string.Join(" ", shown.Select(s => s.Plant)).Split("plant/default").SkipLast(1)
                .Where(s => s.Trim() != "").Select(s => s.Split("/0").Length - 1);
            Assert.Equal(new[] { 1, 2 }, passes.Distinct().OrderBy(p => p));
            Assert.Contains("propsHQ/monitor_idle", terminalShown);
            // The terminal shows its default idle and at least one other clip.
            Assert.Contains(terminalShown, clip => clip != "propsHQ/monitor_idle");
        }

        [Fact]
        public void SequenceConfigTeamConfigAndConfigReferenceKeepTheirRules()
        {
            // Only "b" has a weight, so every draw must return it.
            var sequence = Asset<SequenceConfig>("Sequence", ("_entries", new[]
            {
                Fields(("_id", "a"), ("_weight", 0f)), Fields(("_id", "b"), ("_weight", 1f)), Fields(("_id", "c"), ("_weight", 0f)),
            }));
            Assert.All(Enumerable.Range(0, 100), _ => Assert.Equal("b", sequence.GetRandom()));
            // A config with no entries returns null.
            Assert.Null(Asset<SequenceConfig>("Empty").GetRandom());

            Run("click Ada", "click Bo", "click Cy");
            // The team outlives the screen: its destroyed slot views no longer hear it.
            UnityEngine.Object.Destroy(_screen.Root);
            // Destroy takes effect at the end of a frame, so one frame is run before the team is
            // cleared.
            Host.RunFrame(Tick.Period);
            _screen.Team.ClearSheets();
            Assert.Equal(new[] { "-", "-", "-" }, TeamNames);

            var reference = Asset<CharacterConfigReference>("Slot");
            int calls = 0;
            reference.Register(this, () => calls++, true);
            reference.SetObject(_screen.Team.GetValue[0]);
            reference.SetObject(_screen.Team.GetValue[0]);
            // Across registration and two sets of the same object, the callback runs only once in
            // total.
            Assert.Equal(1, calls);
            reference.CallUpdateCallback();
            // CallUpdateCallback runs the callback even though the object did not change.
            Assert.Equal(2, calls);
        }
    }
}

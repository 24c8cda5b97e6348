// The example's screen: built in code the way the engine's loader builds it from a scene, with
// made-up recruits and blank named sprites. Commands are the player's input.
using System;
using System.Collections.Generic;
using System.Linq;
using Rentetor;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Abilities.Descriptions;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Characters.UI;
using Rentetor.MetalSlug.TeamSelection;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.FSM;
using Rentetor.Tools.GUI.Popups;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using Values;
using static Example.Loader;
using CharacterSelectorItem = Rentetor.MetalSlug.TeamSelection.CharacterSelectorItem;

namespace Example
{
    sealed class TeamScreen : IDisposable
    {
        public static readonly string[] Names = { "Ada", "Bo", "Cy", "Dee" };

        static readonly Dictionary<string, Color> Palette = new Dictionary<string, Color>
        {
            ["free"] = Color.white, ["member"] = new Color(0, 1, 0), ["full"] = Color.gray,
            ["hover free"] = Color.yellow, ["hover member"] = Color.red, ["hover full"] = new Color(0.2f, 0.2f, 0.2f),
        };

        public readonly GameObject Root = new GameObject("HQ");
        public readonly List<string> Events = new List<string>();
        public readonly Dictionary<string, CharacterSheet> Sheets = new Dictionary<string, CharacterSheet>();
        public readonly Dictionary<string, HQCharacter> Recruits = new Dictionary<string, HQCharacter>();
        public readonly TeamConfig Team = Asset<TeamConfig>("Team");
        public readonly CharacterList Characters = Asset<CharacterList>("Characters");
        public readonly CharacterReference Chosen = Asset<CharacterReference>("Chosen");
        public readonly CharacterReference Popup = Asset<CharacterReference>("Popup");
        public readonly CharacterReference Barracks = Asset<CharacterReference>("Barracks");
        public readonly CharacterConfigReference ChosenSlot = Asset<CharacterConfigReference>("ChosenSlot");
        public readonly CharacterStartingKitRuntimeTable Kits = Asset<CharacterStartingKitRuntimeTable>("Kits");
        public readonly HQCharacterTable OnScreen = Asset<HQCharacterTable>("OnScreen");
        public readonly AudioSource Audio;
        public readonly StateMachine Flow;
        public readonly TeamSelectionController TeamState;
        public readonly CharacterSelectionController PickState;
        public readonly CharacterConfigSelector TeamSelector;
        public readonly CharacterSelector Picker;
        public readonly GoButtonActivator Go;
        public readonly CharacterSheetUI Details;
        public readonly Dictionary<string, CharacterAnimPlayer> CarPlayers = new Dictionary<string, CharacterAnimPlayer>();
        public readonly SequencedPropAnimation Monitor;
        public readonly SequencedPropAnimation Lamp;
        public readonly RandomPropAnimation Plant;
        public readonly GameObject Posters;
        int _heard;

        /// <summary>
        /// Builds the screen inactive, sets its fields, wakes it and runs its first frame.
        /// </summary>
        public TeamScreen(int seed)
        {
            UnityEngine.Random.InitState(seed);
            Root.SetActive(false);
            HQCharacter.onPlayAnim += OnRecruitAnim;
            SequencedPropAnimation.onPlayAnim += OnPropAnim;

            var abilities = new[] { "Shot", "Burst", "Grenade", "Shield", "Medkit" }.ToDictionary(n => n, n => Asset<Ability>(n));
            var descriptions = Asset<AbilityDescriptionsTable>("Descriptions", ("_entries", abilities.Select(a =>
                Fields(("ability", a.Value), ("type", a.Key == "Grenade" ? "Throw" : a.Key == "Shield" || a.Key == "Medkit" ? "Support" : "Attack")))));
            var chains = Asset<AbilityDependencyChainsTable>("Chains", ("_chains", new[]
            {
                Fields(("_chainType", EChainType.Linear), ("_abilities", new List<Ability> { abilities["Shot"], abilities["Burst"] })),
                Fields(("_chainType", EChainType.Branching), ("_abilities", new List<Ability> { abilities["Shield"], abilities["Medkit"] })),
            }));
            var audioTable = Asset<CharacterAudioEventTable>("Voices");
            var startKits = Asset<CharacterStartingConfigurationsTable>("StartingKits");
            var carClips = new List<(string, int)> { ("tp_carBack", 3), ("start_carBack", 5), ("tp_carFront", 3), ("start_carFront", 4) };
            foreach (string name in Names)
            {
                string prefix = name.ToLowerInvariant();
                Sheets[name] = Asset<CharacterSheet>(name, ("_displayName", name), ("_sprite", new Sprite(prefix)), ("_prefix", prefix));
                AnimTable(prefix + "HQ", ("idle", 4), ("idle_blink", 3), ("idle_look", 5), ("selected_idle", 4), ("selected_idle_a", 3),
                    ("selected_idle_b", 2), ("selected_transition", 6), ("tp_out", 5));
                carClips.Add(("tp_" + prefix, 4));
                carClips.Add(("start_" + prefix, 3));
            }
            Characters.Set(new List<CharacterSheet> { Sheets["Ada"], Sheets["Bo"], Sheets["Cy"] });
            Set(audioTable, ("_entries", Names.Select(n => Fields(("sheet", Sheets[n]), ("audioEvent", new AudioClip("join_" + n))))));
            Set(startKits, ("_configurations", Names.Select(n => Fields(("_sheet", Sheets[n]), ("_kits", new[]
            {
                Fields(("_name", "Assault"), ("_abilities", new List<Ability> { abilities["Shot"], abilities["Burst"], abilities["Grenade"] })),
                Fields(("_name", "Support"), ("_abilities", new List<Ability> { abilities["Shield"], null, abilities["Medkit"] })),
            })))));
            AnimTable("propHQ", ("screen_idle", 2), ("screen_cheer", 4));
            AnimTable("carselectHQ", carClips.ToArray());
            AnimTable("propsHQ", ("plant_idle", 1), ("plant_sway", 3), ("plant_shake", 2), ("monitor_idle", 2), ("monitor_boot", 3),
                ("monitor_code", 4), ("lamp_idle", 1), ("lamp_on", 2), ("lamp_blink", 3));
            var props = Asset<HQAnimsTable>("Props", ("_animTableId", "propsHQ"), ("_entries", new[]
            {
                PropConfig("plant", new Vector2Int(3, 6), true, "plant_idle", "plant_sway", "plant_shake"),
                PropConfig("monitor", new Vector2Int(2, 4), false, "monitor_idle", "monitor_boot", "monitor_code"),
                PropConfig("lamp", new Vector2Int(4, 8), true, "lamp_idle", "lamp_on", "lamp_blink"),
            }));

            var audio = Child("Audio", Root.transform);
            Audio = audio.AddComponent<AudioSource>();
            Flow = Child("Flow", Root.transform).AddComponent<StateMachine>();
            TeamState = Child("TeamSelection", Root.transform).AddComponent<TeamSelectionController>();
            PickState = Child("CharacterSelection", Root.transform).AddComponent<CharacterSelectionController>();
            var init = Add<InitTeamTransition>(Child("InitTeam", Root.transform), ("_playerTeam", Team), ("_playerTeamCount", new IntValueRef(3)));
            Set(Flow, ("_start._next", TeamState), ("_start._view", init));

            // The team slots: a pooled item each, with its name, kit, abilities and empty flag.
            var slot = Child("Slot", Root.transform, false);
            var slotTrigger = slot.AddComponent<PopupTrigger>();
            var sheetView = Child("Sheet", slot.transform);
            var nameView = Child("Name", sheetView.transform);
            var abilitiesView = Child("Abilities", sheetView.transform);
            var kitView = Child("Kit", slot.transform);
            var emptyView = Child("Empty", slot.transform);
            var item = Add<CharacterConfigSelectorItem>(slot, ("_view", Add<CharacterConfigUI>(slot, ("_elements", new List<CharacterConfigUiElement>
            {
                Add<CharacterConfigSheetView>(sheetView, ("_characterUI", Add<CharacterSheetUI>(sheetView, ("_elements", new List<CharacterSheetUiElement>
                {
                    Add<CharacterNameView>(nameView, ("_text", nameView.AddComponent<RentetorText>())),
                    Add<CharacterDetailsButtonView>(Child("DetailsButton", sheetView.transform), ("_barracksReference", Barracks)),
                    Add<CharacterStartAbilitiesListView>(abilitiesView, ("_startConfiguration", startKits), ("_abilityDescriptionTable", descriptions),
                        ("_abilityDependencies", chains), ("_selectedStartingKit", Kits),
                        ("_abilitiesPooler._template", Text<AbilityUI>(Child("Ability", abilitiesView.transform, false))),
                        ("_abilitiesPooler._parent", abilitiesView.transform),
                        ("_separatorPooler._template", Child("Separator", abilitiesView.transform, false).AddComponent<PoolableTransform>()),
                        ("_separatorPooler._parent", abilitiesView.transform)),
                })))),
                Add<CharacterConfigStartingKitView>(kitView, ("_startConfiguration", startKits), ("_selectedStartingKit", Kits), ("_view", Text<StartingKitUI>(kitView))),
                Add<NullCharacterConfigSheetView>(emptyView, ("_isNull", Add<BoolTarget>(emptyView, ("_target", Child("EmptyFlag", emptyView.transform))))),
            }))));
            Add<CharacterConfigPopupActivation>(slot, ("_characterConfig", item), ("_characterReference", Popup), ("_trigger", slotTrigger));
            var slots = Child("Slots", Root.transform);
            TeamSelector = Add<CharacterConfigSelector>(slots, ("_selectedCharacter", ChosenSlot), ("_availableCharacters", Team),
                ("_pooler", new CharacterConfigSelector.CharacterConfigSelectorItemPooler(3)), ("_pooler._template", item), ("_pooler._parent", slots.transform));

            // The choice of a recruit for a slot.
            var pick = Child("PickItem", Root.transform, false);
            var picks = Child("Picks", Root.transform);
            Picker = Add<CharacterSelector>(picks, ("_characters", Characters), ("_selectedCharacter", Chosen),
                ("_pooler", new CharacterSelector.CharacterSelectorItemPooler(0)),
                ("_pooler._template", Add<CharacterSelectorItem>(pick, ("_team", Team))), ("_pooler._parent", picks.transform));

            var details = Child("Details", Root.transform);
            var detailsName = Child("Name", details.transform);
            Details = Add<CharacterSheetUI>(details, ("_reference", Popup),
                ("_elements", new List<CharacterSheetUiElement> { Add<CharacterNameView>(detailsName, ("_text", detailsName.AddComponent<RentetorText>())) }));

            Set(TeamState, ("_machine", Flow), ("_transition._next", PickState), ("_playerTeam", Team), ("_teamSelector", TeamSelector),
                ("_teamCharacterReference", ChosenSlot), ("_characterReference", Chosen), ("_selectedStartingKit", Kits));
            Set(PickState, ("_machine", Flow), ("_transition._next", TeamState), ("_selectedCharacterReference", Chosen), ("_selector", Picker));

            // The exit: Go, then the car sequence.
            var car = Child("Car", Root.transform);
            foreach (string player in new[] { "driver", "passenger1", "passenger2", "carBack", "carFront" })
            {
                var playerObject = Child(player, car.transform, false);
                CarPlayers[player] = Add<CharacterAnimPlayer>(playerObject, ("_renderer", playerObject.AddComponent<SpriteRenderer>()));
            }
            var carTransition = Add<CarSelectTransition>(car, ("_players", Team), ("_characters", OnScreen),
                ("_driver", Fields(("Player", CarPlayers["driver"]))),
                ("_passengers", new[] { Fields(("Player", CarPlayers["passenger1"])), Fields(("Player", CarPlayers["passenger2"])) }),
                ("_syncAnims", new[]
                {
                    Fields(("Player", CarPlayers["carBack"]), ("DisableAfterCarStart", true)),
                    Fields(("Player", CarPlayers["carFront"]), ("AnimPrefix", "_carFront")),
                }),
                ("_passengerOrder", new List<CharacterSheet> { Sheets["Cy"], Sheets["Bo"], Sheets["Ada"], Sheets["Dee"] }));
            Go = Add<GoButtonActivator>(Child("Go", Root.transform), ("_state", TeamState), ("_teamConfig", Team),
                ("_transition._condition", Asset<IsTeamCompleteCondition>("IsTeamComplete", ("_teamConfig", Team))), ("_transition._view", carTransition));

            // The recruits standing in the HQ.
            foreach (string name in Names)
            {
                var recruit = Child(name, Root.transform);
                var renderer = recruit.AddComponent<SpriteRenderer>();
                var screen = Child("screen", recruit.transform);
                var trigger = recruit.AddComponent<PopupTrigger>();
                var (selectedIdle, transition, tpOut) = (Fields(("_id", "selected_idle")), Fields(("_id", "selected_transition"),
                    ("_syncOverride", new[] { Fields(("_id", "screen_cheer"), ("_playerId", "computer")) })), Fields(("_id", "tp_out"), ("_interruptSyncPlayer", true)));
                Recruits[name] = Add<HQCharacter>(recruit, ("_map", OnScreen), ("_sheet", Sheets[name]), ("_availableCharacters", Characters),
                    ("_selectedCharacter", Chosen), ("_team", Team), ("_audioTable", audioTable),
                    ("_notSelectedColor", Palette["free"]), ("_selectedColor", Palette["member"]), ("_teamFullColor", Palette["full"]),
                    ("_hoverNotSelectedColor", Palette["hover free"]), ("_hoverSelectedColor", Palette["hover member"]), ("_hoverTeamFullColor", Palette["hover full"]),
                    ("_postProcess", recruit.AddComponent<FlowPostProcess>()),
                    ("_activator", Add<StateActivator>(recruit, ("_state", PickState), ("_transition._next", TeamState))),
                    ("_colorTarget", Add<ColorTarget>(recruit, ("_renderer", renderer))),
                    ("_isAvailable", Add<BoolTarget>(recruit, ("_target", Child("available", recruit.transform)))),
                    ("_isSelected", Add<BoolTarget>(recruit, ("_target", Child("selected", recruit.transform)))),
                    ("_animPlayer", Add<CharacterAnimPlayer>(recruit, ("_renderer", renderer))),
                    ("_syncAnimPlayers", new[] { Fields(("_playerId", "computer"), ("_animPlayer", Add<CharacterAnimPlayer>(screen, ("_renderer", screen.AddComponent<SpriteRenderer>())))) }),
                    ("_randomDelayInTicksRange", new Vector2IntValueRef(new Vector2Int(2, 6))),
                    ("_maxWaitTimeBeforeTpOut", new FloatValueRef(1f)),
                    ("_idle", Fields(("_id", "idle"), ("_syncOverride", new[] { Fields(("_id", "screen_idle"), ("_playerId", "computer"), ("_loop", true)) }))),
                    ("_idles", new[] { Fields(("_id", "idle_blink")), Fields(("_id", "idle_look")) }),
                    ("_onSelectedTransition", transition), ("_selectedIdle", selectedIdle), ("_tpOut", tpOut),
                    ("_selectedIdles", new[] { Fields(("_id", "selected_idle_a")), Fields(("_id", "selected_idle_b")) }),
                    ("_audioPlayer", Add<AudioPlayer>(recruit, ("_source", Audio))));
                Add<HQCharacterPopupActivation>(recruit, ("_hqCharacter", Recruits[name]), ("_characterReference", Popup), ("_trigger", trigger));
            }

            // The props around them.
            Plant = Add<RandomPropAnimation>(Child("Plant", Root.transform), ("_animsTable", props), ("_configId", "plant"));
            Lamp = Add<SequencedPropAnimation>(Child("Lamp", Root.transform), ("_animsTable", props), ("_configId", "lamp"), ("_receiveSignal", true));
            Monitor = Add<SequencedPropAnimation>(Child("Monitor", Root.transform), ("_animsTable", props), ("_configId", "monitor"),
                ("_sendSignal", true), ("_atAnimation", "monitor_code"), ("_atFrameIndex", 2), ("_target", Lamp), ("_destinationAnimation", "lamp_blink"));
            foreach (Component prop in new Component[] { Plant, Lamp, Monitor })
            {
                Set(prop, ("_renderer", prop.gameObject.AddComponent<SpriteRenderer>()));
            }
            Posters = Child("Posters", Root.transform);
            foreach (string poster in new[] { "poster_a", "poster_b", "poster_c" })
            {
                Child(poster, Posters.transform);
            }
            Posters.AddComponent<ActivateRandomChild>();

            Root.SetActive(true);
            for (int i = 0; i < Posters.transform.childCount; i++)
            {
                if (Posters.transform.GetChild(i).gameObject.activeSelf)
                {
                    Events.Add($"child {Posters.transform.GetChild(i).gameObject.name} shown");
                }
            }
            Host.RunFrame(0);
        }

        static T Text<T>(GameObject owner) where T : Component => Add<T>(owner, ("_text", owner.AddComponent<RentetorText>()));

        static void AnimTable(string id, params (string Name, int Frames)[] anims) =>
            Addressables.Catalog[id] = Asset<CharacterAnimationsTable>(id, ("_anims", anims.Select(a => Fields(("_id", a.Name),
                ("_orientedAnims", new[] { Fields(("_sprites", Enumerable.Range(0, a.Frames).Select(i => new Sprite($"{id}/{a.Name}/{i}")).ToList())) })))));

        static (string, object)[] PropConfig(string id, Vector2Int delay, bool singleSprite, string defaultAnim, params string[] anims) =>
            Fields(("id", id), ("randomDelayInTicksRange", delay), ("singleSpriteMode", singleSprite), ("anims", anims.Select(a => Fields(("_id", a)))),
                ("defaultSprite", new Sprite(id + "/default")), ("defaultAnim", Fields(("_id", defaultAnim))));

        // Routines of a screen destroyed before this one may still report: its objects read
        // as null.
        void OnRecruitAnim(GameObject recruit, string table, string id)
        {
            if (recruit)
            {
                Events.Add($"anim {recruit.name}: {table}/{id}");
            }
        }

        void OnPropAnim(GameObject prop, string table, string id)
        {
            if (prop)
            {
                Events.Add($"prop {prop.name}: {table}/{id ?? "-"}");
            }
        }

        /// <summary>
        /// Hands one line of input to the scripts; false for a line it does not know.
        /// </summary>
        public bool Run(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string name = words.ElementAtOrDefault(1);
            HQCharacter recruit = name == null ? null : Recruits.GetValueOrDefault(name);
            var slot = int.TryParse(name, out int index) ? Slots().SafeGet(index - 1) : null;
            int number = int.TryParse(words.LastOrDefault(), out int n) ? n : -1;
            bool open = words.ElementAtOrDefault(2) == "open";
            bool toggles = words.Length == 3 && (open || words[2] == "close");
            switch (words.FirstOrDefault())
            {
                case "click" when recruit:
                    Click(recruit, PointerEventData.InputButton.Left);
                    break;
                case "right" when recruit:
                    Click(recruit, PointerEventData.InputButton.Right);
                    break;
                case "hover" when recruit:
                    recruit.OnPointerEnter(new PointerEventData());
                    break;
                case "leave" when recruit:
                    recruit.OnPointerExit(new PointerEventData());
                    break;
                case "slot" when slot && words.Length == 2:
                    Click(slot, PointerEventData.InputButton.Left);
                    break;
                case "pick" when words.Length == 2 && Picks().Find(p => p.Item.DisplayName == name) is { } pick:
                    Click(pick, PointerEventData.InputButton.Left);
                    break;
                case "kit" when recruit && words.Length == 3 && number >= 0:
                    Kits.Register(recruit.CharacterSheet, number, true);
                    break;
                case "popup" when recruit && toggles:
                    recruit.GetComponent<PopupTrigger>().SetOpen(open);
                    break;
                case "slotpopup" when slot && toggles:
                    slot.GetComponent<PopupTrigger>().SetOpen(open);
                    break;
                case "go" when words.Length == 1:
                    Click(Go, PointerEventData.InputButton.Left);
                    break;
                case "wait" when words.Length == 2 && number >= 0:
                    for (int i = 0; i < number; i++)
                    {
                        Host.RunFrame(Tick.Period);
                    }
                    break;
                default:
                    Events.Add($"unknown command: {line}");
                    return false;
            }
            return true;
        }

        void Click(IPointerClickHandler target, PointerEventData.InputButton button)
        {
            var click = new PointerEventData { button = button };
            target.OnPointerClick(click);
            Events.Add(click.used ? "the click was used" : "the click was not used");
        }

        public List<CharacterConfigSelectorItem> Slots() => Get<List<CharacterConfigSelectorItem>>(TeamSelector, "_items");

        public List<Rentetor.MetalSlug.Characters.UI.CharacterSelectorItem> Picks() =>
            Get<List<Rentetor.MetalSlug.Characters.UI.CharacterSelectorItem>>(Picker, "_items");

        /// <summary>
        /// The text shown at that path, or "-" for none.
        /// </summary>
        static string Text(Component owner, string path = null)
        {
            string text = (path == null ? owner.gameObject : Path(owner, path)).GetComponent<RentetorText>().Text;
            return string.IsNullOrEmpty(text) ? "-" : text;
        }

        static string YesNo(bool value) => value ? "yes" : "no";

        public static string Anim(SpriteRenderer renderer) => renderer.sprite ? renderer.sprite.name : "-";

        /// <summary>
        /// The slot's name, kit, abilities and empty flag, as its views show them.
        /// </summary>
        public string DescribeSlot(CharacterConfigSelectorItem slot)
        {
            var views = Get<List<AbilityUI>>(Path(slot, "Sheet/Abilities").GetComponent<CharacterStartAbilitiesListView>(), "_views");
            return $"{Text(slot, "Sheet/Name")} | kit {Text(slot, "Kit")} | abilities {(views.Count == 0 ? "-" : string.Join("; ", views.Select(v => Text(v))))}"
                + $" | empty {YesNo(Path(slot, "Empty/EmptyFlag").activeSelf)}";
        }

        /// <summary>
        /// The recruit's colour, flags, current sprite and whether it is shown.
        /// </summary>
        public string DescribeRecruit(HQCharacter recruit)
        {
            var renderer = recruit.GetComponent<SpriteRenderer>();
            string colour = Palette.FirstOrDefault(p => p.Value.Equals(renderer.color)).Key ?? renderer.color.ToString();
            return $"colour {colour}, available {YesNo(Path(recruit, "available").activeSelf)}, selected {YesNo(Path(recruit, "selected").activeSelf)}, "
                + $"sprite {Anim(renderer)}, screen {Anim(Path(recruit, "screen").GetComponent<SpriteRenderer>())}, shown {YesNo(recruit.gameObject.activeSelf)}";
        }

        /// <summary>
        /// What happened since the last call, then what the screen shows.
        /// </summary>
        public IEnumerable<string> Report()
        {
            foreach (AudioClip clip in Audio.played.Skip(_heard))
            {
                Events.Add($"sound {clip.name}");
            }
            _heard = Audio.played.Count;
            var lines = new List<string>(Events);
            Events.Clear();
            lines.Add($"state: {(Flow.Current ? Flow.Current.gameObject.name : Get<bool>(Flow, "_running") ? "(transition)" : "(screen left)")}");
            lines.AddRange(Slots().Select((s, i) => $"slot {i + 1}: {DescribeSlot(s)}"));
            lines.AddRange(Names.Select(n => $"recruit {n}: {DescribeRecruit(Recruits[n])}"));
            lines.AddRange(CarPlayers.Select(p => $"car {p.Key}: sprite {Anim(p.Value.Renderer)}, shown {YesNo(p.Value.gameObject.activeSelf)}"));
            lines.Add($"go: {(Go.CanActivate ? "can be pressed" : "cannot be pressed")}");
            lines.Add($"details: {Text(Details, "Name")} (popup {(Popup.Object ? Popup.Object.DisplayName : "-")}), barracks: {(Barracks.Object ? Barracks.Object.DisplayName : "-")}");
            return lines;
        }

        public void Dispose()
        {
            HQCharacter.onPlayAnim -= OnRecruitAnim;
            SequencedPropAnimation.onPlayAnim -= OnPropAnim;
            UnityEngine.Object.Destroy(Root);
            Addressables.Catalog.Clear();
        }
    }
}

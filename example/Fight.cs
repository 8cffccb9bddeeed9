using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rentetor.MetalSlug.Bosses;
using Rentetor.MetalSlug.LevelBuilding.UI;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.TacticMap.UI;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.FSM;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Does the engine's and the turn loop's part for one boss fight: loads the scene, builds the
    /// map, runs the boss steps and the players' scripted actions, and prints the board after each.
    /// Every rule that shows in the print is the game's code in src/.
    /// </summary>
    public class Fight
    {
        public Fight(string boss, Action<string> print = null)
        {
            Boss = boss;
            _print = print ?? Console.WriteLine;
        }

        private readonly Action<string> _print;

        public string Boss { get; }
        public BossScene Scene { get; private set; }
        public TacticMapGraph Graph { get; private set; }
        public BossInstance BossInstance { get; private set; }
        public AiController Ai { get; private set; }
        public TacticMapRoom BossRoom { get; private set; }
        /// <summary>
        /// The boss HUD's instances of the scene's UI prefabs.
        /// </summary>
        public List<GameObject> Ui { get; } = new();
        /// <summary>
        /// Set once the last boss died: no turn is played after it.
        /// </summary>
        public bool Over { get; private set; }

        /// <summary>
        /// Loads the scene afresh and builds the map, the units and the boss, as a level load does.
        /// </summary>
        public void Load()
        {
            PlayerLoop.Reset();
            Resources.UnloadAll();
            Scene = Resources.Load<BossScene>(Boss + "Scene") ?? throw new ArgumentException($"no scene for {Boss} in {Resources.Root}");
            var rooms = Scene.rooms.Select(room => UnityEngine.Object.Instantiate(room)).ToList();
            Graph = new TacticMapGraph(rooms, Scene.playerParty, Scene.enemyParty);
            foreach (var room in rooms.Take(Scene.revealedRooms))
            {
                Graph.Reveal(room);
            }
            Scene.flow.TacticMap = Graph;
            Scene.flow.Turns = 0;
            foreach (var player in Scene.players)
            {
                var unit = UnityEngine.Object.Instantiate(player.sheet.Prefab);
                unit.name = player.sheet.name;
                unit.Init(player.sheet, Node(player.cell), player.direction);
                Scene.playerParty.Add(unit);
            }
            foreach (var enemy in Scene.enemies)
            {
                Run(Scene.factory.SpawnEnemy(Graph, (Rentetor.MetalSlug.LevelBuilding.EnemySheet)enemy.sheet, Node(enemy.cell), enemy.direction));
            }
            Ai = UnityEngine.Object.Instantiate(Scene.ai);
            BossRoom = Scene.flow.FindBossRoom(Scene.bossSheet);
            Run(Scene.flow.SpawnBoss(BossRoom, Scene.bossSheet, Scene.bossPrefab));
            BossInstance = Graph.Boss;
            foreach (var sceneObject in Scene.sceneObjects)
            {
                UnityEngine.Object.Instantiate(sceneObject);
            }
            Ui.Clear();
            Ui.AddRange(Scene.ui.Select(UnityEngine.Object.Instantiate));
            foreach (var transition in Scene.transitions)
            {
                UnityEngine.Object.Instantiate(transition);
            }
            Over = false;
        }

        /// <summary>
        /// Init, the start of the fight (Prepare and Turn0 through the flow), the turns, the admin
        /// panel's button if one is given, the save, then a fresh load restored from that save.
        /// </summary>
        public string Play(int turns, string adminButton = null)
        {
            Load();
            Step("init", ThenShowBoss(Scene.table.Init(Ai, Graph, BossRoom, BossInstance)));
            if (Scene.music != null)
            {
                _print($"music: {EventName(Scene.music)}");
            }
            Step("start (prepare, turn 0)", Wait(Scene.start.PostProcess()));
            for (int turn = 1; turn <= turns && !Over; turn++)
            {
                PlayTurn(turn);
            }
            if (adminButton != null)
            {
                Admin(adminButton);
            }
            var save = JsonUtility.ToJson(Scene.table.Save(Graph, BossInstance));
            _print($"save: {save}");
            Restore(save);
            return save;
        }

        /// <summary>
        /// A fresh load, Init, then the boss restored from the save, as loading a saved game does.
        /// When the flow had loaded a mission (a later phase), the map is that mission's, built by
        /// the flow with its boss set up.
        /// </summary>
        public void Restore(string save)
        {
            var mission = Scene.mission != null && Scene.mission.Object != null ? Scene.mission.Object.name : null;
            Load();
            if (mission != null)
            {
                Scene.flow.ClearAll(true);
                Scene.mission.SafeSetObject(Resources.Load<MissionSheet>(mission));
                Run(Scene.flow.ComputeMissionGraph(null, false));
                BossInstance = Graph.Boss;
                BossRoom = Scene.flow.FindBossRoom(BossInstance.Sheet);
            }
            else
            {
                Run(Scene.table.Init(Ai, Graph, BossRoom, BossInstance));
            }
            Step("restore", ThenShowBoss(Scene.table.Restore(Ai, Graph, BossInstance, JsonUtility.FromJson<BossData>(save))));
        }

        /// <summary>
        /// Opens the boss's admin panel if it can be activated, presses the button once in its
        /// window and runs what that started.
        /// </summary>
        public void Admin(string button)
        {
            var admin = UnityEngine.Object.Instantiate(Scene.admin);
            admin.enabled = admin.CanBeActivated;
            _print($"admin panel {Scene.admin.name}: can be activated: {admin.enabled}");
            if (!admin.enabled)
            {
                return;
            }
            GUIRecorder.Clear();
            GUIRecorder.Press(button);
            PlayerLoop.DrawGUI();
            _print(string.Join(Environment.NewLine, GUIRecorder.Lines));
            if (!GUIRecorder.Pressed)
            {
                _print($"no button \"{button}\" in the panel");
            }
            // What the button started runs to its end, for at most a minute of the simulated clock:
            // an endless loop (the phase-3 skybox's bounce) goes on in the next steps.
            PlayerLoop.RunUntilIdle(60 * 60);
            Step($"admin {button}", NextBoss());
            admin.enabled = false;
        }

        public void PlayTurn(int turn)
        {
            Scene.flow.Turns = turn;
            foreach (var action in Scene.actions.Where(action => action.turn == turn && action.beforeBoss))
            {
                Step($"turn {turn} {action.unit} (before the boss)", PlayAction(action));
                if (BossDied(turn))
                {
                    return;
                }
            }
            Step($"turn {turn} start", Scene.table.TurnStart(Ai, Graph, BossInstance));
            foreach (var action in Scene.actions.Where(action => action.turn == turn && !action.afterTurnEnd && !action.beforeBoss))
            {
                Step($"turn {turn} {action.unit}", PlayAction(action));
                if (BossDied(turn))
                {
                    return;
                }
            }
            AfterActions(turn);
            Step($"turn {turn} end", Scene.table.TurnEnd(Ai, Graph, BossInstance));
            foreach (var action in Scene.actions.Where(action => action.turn == turn && action.afterTurnEnd))
            {
                Step($"turn {turn} after end {action.unit}", PlayAction(action));
            }
        }

        /// <summary>
        /// Once the boss is dead, the after-actions step (where a boss leaves the map), then his
        /// death.
        /// </summary>
        private bool BossDied(int turn)
        {
            if (BossInstance.Alive)
            {
                return false;
            }
            AfterActions(turn);
            BossDeath();
            return true;
        }

        private void AfterActions(int turn)
        {
            if (Scene.afterActions != null)
            {
                Step($"turn {turn} after actions", Wait(Scene.afterActions.PostProcess()));
            }
        }

        /// <summary>
        /// The boss died: the mission's flow plays its step after the boss's death (the transition
        /// views, the phase transition and the next phase's start), which may bring the next
        /// phase's boss, and then shows the save as it stands after the change. Without a new boss
        /// the fight is over, and Play shows the save.
        /// </summary>
        public void BossDeath()
        {
            Step("boss dies", Scene.bossDeath != null ? Wait(Scene.bossDeath.PostProcess()) : null);
            var next = NextBoss();
            if (next != null)
            {
                Step("next phase (prepare, turn 0)", next);
                _print($"save: {JsonUtility.ToJson(Scene.table.Save(Graph, BossInstance))}");
            }
            else
            {
                Over = true;
            }
        }

        /// <summary>
        /// Goes on with the map's new boss if the flow brought one, shown on the HUD; null when the
        /// boss is the same.
        /// </summary>
        private IEnumerator NextBoss()
        {
            var next = Graph.Boss;
            if (next == null || next == BossInstance || !next.Alive)
            {
                return null;
            }
            BossInstance = next;
            return ThenShowBoss(null);
        }

        /// <summary>
        /// A player's move through the path post-process, then its attack through the attack
        /// manager and post-process, as the player's turn runs them.
        /// </summary>
        private IEnumerator PlayAction(BossScene.SAction action)
        {
            var unit = Scene.playerParty.AllInstances.Find(u => u.name == action.unit);
            if (unit == null || !unit.Alive)
            {
                yield break;
            }
            if (action.path.Count > 0 && !Graph.IsNodeFree(Node(action.path[^1])))
            {
                _print($"-- {unit.name}'s move to {action.path[^1]} is refused: the cell is not free");
            }
            else if (action.path.Count > 0)
            {
                using var path = StaticPooler<PathContext>.Get();
                path.path.Nodes.Add(unit.CurrentNode);
                path.path.Nodes.AddRange(action.path.Select(Node));
                path.SetOwner(unit);
                path.SetGraph(Graph);
                unit.SetNode(path.Target);
                yield return Scene.pathPostProcess.PostProcess(path);
                if (action.cancel)
                {
                    Graph.CancelMovement(path);
                }
            }
            if (action.attack)
            {
                var target = action.atBoss ? (BossInstance as BossInstanceCharacterProxy)?.GetInstances.FirstOrDefault(u => u.CurrentNode != null)?.CurrentNode ?? BossInstance.CurrentNode : Node(action.target);
                var aim = target == null ? "the boss" : Hover(unit, ref target);
                if (target == null)
                {
                    _print($"-- {unit.name} aims at {aim}: nothing to hit");
                    yield break;
                }
                using var attack = Scene.attackFactory.CreateAttack(Graph, unit, unit.CurrentNode, target);
                var preview = Scene.damagePreview;
                if (preview != null)
                {
                    preview.Preview(attack);
                    _print($"-- {unit.name} aims at {aim}:");
                    _print(UiText());
                }
                yield return Scene.attackManager.Attack(attack);
                yield return Scene.attackPostProcess.PostProcess(attack);
                if (preview != null)
                {
                    preview.Preview(null);
                }
            }
        }

        /// <summary>
        /// With a node selector in the scene, the cursor points at the top node of the target's cell
        /// with the unit selected, and the target becomes the node the selector hovers; gives what
        /// the aim line shows of the aim.
        /// </summary>
        private string Hover(CharacterInstance unit, ref Node target)
        {
            if (Scene.nodeSelector == null)
            {
                return target.ToString();
            }
            var cellNodes = Graph.TilemapGraph.GetStack(target.Cell).ToList();
            var context = new NodeSelectorContext { graph = Graph, selectedUnit = unit, currentIndex = cellNodes.Count - 1 };
            Scene.nodeSelector.Select(context, cellNodes);
            var pointed = cellNodes[^1];
            target = context.hovered;
            if (target == null)
            {
                return $"{pointed.Coordinates}, hovered -";
            }
            return $"{pointed.Coordinates}, hovered {target.Coordinates}, elevation {Scene.nodeSelector.GetElevation(context, target.Elevation())}";
        }

        public void Step(string title, IEnumerator routine)
        {
            Run(routine);
            _print($"== {title} ==");
            _print(Board());
        }

        public static void Run(IEnumerator routine)
        {
            if (routine != null && !PlayerLoop.Run(routine))
            {
                throw new TimeoutException("the step did not end");
            }
        }

        private static IEnumerator Wait(object handle)
        {
            yield return handle;
        }

        /// <summary>
        /// Runs the step, then gives the boss (and its sheet) to the HUD's elements, as the fight's
        /// HUD does once the boss is set up.
        /// </summary>
        public IEnumerator ThenShowBoss(IEnumerator routine)
        {
            yield return routine;
            foreach (var root in Ui)
            {
                foreach (var element in root.GetComponentsInChildren<BossInstanceUiElement>())
                {
                    element.SetBoss(BossInstance);
                }
                foreach (var element in root.GetComponentsInChildren<BossSheetUiElement>())
                {
                    element.SetSheet(BossInstance.Sheet);
                }
            }
        }

        private static string EventName(AudioEventProvider provider)
        {
            var events = new List<AudioEvent>();
            provider.FillAllEvents(events);
            var current = provider.TryGetEvent(out var audioEvent) ? audioEvent.name : "-";
            return $"{current} (all: {string.Join(", ", events.Select(e => e.name))})";
        }

        private Node Node(Vector2Int cell) => Graph.GetNode(new Vector3Int(cell.x, cell.y, 0), true);

        /// <summary>
        /// The board: the boss, each unit, each announced hit, the props put from tiles and the rooms.
        /// </summary>
        public string Board()
        {
            var text = new StringBuilder();
            var boss = BossInstance;
            using (var nodes = boss.GetNodes(Graph))
            {
                text.AppendLine($"turn {Scene.flow.Turns} | boss {boss.name} at {boss.CurrentNode?.ToString() ?? "-"} facing {boss.CurrentDirection} on {string.Join(" ", nodes)}, HP {boss.HealthPoints}/{boss.MaxHealthPoints}");
            }
            foreach (var unit in Scene.playerParty.AllInstances.Concat(Scene.enemyParty.AllInstances))
            {
                using (unit.PoolStatuses(out var statuses))
                using (unit.PoolModifiers(out var modifiers))
                {
                    var state = unit.Alive ? "" : " dead";
                    var shown = unit.View != null && !unit.View.Visible ? " hidden" : "";
                    var weapon = unit.EquippedWeapon;
                    var ammo = weapon != null && (weapon.Ammo > 0 || weapon.Magazines > 0) ? $" ammo {weapon.Ammo} mags {weapon.Magazines}" : "";
                    var modified = modifiers.Count > 0 ? $" modifiers: {string.Join(", ", modifiers)}" : "";
                    text.AppendLine($"  {unit.name,-12} {unit.CurrentNode?.ToString() ?? "-",-9} HP {unit.HP}/{unit.MaxHP}{state}{shown}{ammo} statuses: {(statuses.Count > 0 ? string.Join(", ", statuses.Select(s => s.name)) : "-")}{modified}");
                }
            }
            foreach (var hit in Scene.delayedHits.Hits)
            {
                var follows = hit.Target != null ? $" following {hit.Target.name}" : "";
                text.AppendLine($"  hit {hit.weaponSheet?.name}{follows}: {string.Join(" ", hit.Target != null ? new List<Node> { hit.pivot } : hit.nodes)}");
            }
            using (Graph.PoolPropModules<Rentetor.MetalSlug.TacticMap.Props.Prop>(out var props))
            {
                foreach (var prop in props.Distinct())
                {
                    text.AppendLine($"  prop {prop.Tile?.name}: {string.Join(" ", prop.Nodes)}");
                }
            }
            foreach (var watched in Scene.watched)
            {
                var shows = watched.ToString();
                switch (watched)
                {
                    case Rentetor.Tools.Tutorials.TutorialCondition condition:
                        shows = $"met {condition.IsMet()}";
                        break;
                    case Rentetor.MetalSlug.Bosses.AeshiNero.AeshiNeroSoundDetection { Node: null }:
                        shows = "no point of interest";
                        break;
                    case Rentetor.MetalSlug.Bosses.AeshiNero.AeshiNeroSoundDetection detection:
                        shows = $"point of interest {detection.Node} ({detection.Count} stacked)";
                        break;
                }
                text.AppendLine($"  {watched.name}: {shows}");
            }
            var rooms = Graph.Rooms.Select(room => Graph.RevealedRoomsContext.RevealedRooms.Contains(room) ? $"{room} (revealed)" : room.ToString());
            text.Append($"  rooms: {string.Join(", ", rooms)}");
            if (Ui.Count > 0)
            {
                text.AppendLine().Append(UiText());
            }
            return text.ToString();
        }

        /// <summary>
        /// What each boss UI element shows: the markers of its poolers at their health on the gauge,
        /// its unit items, its flags and pictures, each named after its object.
        /// </summary>
        public string UiText()
        {
            var lines = new List<string>();
            foreach (var element in Ui.SelectMany(root => root.GetComponentsInChildren<MonoBehaviour>())
                .Where(component => component is BossInstanceUiElement or BossSheetUiElement))
            {
                var shows = new List<string>();
                foreach (var part in element.GetComponentsInChildren<MonoBehaviour>())
                {
                    switch (part)
                    {
                        case TransformPoolerComponent pooler:
                            var markers = pooler.Items.Select(item => ((RectTransform)item.transform).anchorMin.x)
                                .Select(at => Mathf.RoundToInt(at * BossInstance.MaxHealthPoints).ToString());
                            shows.Add($"{pooler.name} {(pooler.Items.Count > 0 ? string.Join(" ", markers) : "-")}");
                            break;
                        case CharacterInstanceUIControllerItem item:
                            shows.Add($"unit {(item.Character != null ? item.Character.name : "-")}");
                            break;
                        case BoolTarget flag:
                            shows.Add($"{flag.name} {flag.Value}");
                            break;
                        case SpriteTarget sprite:
                            shows.Add($"{sprite.name} {(sprite.Value != null ? sprite.Value.name : "-")}");
                            break;
                    }
                }
                lines.Add($"  ui {element.GetType().Name}: {string.Join(", ", shows)}");
            }
            // The views of node ranges on the map, with the number each shows.
            foreach (var view in Ui.SelectMany(root => root.GetComponentsInChildren<Rentetor.MetalSlug.TacticMap.NodeRangeUIView>()))
            {
                var number = view.GetComponent<Rentetor.Tools.ValueTarget.IntTarget>();
                var at = view.Current != null && view.Current.Count > 0 ? view.Current[0].ToString() : "-";
                lines.Add($"  ui {view.GetType().Name} at {at}: {(number != null ? number.Value.ToString() : "-")}");
            }
            return string.Join(Environment.NewLine, lines);
        }
    }
}

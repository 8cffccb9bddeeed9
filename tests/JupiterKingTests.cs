/*
 * Xunit tests run the JupiterKing boss through its three phases in two ways: by playing scripted
 * fights and searching the text log for exact lines, and by driving each phase's attack and move
 * objects on a Scene directly. The controller is loaded from Resources, and its non-public Context
 * is reached by reflection so tests can read and overwrite the saved pick data that steers random
 * choices and restores. PlayAll plays the whole scripted fight, PlayTo plays turns up to a phase
 * start, and BossTurn runs only the boss's turn start and end, giving phase tests a known starting
 * state. Log assertions depend on exact formatting, including spaces and line breaks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Example;
using Rentetor.MetalSlug.Bosses.JupiterKing;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;
using Xunit;

namespace Bosses.Tests
{
    public class JupiterKingTests
    {
        private static JupiterKingController Controller => Resources.Load<JupiterKingController>("JupiterKingController");

        /// <summary>
        /// Context is not public, so it is read with NonPublic | Instance reflection. Each access
        /// repeats the lookup on the current Controller.
        /// </summary>
        private static JkContext Context => (JkContext)typeof(JupiterKingController)
            .GetProperty("Context", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Controller);

        /// <summary>
        /// The pick history and flags that the tests read and overwrite. Tests seed this data to
        /// force the outcome of the next Prepare or Move, and compare it after a restore.
        /// </summary>
        private static JupiterKingData Data => Context.saveableData;

        /// <summary>
        /// Ids of the revealed rooms in reveal order. Ids may repeat, as the phase-two room list in
        /// the log shows.
        /// </summary>
        private static List<string> Rooms(Scene scene) => scene.Graph.RevealedRoomsContext.RevealedRooms.Select(room => room.Id).ToList();

        /// <summary>
        /// One name per pending hit, not deduplicated, so a multi-tile weapon can appear several
        /// times.
        /// </summary>
        private static IEnumerable<string> Hits(Scene scene) => scene.Data.delayedHits.Hits.Select(hit => hit.weaponSheet.name);

        [Fact]
        public void PhaseOneSpawnsThePlatformsAndPlaysEachAttack()
        {
            var output = new StringBuilder();
            // Play(7) returns the save JSON after seven turns, and each log line is appended to
            // the builder as it is written.
            var save = new Fight("JupiterKing", line => output.AppendLine(line)).Play(7);
            var text = output.ToString();

            Assert.Contains("rooms: room JupiterKingCenter (revealed), room JupiterKingNorth (revealed), room JupiterKingSouth (revealed), room JupiterKingPlatform2 (revealed), room JupiterKingPlatform1 (revealed), room JupiterKingPlatform3 (revealed)", text);
            // Turn 0 prepares the laser: Tarma, in its column, takes 3 at turn 1's start.
            Assert.Contains("== turn 1 start ==\nturn 1 | boss JupiterKing at (3, 4) facing WEST on (3, 4), HP 16/16\n  Marco        (1, 4)    HP 10/10 statuses: -\n  Eri          (1, 5)    HP 8/8 statuses: -\n  Tarma        (0, 3)    HP 9/12", text);
            // The crush drops the north-east platform with Tarma on it; her body is moved off it.
            Assert.Contains("hit JupiterKingCrush: (4, 8) (5, 8) (6, 8) (4, 7) (5, 7) (6, 7) (4, 6) (5, 6) (6, 6)", text);
            Assert.Contains("== turn 2 start ==\nturn 2 | boss JupiterKing at (3, 7) facing WEST on (3, 7), HP 16/16\n  Marco        (1, 4)    HP 10/10 statuses: -\n  Eri          (1, 5)    HP 8/8 statuses: -\n  Tarma        (0, 2)    HP 0/12 dead", text);
            // The missing platform comes back when the next attack is prepared.
            var turn2 = text[text.IndexOf("== turn 2 start ==")..text.IndexOf("== turn 3 start ==")];
            Assert.DoesNotContain("JupiterKingPlatform1", turn2[..turn2.IndexOf("== turn 2 end ==")]);
            Assert.Contains("JupiterKingPlatform1", turn2[turn2.IndexOf("== turn 2 end ==")..]);
            // The laser from the top spot is the column below its pivot, not a row.
            Assert.Contains("hit JupiterKingLaser: (2, 8) (2, 7) (2, 6) (2, 5) (2, 4) (2, 3) (2, 2) (2, 1) (2, 0)", text);
            // The missiles follow Eri and strike her tile. Her HP falling from 8 to 6 is checked
            // next.
            Assert.Contains("hit JupiterKingMissiles following Eri: (1, 5)", text);
            Assert.Contains("Eri          (1, 5)    HP 6/8", text);
            // Only spot index 2 is listed, which fits the rule tested below that picks are cleared
            // once every spot has been picked.
            Assert.Contains("\"p1Move\":{\"pickedIndexes\":[2]", save);
        }

        [Fact]
        public void PlayerDamageCancelsTheNukeAndTheHudShowsItsThreshold()
        {
            var output = new StringBuilder();
            new Fight("JupiterKing", line => output.AppendLine(line)).Play(4);
            var text = output.ToString();
            // Covers everything from turn 3's end to turn 4's end: the nuke's announcement and
            // Eri's aim.
            var turn4 = text[text.IndexOf("== turn 3 end ==")..text.IndexOf("== turn 4 end ==")];

            Assert.Contains("hit JupiterKingNukeDestroyRoom: (4, 6)", turn4);
            // Before anyone aims, the HUD shows the threshold 12 as not broken.
            Assert.Contains("ui JupiterKingNukeThresholdView: NotBroken 12, WillBreak -", turn4);
            // Eri's 2 damage would bring the boss from 14 to the threshold 12.
            Assert.Contains("-- Eri aims at (3, 1):\n  ui JupiterKingNukeThresholdView: NotBroken -, WillBreak 12", turn4);
            // Text after Eri's pre-boss action. No nuke name may appear before its first ui line,
            // so her shot removed the nuke.
            var afterEri = turn4[turn4.IndexOf("== turn 4 Eri (before the boss) ==")..];
            Assert.DoesNotContain("JupiterKingNuke", afterEri[..afterEri.IndexOf("  ui ")]);
            // A crush on the same room's tiles takes the nuke's place, the same rule checked in
            // the cancel test below.
            Assert.Contains("hit JupiterKingCrush: (4, 6) (4, 7) (4, 8)", afterEri);
        }

        [Fact]
        public void TheAdminPanelPreparesTheAttackOfItsRowAndMargaretReacts()
        {
            var lines = new List<string>();
            // Collects Unity log messages, which is where the Margaret dialogue lines arrive.
            void OnLog(string line, string stack, LogType type) => lines.Add(line);
            Application.logMessageReceived += OnLog;
            try
            {
                var output = new StringBuilder();
                // Plays one turn and presses the Prepare button of the admin panel's Nuke row, as
                // the label line below shows.
                new Fight("JupiterKing", line => output.AppendLine(line)).Play(1, "Nuke/Prepare");
                var text = output.ToString();

                Assert.Contains("Label: Nuke | Button: Prepare (pressed) | Button: Perform", text);
                // The nuke's room hit must appear after the admin section header, so it comes from
                // the button press.
                Assert.Contains("hit JupiterKingNukeDestroyRoom", text[text.IndexOf("== admin Nuke/Prepare ==")..]);
                Assert.Contains("Margaret (Marco): Jupiter King! Take down the platforms' master!", lines);
                Assert.Contains("Margaret (Marco): He's charging something big. Hit him hard to stop it!", lines);
            }
            finally
            {
                // Unsubscribed in finally so the handler does not outlive the test when an
                // assertion throws.
                Application.logMessageReceived -= OnLog;
            }
        }

        [Fact]
        public void TheAttackFollowsTheTurnAndNoRandomPickRepeatsPastTheLimit()
        {
            using var scene = new Scene("JupiterKing");
            scene.Start();
            var attack = Controller.P1Attack;

            // The turn number selects the fixed attack: turn 1 gives the crush and turn 3 the
            // nuke.
            scene.Data.flow.Turns = 1;
            scene.Run(attack.Prepare());
            Assert.Equal("JupiterKingCrush", Controller.Weapon);
            scene.Data.flow.Turns = 3;
            scene.Run(attack.Prepare());
            Assert.Equal("JupiterKingNuke", Controller.Weapon);

            // Two laser picks in a row: the third random pick can only be the missiles.
            scene.Data.flow.Turns = 2;
            // Repeated five times because the pick is random. A single draw could hit the missiles
            // by chance.
            for (int i = 0; i < 5; i++)
            {
                // randomPicks is the recent random history. Two lasers in it put the laser past
                // its repeat limit.
                Data.p1Attack.randomPicks.Clear();
                Data.p1Attack.randomPicks.AddRange(new[] { "JupiterKingLaser", "JupiterKingLaser" });
                scene.Run(attack.Prepare());
                Assert.Equal("JupiterKingMissiles", Controller.Weapon);
            }
            // One other pick among the last two lets the laser come again.
            var picks = new HashSet<string>();
            // Ten draws with a laser and a nuke as history. The set must come out as exactly laser
            // and missiles, so the nuke never comes up as a random pick on turn 2.
            for (int i = 0; i < 10; i++)
            {
                Data.p1Attack.randomPicks.Clear();
                Data.p1Attack.randomPicks.AddRange(new[] { "JupiterKingLaser", "JupiterKingNuke" });
                scene.Run(attack.Prepare());
                picks.Add(Controller.Weapon);
            }
            Assert.Equal(new[] { "JupiterKingLaser", "JupiterKingMissiles" }, picks.OrderBy(p => p));
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void CrushAndNukeTargetAPlatformNotInFrontOfTheBossAndDropIt()
        {
            using var scene = new Scene("JupiterKing");
            scene.Start();
            var attack = Controller.P1Attack;
            var boss = scene.Fight.BossInstance;

            // On the centre platform's east edge, the boss has that platform in front of him.
            scene.Run(boss.Move(scene.Graph, scene.Node(6, 4), 100));
            // Eight prepares, each of which must target platform 1 or 3.
            for (int i = 0; i < 8; i++)
            {
                scene.Run(attack.CrushPrepare());
                // Single() also asserts that the crush queues exactly one delayed hit. That hit's
                // pivot names the targeted room.
                var room = scene.Graph.GetNodeRoom(scene.Data.delayedHits.Hits.Single().pivot).Id;
                Assert.Contains(room, new[] { "JupiterKingPlatform1", "JupiterKingPlatform3" });
            }

            // Put back on his spawn, the boss crushes the announced platform with the unit on it.
            scene.Run(boss.Move(scene.Graph, scene.Node(3, 4), 100));
            scene.Run(attack.CrushPrepare());
            var pivot = scene.Data.delayedHits.Hits.Single().pivot;
            var target = scene.Graph.GetNodeRoom(pivot);
            var eri = scene.Unit("Eri");
            // Eri stands on the pivot, so she is on the platform when it drops.
            eri.SetNode(pivot);
            scene.Run(attack.CrushPerform());
            Assert.DoesNotContain(target.Id, Rooms(scene));
            Assert.False(eri.Alive);
            // Her body is moved to a node that still belongs to a room.
            Assert.NotNull(scene.Graph.GetNodeRoom(eri.CurrentNode));
            // The boss ends up on column 3, on the pivot's row.
            Assert.Equal(scene.Node(3, pivot.Cell.y), boss.CurrentNode);
            // The room the boss crushed from is stored, and the next move is flagged as cancelled.
            Assert.Equal(scene.Graph.GetNodeRoom(boss.CurrentNode).Id, Data.p1Attack.roomToDropFromId);
            Assert.True(Data.p1Move.cancelled);
            // The next prepare puts a platform back in front of the room the boss crushed from.
            scene.Run(attack.Prepare());
            Assert.Equal(6, Rooms(scene).Count);
            Assert.Null(Data.p1Attack.roomToDropFromId);

            // The nuke destroys its room and kills the units on it.
            scene.Run(attack.NukePrepare());
            var nuked = scene.Graph.GetNodeRoom(scene.Data.delayedHits.Hits.First().pivot);
            var marco = scene.Unit("Marco");
            // Nodes[0] places Marco inside the nuked room.
            marco.SetNode(nuked.Nodes[0]);
            scene.Run(attack.NukePerform());
            Assert.DoesNotContain(nuked.Id, Rooms(scene));
            Assert.False(marco.Alive);
            // After the nuke is performed, no hit is left pending.
            Assert.Empty(Hits(scene));
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void TheNukeIsCancelledOnceTheBossLostTheRequiredDamage()
        {
            using var scene = new Scene("JupiterKing");
            scene.Start();
            var attack = Controller.P1Attack;
            var boss = scene.Fight.BossInstance;
            var bossCell = boss.CurrentNode.Cell;

            scene.Run(attack.NukePrepare());
            var pivot = scene.Data.delayedHits.Hits.First().pivot;
            // The boss starts with 16 HP and the nuke needs 4 damage to cancel, so the threshold
            // is 16 - 4 = 12.
            Assert.True(Controller.TryGetNukeCancelThreshold(boss, out var threshold));
            Assert.Equal(12, threshold);

            // 2 damage of the 4 required: the nuke stays.
            scene.Attack("Marco", bossCell.x, bossCell.y);
            Assert.Contains("JupiterKingNuke", Hits(scene));

            // 4: it is cancelled, and a crush is announced on the nuked room instead.
            scene.Attack("Eri", bossCell.x, bossCell.y);
            Assert.Equal(new[] { "JupiterKingCrush" }, Hits(scene));
            Assert.Equal(pivot, scene.Data.delayedHits.Hits.Single().pivot);
            Assert.Equal("JupiterKingCrush", Controller.Weapon);
            // Once the nuke is cancelled, no threshold is reported.
            Assert.False(Controller.TryGetNukeCancelThreshold(boss, out _));

            // A boss with no more health than the cost shows no threshold.
            scene.Run(boss.TakeDamage(12, EDirection.LEFT, null));
            scene.Run(attack.NukePrepare());
            Assert.False(Controller.TryGetNukeCancelThreshold(boss, out _));
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void MovesAvoidTheSpotsPickedMostAndStartOverOnceEachWasPicked()
        {
            using var scene = new Scene("JupiterKing");
            scene.Start();
            var move = Controller.P1Move;
            var boss = scene.Fight.BossInstance;

            // Spots 0 (3, 4), 1 (3, 7), 2 (3, 1); the boss stands on spot 0 and spot 1 was
            // picked twice, so it weighs 0.
            for (int i = 0; i < 6; i++)
            {
                // The boss is put back on spot 0 each round so the same weights apply every time.
                scene.Run(boss.Move(scene.Graph, scene.Node(3, 4), 100));
                Data.p1Move.pickedIndexes.Clear();
                Data.p1Move.pickedIndexes.AddRange(new[] { 1, 1 });
                // Spot 0 is occupied and spot 1 weighs 0, so spot 2 at (3, 1) is the only possible
                // pick.
                scene.Run(move.Move());
                Assert.Equal(scene.Node(3, 1), boss.CurrentNode);
            }

            // Once every spot was picked, the picks are cleared before the next one.
            Data.p1Move.pickedIndexes.Clear();
            // Every index 0 to 2 is in the history, so it is cleared first and the new pick
            // becomes its only entry.
            Data.p1Move.pickedIndexes.AddRange(new[] { 0, 1, 2, 1 });
            scene.Run(move.Move());
            Assert.Single(Data.p1Move.pickedIndexes);

            // A cancelled move stays put once.
            var before = boss.CurrentNode;
            // The flag is consumed: the move is skipped once and the flag is reset.
            Data.p1Move.cancelled = true;
            scene.Run(move.Move());
            Assert.Equal(before, boss.CurrentNode);
            Assert.False(Data.p1Move.cancelled);
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void APhaseOneSaveRestoresThePicksAndTheNukeWaiting()
        {
            var output = new StringBuilder();
            var fight = new Fight("JupiterKing", line => output.AppendLine(line));
            var save = fight.Play(3);

            Assert.Contains("\"latestWeaponPick\":\"JupiterKingNuke\"", save);
            // hpBeforeNuke holds the boss's health at the time the nuke was prepared.
            Assert.Contains("\"hpBeforeNuke\":16", save);
            // The restored fight reads the saved data: the nuke still waits.
            Assert.Equal("JupiterKingNuke", Controller.Weapon);
            Assert.Equal(2, Data.p1Move.pickedIndexes.Count);
            Assert.Equal(16, Data.p1Attack.hpBeforeNuke);
            // A fresh save must match the played one once the health-and-position prefix is
            // removed, because the current boss stands at (3, 4) while the saved one stood at (3,
            // 1).
            Assert.Equal(JsonUtility.ToJson(fight.Scene.table.Save(fight.Graph, fight.BossInstance)).Replace("\"healthPoints\":16,\"position\":{\"hasNode\":true,\"coordinates\":{\"x\":3,\"y\":4", ""),
                save.Replace("\"healthPoints\":16,\"position\":{\"hasNode\":true,\"coordinates\":{\"x\":3,\"y\":1", ""));
        }

        /// <summary>
        /// Plays the scripted fight for 24 turns and returns its text. When a list is passed, Unity
        /// log messages such as dialogue are collected into it.
        /// </summary>
        private static string PlayAll(List<string> log = null)
        {
            var output = new StringBuilder();
            void OnLog(string line, string stack, LogType type) => log?.Add(line);
            Application.logMessageReceived += OnLog;
            try
            {
                new Fight("JupiterKing", line => output.AppendLine(line)).Play(24);
            }
            finally
            {
                Application.logMessageReceived -= OnLog;
            }
            return output.ToString();
        }

        /// <summary>
        /// The start and the scripted turns up to the turn whose player actions kill the phase's
        /// boss, so the next phase has just begun.
        /// </summary>
        private static Scene PlayTo(int turns)
        {
            // The scene is returned without being disposed, so callers wrap it in using.
            var scene = new Scene("JupiterKing");
            scene.Start();
            for (int turn = 1; turn <= turns; turn++)
            {
                scene.Fight.PlayTurn(turn);
            }
            return scene;
        }

        /// <summary>
        /// The boss's turn alone: its turn start and turn end, with no player action between.
        /// </summary>
        private static void BossTurn(Scene scene, int turn)
        {
            var fight = scene.Fight;
            // Turns is set first because the phase attacks choose from the turn number, as the
            // turn-driven tests show.
            scene.Data.flow.Turns = turn;
            scene.Run(scene.Data.table.TurnStart(fight.Ai, scene.Graph, fight.BossInstance));
            scene.Run(scene.Data.table.TurnEnd(fight.Ai, scene.Graph, fight.BossInstance));
        }

        /// <summary>
        /// Slice from the first from marker up to the next to marker after it. If either marker is
        /// missing, IndexOf gives -1 and the slice throws, so the test fails.
        /// </summary>
        private static string Section(string text, string from, string to)
        {
            int start = text.IndexOf(from);
            return text[start..text.IndexOf(to, start)];
        }

        [Fact]
        public void PhaseTwoMarchesOverTheLavaAndAttacks()
        {
            var text = PlayAll();
            // Phase two runs from the first next-phase header to the first boss death that follows
            // it.
            var phase2 = Section(text, "== next phase (prepare, turn 0) ==", "== boss dies ==");

            Assert.Contains("boss JupiterKingP2 at (1, 1)", phase2);
            Assert.Contains("hit JupiterKingP2DestroyRoom: (-1, 3) (-1, 4) (-1, 5) (0, 3) (0, 4) (0, 5) (1, 3) (1, 4) (1, 5) (2, 3) (2, 4) (2, 5)", phase2);
            Assert.Contains("hit JupiterKingLavaKick: (1, 3)", phase2);
            // The boss steps forward onto the lava that replaced the dropped spawn platform.
            Assert.Contains("== turn 9 start ==\nturn 9 | boss JupiterKingP2 at (1, 4)", phase2);
            // The trailing newline makes the lava room the last one in the list.
            Assert.Contains("rooms: room JupiterKingBossLava (revealed), room JupiterKingPlatformP2 (revealed), room JupiterKingPlatformP2 (revealed), room JupiterKingLava (revealed)\n", phase2);
            Assert.Contains("hit JupiterKingP2Nuke following", phase2);
            // The nuke fires at the turn start: its threshold's marker goes with its hits.
            Assert.Contains("NukeThresholdView: NotBroken -", Section(phase2, "== turn 10 start ==", "-- Marco aims"));
        }

        [Fact]
        public void ThePhaseTwoLaserHitsTheColumnBesideTheBossAndItsMarkIsGoneOnceFired()
        {
            // PlayTo(8) leaves phase two just begun, with a lava kick announced.
            using var scene = PlayTo(8);
            var marco = scene.Unit("Marco");
            // Missiles with none announced do nothing: the announced lava kick stays.
            scene.Run(Controller.P2Attack.MissilesPerform());
            Assert.Contains("JupiterKingLavaKick", Hits(scene));
            scene.Run(Controller.P2Attack.LaserPrepare());
            // The laser's column must cover Marco's node, and a player must carry the laser mark.
            Assert.Contains(scene.Data.delayedHits.Hits, hit => hit.weaponSheet.name == "JupiterKingP2Laser" && hit.nodes.Contains(marco.CurrentNode));
            Assert.Contains(scene.Data.playerParty.AllInstances, unit => unit.HasStatus(Resources.Load<Status>("JupiterKingP2LaserMark")));

            scene.Run(Controller.P2Attack.LaserPerform());
            // Marco had 10 HP after the supplies and the laser takes 3, leaving 7.
            Assert.Equal(7, marco.HP);
            Assert.DoesNotContain(scene.Data.playerParty.AllInstances, unit => unit.HasStatus(Resources.Load<Status>("JupiterKingP2LaserMark")));

            // From the left lane too: the phase-2 rooms hold a column left of it.
            scene.Fight.BossInstance.SetNode(scene.Node(0, 1));
            marco.SetNode(scene.Node(-1, 4));
            scene.Run(Controller.P2Attack.LaserPrepare());
            scene.Run(Controller.P2Attack.LaserPerform());
            // A second laser: 7 - 3 = 4.
            Assert.Equal(4, marco.HP);
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void PhaseThreeFightsWithCombustionBombsLaserCrushAndPods()
        {
            var text = PlayAll();
            // Everything from the first phase-three boss line onward.
            var phase3 = text[text.IndexOf("boss JupiterKingP3")..];

            Assert.Contains("rooms: room JupiterKingP3Jk1 (revealed), room JupiterKingP3Platform1 (revealed), room JupiterKingP3Jk23 (revealed), room JupiterKingP3Platform2 (revealed), room JupiterKingP3Platform3 (revealed), room JupiterKingP3Jk4 (revealed), room JupiterKingPodX (revealed), room JupiterKingPodX (revealed), room JupiterKingPodY (revealed), room JupiterKingPodY (revealed)", phase3);
            // Each phase-three weapon must have hit at least once.
            foreach (var weapon in new[] { "JupiterKingBombs", "JupiterKingOneilBombs", "JupiterKingCombustion", "JupiterKingP3Laser", "JupiterKingP3Crush", "JupiterKingPodGun" })
            {
                Assert.Contains($"hit {weapon}", phase3);
            }
            Assert.Contains("JupiterKingPod (", phase3);
            // The pod's line crosses platform 2, where Tarma steps before it fires.
            Assert.Contains("hit JupiterKingPodGun: (4, 2) (3, 2) (2, 2) (1, 2)", phase3);
            // Tarma at (4, 2) stands on the pod line's first tile, so it crosses her.
            Assert.Contains("== turn 15 start ==\nturn 15 | boss JupiterKingP3 at (9, -1) facing UP on (9, -1), HP 6/30\n  Marco        (2, 1)    HP 9/10 ammo 6 mags 2 statuses: -\n  Eri          (3, 1)    HP 7/8 ammo 6 mags 2 statuses: -\n  Tarma        (4, 2)    HP 6/12", phase3);
            // The crushed platform comes back at the end of the list.
            Assert.Contains("room JupiterKingPodY (revealed), room JupiterKingP3Platform3 (revealed)", phase3);
        }

        [Fact]
        public void ThePhaseThreeCrushWarnsTheWholePlatformItDrops()
        {
            using var scene = PlayTo(13);
            var crush = scene.Data.delayedHits.Hits.Single(hit => hit.weaponSheet.name == "JupiterKingP3Crush");
            // The crushed platform's id is the platform prefix followed by the single picked
            // index.
            var platform = scene.Graph.Rooms.Single(room => room.Id == "JupiterKingP3Platform" + Data.p3Attack.crushPickedIndexes.Single());
            // Both sides are sorted as strings, so the warned nodes must be exactly the platform's
            // nodes, in any order.
            Assert.Equal(platform.Nodes.Select(node => node.ToString()).OrderBy(cell => cell), crush.nodes.Select(node => node.ToString()).OrderBy(cell => cell));
        }

        [Fact]
        public void EachPodRoomLiesAlongItsPlatformSoThePodsLineCrossesOne()
        {
            using var scene = PlayTo(10);
            // Four spawn tries. The check below expects four pod lines, so each try must spawn a
            // pod.
            for (int pod = 0; pod < 4; pod++)
            {
                scene.Run(Controller.P3Attack.TrySpawnPod());
            }
            scene.Run(Controller.P3Attack.PodsPrepare());
            var hits = scene.Data.delayedHits.Hits.Where(hit => hit.weaponSheet.name == "JupiterKingPodGun").ToList();
            Assert.Equal(4, hits.Count);
            // Each pod line must reach at least one node.
            Assert.All(hits, hit => Assert.NotEmpty(hit.nodes));
        }

        [Fact]
        public void ThePhaseThreeSkyboxBouncesWhileTheMapsCameraIsStill()
        {
            using var scene = PlayTo(10);
            // Scene.Field reads the skybox's private bounce target.
            var target = Scene.Field<Transform>(JkP3Skybox.Instance, "_bounceTarget");
            // heights is lazy: each enumeration steps the player loop again, so Distinct counts
            // freshly sampled heights.
            var heights = Enumerable.Range(0, 5).Select(_ => { PlayerLoop.Step(); return target.localPosition.y; });
            Assert.True(heights.Distinct().Count() > 1);

            // Disabled mid-curve and enabled again, it bounces from its first origin: no drift.
            float Lowest() => Enumerable.Range(0, 120).Min(_ => { PlayerLoop.Step(); return target.localPosition.y; });
            var lowest = Lowest();
            while (target.localPosition.y <= lowest) PlayerLoop.Step();
            JkP3Skybox.Instance.enabled = false;
            JkP3Skybox.Instance.enabled = true;
            // After re-enabling, the minimum over 120 frames must equal the earlier one, so the
            // bounce has not drifted.
            Assert.Equal(lowest, Lowest());
        }

        [Fact]
        public void EachPhaseEndsInItsTransitionOrDeathCinematicsAndTheFightEnds()
        {
            var log = new List<string>();
            var text = PlayAll(log);

            // Split returns one more part than there are markers, hence the -1: three boss deaths
            // and two phase changes.
            Assert.Equal(3, text.Split("== boss dies ==").Length - 1);
            Assert.Equal(2, text.Split("== next phase (prepare, turn 0) ==").Length - 1);
            Assert.Contains("Margaret (Marco): He's not done yet!", log);
            // Morden's lines are compared in the exact order in which they were logged.
            Assert.Equal(new[] { "Morden (Dummy): You haven't seen the last of me!", "Morden (Dummy): O'Neil: get in, sir!", "Morden (Dummy): Ha ha ha!",
                "Morden (Dummy): This isn't over...", "Morden (Dummy): My laboratory!", "Morden (Dummy): Nooo!" }, log.Where(line => line.StartsWith("Morden")));
            // The P3 death kills the pods; no turn is played after it.
            var end = text[text.LastIndexOf("== boss dies ==")..text.IndexOf("== restore ==")];
            Assert.Matches("JupiterKingPod .* HP 0/2 dead", end);
            // No turn 16 appears even though PlayAll asks for 24 turns.
            Assert.DoesNotContain("== turn 16 start ==", text);
            Assert.Contains("save: {\"healthPoints\":0", text);
        }

        [Fact]
        public void TheSuppliesHealReviveAndRefillByTheirRatios()
        {
            using var scene = PlayTo(8);
            var marco = scene.Unit("Marco");
            var tarma = scene.Unit("Tarma");

            Assert.IsType<JupiterKingPhase2Instance>(scene.Fight.BossInstance);
            // Marco had 5 of 10: half his maximum is healed. Tarma, dead, comes back with half of 12.
            Assert.Equal(10, marco.HP);
            Assert.True(tarma.Alive);
            Assert.Equal(6, tarma.HP);
            // The ammo ratio is 1: a whole magazine of 6, and one magazine more.
            Assert.Equal(6, marco.EquippedWeapon.Ammo);
            Assert.Equal(1, marco.EquippedWeapon.Magazines);
            // The players stand on the three spawns of the phase 2 map.
            Assert.Equal(new[] { "(0, 4)", "(1, 4)", "(2, 4)" }, new[] { "Marco", "Eri", "Tarma" }.Select(name => scene.Unit(name).CurrentNode.ToString()));
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void ThePhaseTwoMarchAlternatesSideAndForwardMovesAndDropsThePlatformBehind()
        {
            using var scene = PlayTo(8);
            var boss = scene.Fight.BossInstance;

            // Forward at turn start: the spawn platform with the players on it sinks, and lava
            // takes its place.
            BossTurn(scene, 9);
            Assert.Equal("(1, 4)", boss.CurrentNode.ToString());
            Assert.Equal("JupiterKingLava", scene.Graph.GetNodeRoom(scene.Node(1, 4)).Id);
            // All three players stood on the sunk platform and died.
            Assert.All(new[] { "Marco", "Eri", "Tarma" }, name => Assert.False(scene.Unit(name).Alive));
            Assert.Equal(EDirection.UP, Data.p2Move.latestDirection);
            Assert.False(Data.p2Move.movedAtTurnStart);
            // The next turn, a side move at turn end, and the next platform to drop is announced.
            BossTurn(scene, 10);
            // y stays at 4 while x changes: a side move.
            Assert.Equal(4, boss.CurrentNode.Cell.y);
            Assert.NotEqual(1, boss.CurrentNode.Cell.x);
            Assert.Contains("JupiterKingP2DestroyRoom", Hits(scene));
            // Then forward again.
            BossTurn(scene, 11);
            // y goes from 4 to 7: a forward move again, onto lava.
            Assert.Equal(7, boss.CurrentNode.Cell.y);
            Assert.Equal("JupiterKingLava", scene.Graph.GetNodeRoom(boss.CurrentNode).Id);
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void PhaseThreeAttacksFollowTheTurnAndTheBossKeepsOffTheForbiddenPositions()
        {
            using var scene = PlayTo(10);
            var attack = Controller.P3Attack;
            var move = Controller.P3Move;
            Assert.IsType<JupiterKingPhase3Instance>(scene.Fight.BossInstance);

            // Turn 3 picks combustion, and while it is the pick, moves keep to P1 or P4.
            scene.Data.flow.Turns = 3;
            attack.Pick();
            Assert.Equal("JupiterKingCombustion", Controller.Weapon);
            // Four moves, since each move is random.
            for (int i = 0; i < 4; i++)
            {
                scene.Run(move.Move());
                Assert.Contains(move.Position, new[] { EJkP3Position.P1, EJkP3Position.P4 });
            }

            scene.Data.flow.Turns = 1;
            attack.Pick();
            Assert.Equal("JupiterKingP3Crush", Controller.Weapon);
            // Picking the crush records one platform index.
            Assert.Single(Data.p3Attack.crushPickedIndexes);
            // Its prepare raises the reinforcements by the crush's own boost (1), up to its cap (4).
            var reinforcements = Resources.Load<Rentetor.MetalSlug.TacticMap.EnemyReinforcements.EnemyReinforcementsContext>("JupiterKingEnemyReinforcements");
            // Starting at 2, one prepare gives 3. Two more reach the cap of 4 and stay there.
            reinforcements.SetSpawnsForNextTurn(2);
            scene.Run(attack.Prepare());
            Assert.Equal(3, reinforcements.SpawnsNextTurn);
            scene.Run(attack.Prepare());
            scene.Run(attack.Prepare());
            Assert.Equal(4, reinforcements.SpawnsNextTurn);

            // Even turns weigh laser and bombs; each pick counts and makes that attack less likely.
            scene.Data.flow.Turns = 2;
            // Counted before the pick, so the check after it sees exactly one more.
            int picks = Data.p3Attack.laserPicks + Data.p3Attack.bombsPicks;
            attack.Pick();
            var first = Controller.Weapon;
            Assert.Contains(first, new[] { "JupiterKingP3Laser", "JupiterKingBombs" });
            Assert.Equal(picks + 1, Data.p3Attack.laserPicks + Data.p3Attack.bombsPicks);
            // With the laser picked, the boss keeps to P2 and P3.
            Context.saveableData.latestWeaponPick = "JupiterKingP3Laser";
            for (int i = 0; i < 4; i++)
            {
                scene.Run(move.Move());
                Assert.Contains(move.Position, new[] { EJkP3Position.P2, EJkP3Position.P3 });
            }
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void APhaseTwoNukeIsCancelledByThePlayersDamage()
        {
            using var scene = PlayTo(9);
            // PlayTo(9) leaves a phase-two nuke announced.
            Assert.Contains("JupiterKingP2Nuke", Hits(scene));
            var cell = scene.Fight.BossInstance.CurrentNode.Cell;
            // Marco and Eri both aim at the boss's tile. Their damage together must cancel the
            // nuke.
            scene.Attack("Marco", cell.x, cell.y);
            scene.Attack("Eri", cell.x, cell.y);
            Assert.DoesNotContain("JupiterKingP2Nuke", Hits(scene));
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void APhaseTwoSaveRestoresThePhaseTwoBossAtItsHealth()
        {
            using var scene = PlayTo(9);
            var fight = scene.Fight;
            var save = JsonUtility.ToJson(scene.Data.table.Save(scene.Graph, fight.BossInstance));
            fight.Restore(save);
            // The restore rebuilds the phase-two boss sheet at its saved 6 HP and sets the
            // controller to phase 2.
            Assert.Equal("JupiterKingP2", fight.BossInstance.Sheet.name);
            Assert.Equal(6, fight.BossInstance.HealthPoints);
            Assert.Equal(2, Controller.CurrentPhase);
        }

        [Fact]
        public void ActivatePhaseTwoEndsPhaseOneAndStartsPhaseTwo()
        {
            var output = new StringBuilder();
            new Fight("JupiterKing", line => output.AppendLine(line)).Play(1, "Activate Phase 2");
            // The admin jump shows the phase-two boss at its full 12 HP on turn 1.
            Assert.Contains("== admin Activate Phase 2 ==\nturn 1 | boss JupiterKingP2 at (1, 1) facing WEST on (1, 1), HP 12/12", output.ToString());

            // Every phase-one platform sinks: the grid holds the phase-two rooms alone.
            using var scene = new Scene("JupiterKing");
            scene.Start();
            scene.Fight.Admin("Activate Phase 2");
            // The revealed rooms must equal every TacticMapRoom under the grid, in order, so no
            // phase-one room remains in the hierarchy.
            Assert.Equal(Rooms(scene), scene.Graph.Grid.GetComponentsInChildren<TacticMapRoom>().Select(room => room.Id));
        }

        [Fact]
        public void SavesOfPhasesTwoAndThreeRestoreTheirData()
        {
            using (var scene = PlayTo(8))
            {
                var fight = scene.Fight;
                var save = JsonUtility.ToJson(scene.Data.table.Save(scene.Graph, fight.BossInstance));
                Assert.Contains("\"latestWeaponPick\":\"JupiterKingLavaKick\"", save);
                Assert.Contains("\"lavaKickPicks\":1", save);
                // The count is zeroed before the restore so the next check proves the value came
                // from the save.
                Data.p2Attack.lavaKickPicks = 0;
                scene.Run(scene.Data.table.Restore(fight.Ai, scene.Graph, fight.BossInstance, JsonUtility.FromJson<BossData>(save)));
                Assert.Equal(1, Data.p2Attack.lavaKickPicks);
                Assert.Equal("JupiterKingLavaKick", Controller.Weapon);
                // Phase 2's restore puts the decor room back under the map.
                Assert.Contains(scene.Graph.Grid.GetComponentsInChildren<Rentetor.MetalSlug.LevelBuilding.Room>(), room => room.name.Contains("JupiterKingRoom1"));
            }
            // PlayTo(13) is in phase three, with platform 3 picked for the crush.
            using (var scene = PlayTo(13))
            {
                var fight = scene.Fight;
                var save = JsonUtility.ToJson(scene.Data.table.Save(scene.Graph, fight.BossInstance));
                Assert.Contains("\"crushPickedIndexes\":[3]", save);
                // Cleared before the restore so the restored list can only come from the save.
                Data.p3Attack.crushPickedIndexes.Clear();
                scene.Run(scene.Data.table.Restore(fight.Ai, scene.Graph, fight.BossInstance, JsonUtility.FromJson<BossData>(save)));
                Assert.Equal(new[] { 3 }, Data.p3Attack.crushPickedIndexes);
                Assert.Equal("JupiterKingP3Crush", Controller.Weapon);
                Assert.Equal(3, Controller.CurrentPhase);
            }
        }
    }
}

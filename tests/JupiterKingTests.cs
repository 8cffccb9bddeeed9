using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Example;
using Rentetor.MetalSlug.Bosses.JupiterKing;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;
using Xunit;

namespace Bosses.Tests
{
    public class JupiterKingTests
    {
        private static JupiterKingController Controller => Resources.Load<JupiterKingController>("JupiterKingController");

        private static JkContext Context => (JkContext)typeof(JupiterKingController)
            .GetProperty("Context", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Controller);

        private static JupiterKingData Data => Context.saveableData;

        /// <summary>
        /// Init, then the start (Prepare and Turn0), as the start runs them.
        /// </summary>
        private static void Start(Scene scene)
        {
            var fight = scene.Fight;
            fight.Step("init", fight.ThenShowBoss(scene.Data.table.Init(fight.Ai, scene.Graph, fight.BossRoom, fight.BossInstance)));
            scene.Run(Wait(scene.Data.start.PostProcess()));
        }

        private static System.Collections.IEnumerator Wait(object handle)
        {
            yield return handle;
        }

        /// <summary>
        /// A player's attack on the cell, through the scene's attack manager and post-process.
        /// </summary>
        private static void Attack(Scene scene, string unit, int x, int y)
        {
            var attacker = scene.Unit(unit);
            using var attack = scene.Data.attackFactory.CreateAttack(scene.Graph, attacker, attacker.CurrentNode, scene.Node(x, y));
            scene.Run(scene.Data.attackManager.Attack(attack));
            scene.Run(scene.Data.attackPostProcess.PostProcess(attack));
        }

        private static List<string> Rooms(Scene scene) => scene.Graph.RevealedRoomsContext.RevealedRooms.Select(room => room.Id).ToList();

        private static IEnumerable<string> Hits(Scene scene) => scene.Data.delayedHits.Hits.Select(hit => hit.weaponSheet.name);

        [Fact]
        public void PhaseOneSpawnsThePlatformsAndPlaysEachAttack()
        {
            var output = new StringBuilder();
            var save = new Fight("JupiterKing", line => output.AppendLine(line)).Play(7);
            var text = output.ToString();

            Assert.Contains("rooms: room JupiterKingCenter (revealed), room JupiterKingNorth (revealed), room JupiterKingSouth (revealed), room JupiterKingPlatform2 (revealed), room JupiterKingPlatform1 (revealed), room JupiterKingPlatform3 (revealed)", text);
            // Turn 0 prepares the laser: Tarma, in its column, takes 3 at turn 1's start.
            Assert.Contains("== turn 1 start ==\nturn 1 | boss JupiterKing at (3, 4) facing WEST on (3, 4), HP 16/16\n  Marco        (1, 4)    HP 10/10 statuses: -\n  Eri          (1, 5)    HP 8/8 statuses: -\n  Tarma        (0, 3)    HP 9/12", text);
            // The crush drops the north-east platform with Tarma on it; her body is moved off it.
            Assert.Contains("hit JupiterKingCrush: (4, 8) (5, 8) (6, 8) (4, 7) (5, 7) (6, 7) (4, 6) (5, 6) (6, 6)", text);
            Assert.Contains("== turn 2 start ==\nturn 2 | boss JupiterKing at (3, 7) facing WEST on (3, 7), HP 16/16\n  Marco        (1, 4)    HP 10/10 statuses: -\n  Eri          (1, 5)    HP 8/8 statuses: -\n  Tarma        (0, 2)    HP 0/12 dead", text);
            // The missing platform comes back when the next attack is prepared.
            Assert.Contains("== turn 2 end ==", text);
            Assert.Contains("hit JupiterKingMissiles following Marco: (1, 4)", text);
            Assert.Contains("Marco        (1, 4)    HP 8/10", text);
            Assert.Contains("\"p1Move\":{\"pickedIndexes\":[1,2,2,0]", save);
        }

        [Fact]
        public void PlayerDamageCancelsTheNukeAndTheHudShowsItsThreshold()
        {
            var output = new StringBuilder();
            new Fight("JupiterKing", line => output.AppendLine(line)).Play(4);
            var text = output.ToString();
            var turn4 = text[text.IndexOf("== turn 3 end ==")..text.IndexOf("== turn 4 end ==")];

            Assert.Contains("hit JupiterKingNukeDestroyRoom: (4, 6)", turn4);
            Assert.Contains("ui JupiterKingNukeThresholdView: NotBroken 12, WillBreak -", turn4);
            // Eri's 2 damage would bring the boss from 14 to the threshold 12.
            Assert.Contains("-- Eri aims at (3, 1):\n  ui JupiterKingNukeThresholdView: NotBroken -, WillBreak 12", turn4);
            var afterEri = turn4[turn4.IndexOf("== turn 4 Eri (before the boss) ==")..];
            Assert.DoesNotContain("JupiterKingNuke", afterEri[..afterEri.IndexOf("  ui ")]);
            Assert.Contains("hit JupiterKingCrush: (4, 6) (4, 7) (4, 8)", afterEri);
        }

        [Fact]
        public void TheAdminPanelPreparesTheAttackOfItsRowAndMargaretReacts()
        {
            var lines = new List<string>();
            void OnLog(string line, string stack, LogType type) => lines.Add(line);
            Application.logMessageReceived += OnLog;
            try
            {
                var output = new StringBuilder();
                new Fight("JupiterKing", line => output.AppendLine(line)).Play(1, "Nuke/Prepare");
                var text = output.ToString();

                Assert.Contains("Label: Nuke | Button: Prepare (pressed) | Button: Perform", text);
                Assert.Contains("hit JupiterKingNukeDestroyRoom", text[text.IndexOf("== admin Nuke/Prepare ==")..]);
                Assert.Contains("Margaret (Marco): Jupiter King! Take down the platforms' master!", lines);
                Assert.Contains("Margaret (Marco): He's charging something big. Hit him hard to stop it!", lines);
            }
            finally
            {
                Application.logMessageReceived -= OnLog;
            }
        }

        [Fact]
        public void TheAttackFollowsTheTurnAndNoRandomPickRepeatsPastTheLimit()
        {
            using var scene = new Scene("JupiterKing");
            Start(scene);
            var attack = Controller.P1Attack;

            scene.Data.flow.Turns = 1;
            scene.Run(attack.Prepare());
            Assert.Equal("JupiterKingCrush", Controller.Weapon);
            scene.Data.flow.Turns = 3;
            scene.Run(attack.Prepare());
            Assert.Equal("JupiterKingNuke", Controller.Weapon);

            // Two laser picks in a row: the third random pick can only be the missiles.
            scene.Data.flow.Turns = 2;
            for (int i = 0; i < 5; i++)
            {
                Data.p1Attack.randomPicks.Clear();
                Data.p1Attack.randomPicks.AddRange(new[] { "JupiterKingLaser", "JupiterKingLaser" });
                scene.Run(attack.Prepare());
                Assert.Equal("JupiterKingMissiles", Controller.Weapon);
            }
            // One other pick among the last two lets the laser come again.
            var picks = new HashSet<string>();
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
            Start(scene);
            var attack = Controller.P1Attack;
            var boss = scene.Fight.BossInstance;

            // On the centre platform's east edge, the boss has that platform in front of him.
            scene.Run(boss.Move(scene.Graph, scene.Node(6, 4), 100));
            for (int i = 0; i < 8; i++)
            {
                scene.Run(attack.CrushPrepare());
                var room = scene.Graph.GetNodeRoom(scene.Data.delayedHits.Hits.Single().pivot).Id;
                Assert.Contains(room, new[] { "JupiterKingPlatform1", "JupiterKingPlatform3" });
            }

            // Put back on his spawn, the boss crushes the announced platform with the unit on it.
            scene.Run(boss.Move(scene.Graph, scene.Node(3, 4), 100));
            scene.Run(attack.CrushPrepare());
            var pivot = scene.Data.delayedHits.Hits.Single().pivot;
            var target = scene.Graph.GetNodeRoom(pivot);
            var eri = scene.Unit("Eri");
            eri.SetNode(pivot);
            scene.Run(attack.CrushPerform());
            Assert.DoesNotContain(target.Id, Rooms(scene));
            Assert.False(eri.Alive);
            Assert.NotNull(scene.Graph.GetNodeRoom(eri.CurrentNode));
            Assert.Equal(scene.Node(3, pivot.Cell.y), boss.CurrentNode);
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
            marco.SetNode(nuked.Nodes[0]);
            scene.Run(attack.NukePerform());
            Assert.DoesNotContain(nuked.Id, Rooms(scene));
            Assert.False(marco.Alive);
            Assert.Empty(Hits(scene));
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void TheNukeIsCancelledOnceTheBossLostTheRequiredDamage()
        {
            using var scene = new Scene("JupiterKing");
            Start(scene);
            var attack = Controller.P1Attack;
            var boss = scene.Fight.BossInstance;
            var bossCell = boss.CurrentNode.Cell;

            scene.Run(attack.NukePrepare());
            var pivot = scene.Data.delayedHits.Hits.First().pivot;
            Assert.True(Controller.TryGetNukeCancelThreshold(boss, out var threshold));
            Assert.Equal(12, threshold);

            // 2 damage of the 4 required: the nuke stays.
            Attack(scene, "Marco", bossCell.x, bossCell.y);
            Assert.Contains("JupiterKingNuke", Hits(scene));

            // 4: it is cancelled, and a crush is announced on the nuked room instead.
            Attack(scene, "Eri", bossCell.x, bossCell.y);
            Assert.Equal(new[] { "JupiterKingCrush" }, Hits(scene));
            Assert.Equal(pivot, scene.Data.delayedHits.Hits.Single().pivot);
            Assert.Equal("JupiterKingCrush", Controller.Weapon);
            Assert.False(Controller.TryGetNukeCancelThreshold(boss, out _));

            // A boss with no more health than the cost shows no threshold.
            scene.Run(boss.TakeDamage(12, Rentetor.MetalSlug.Pathfinding.EDirection.LEFT, null));
            scene.Run(attack.NukePrepare());
            Assert.False(Controller.TryGetNukeCancelThreshold(boss, out _));
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void MovesAvoidTheSpotsPickedMostAndStartOverOnceEachWasPicked()
        {
            using var scene = new Scene("JupiterKing");
            Start(scene);
            var move = Controller.P1Move;
            var boss = scene.Fight.BossInstance;

            // Spots 0 (3, 4), 1 (3, 7), 2 (3, 1); the boss stands on spot 0 and spot 1 was
            // picked twice, so it weighs 0.
            for (int i = 0; i < 6; i++)
            {
                scene.Run(boss.Move(scene.Graph, scene.Node(3, 4), 100));
                Data.p1Move.pickedIndexes.Clear();
                Data.p1Move.pickedIndexes.AddRange(new[] { 1, 1 });
                scene.Run(move.Move());
                Assert.Equal(scene.Node(3, 1), boss.CurrentNode);
            }

            // Once every spot was picked, the picks are cleared before the next one.
            Data.p1Move.pickedIndexes.Clear();
            Data.p1Move.pickedIndexes.AddRange(new[] { 0, 1, 2, 1 });
            scene.Run(move.Move());
            Assert.Single(Data.p1Move.pickedIndexes);

            // A cancelled move stays put once.
            var before = boss.CurrentNode;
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
            Assert.Contains("\"hpBeforeNuke\":16", save);
            // The restored fight reads the saved data: the nuke still waits.
            Assert.Equal("JupiterKingNuke", Controller.Weapon);
            Assert.Equal(2, Data.p1Move.pickedIndexes.Count);
            Assert.Equal(16, Data.p1Attack.hpBeforeNuke);
            Assert.Equal(JsonUtility.ToJson(fight.Scene.table.Save(fight.Graph, fight.BossInstance)).Replace("\"healthPoints\":16,\"position\":{\"x\":3,\"y\":4", ""),
                save.Replace("\"healthPoints\":16,\"position\":{\"x\":3,\"y\":1", ""));
        }
    }
}

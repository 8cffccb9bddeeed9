/*
 * Drives the AeshiNero boss scene and checks its intro sounds, its three-turn cycle of attack,
 * death ray and room swap, its weighted attack choice, the bite geometry, sound detection and save
 * and restore. Most tests start the fight by running the table's init and turn-0 steps directly,
 * then play turns or call controller parts. Private state such as the room pools and the attack
 * chooser is reached by reflection. Intro and sound checks use static event handlers, which are
 * removed in finally blocks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rentetor.MetalSlug.Bosses.AeshiNero;
using Rentetor.MetalSlug.Bosses.Annoncement;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;
using Xunit;

namespace Bosses.Tests
{
    public class AeshiNeroTests
    {
        private static AeshiNeroController Controller => Resources.Load<AeshiNeroController>("AeshiNeroController");

        /// <summary>
        /// Runs only Init and then Turn0 as named fight steps, so each test begins right after turn
        /// 0.
        /// </summary>
        private static void Start(Scene scene)
        {
            var fight = scene.Fight;
            fight.Step("init", scene.Data.table.Init(fight.Ai, scene.Graph, fight.BossRoom, fight.BossInstance));
            fight.Step("start", scene.Data.table.Turn0(fight.BossInstance));
        }

        /// <summary>
        /// Reads the spawner's private pool field named by the caller, such as "_poolA", and checks
        /// whether it holds the room's id.
        /// </summary>
        private static bool InPool(string pool, TacticMapRoom room)
            => ((MissionRoomPool)typeof(AnRoomSpawner).GetField(pool, BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(Controller.RoomSpawner)).Contains(room.Id);

        [Fact]
        public void HerAnnouncementPlaysHerIntroWithHerStingAndMusicWhenTheSceneLoads()
        {
            var played = new List<bool>();
            var logged = new List<string>();
            Application.LogCallback log = (line, _, _) => logged.Add(line);
            // Both handlers are attached before the scene is built so the load-time announcement
            // is caught; the scene lives inside try and is disposed before finally removes them.
            IntroAnnoncement.onPlay += played.Add;
            Application.logMessageReceived += log;
            try
            {
                using var scene = new Scene("AeshiNero");
                scene.Start();
                // Letting the player loop run until idle gives the queued intro time to play and
                // log the sting and theme.
                PlayerLoop.RunUntilIdle();
                Assert.Equal(new[] { true, false }, played);
                Assert.Contains("sound: AeshiNeroSting", logged);
                Assert.Contains("sound: AeshiNeroTheme", logged);
                Assert.Empty(scene.Errors);
            }
            finally
            {
                IntroAnnoncement.onPlay -= played.Add;
                Application.logMessageReceived -= log;
            }
        }

        [Fact]
        public void ThreeTurnCycleOfAttackDeathRayAndRoomSwap()
        {
            using var scene = new Scene("AeshiNero");
            var fight = scene.Fight;
            var hits = scene.Data.delayedHits.Hits;
            Start(scene);
            // After the start, every pending hit uses the same weapon sheet.
            Assert.Single(hits.Select(hit => hit.weaponSheet).Distinct());

            fight.PlayTurn(1);
            fight.PlayTurn(2);
            // Turn 2 ends with the death ray charging and announced on the line the boss faces.
            Assert.True(Controller.Instance.ChargingLaser);
            var ray = hits.Single(hit => hit.weaponSheet.name == "AeshiNeroDeathRay");
            Assert.Contains(scene.Node(4, 3), ray.nodes);
            var marco = scene.Unit("Marco");
            Assert.Equal(scene.Node(4, 3), marco.CurrentNode);
            var eri = scene.Unit("Eri");
            eri.SetNode(ray.nodes.Last());

            fight.PlayTurn(3);
            // The ray hits down its line, every warned cell to the last, then the room goes and a
            // room of pool B comes.
            Assert.Equal(6, marco.HP);
            Assert.Equal(4, eri.HP);
            Assert.False(Controller.Instance.ChargingLaser);
            // Exactly one room stays revealed, it comes from pool B, and room "10" is removed from
            // the graph.
            var room = Assert.Single(scene.Graph.RevealedRoomsContext.RevealedRooms);
            Assert.True(InPool("_poolB", room));
            Assert.DoesNotContain(scene.Graph.Rooms, r => r.Id == "10");
            // Every player stands on a player spawn, and the three of them stand on three
            // different nodes.
            using (scene.Graph.PoolPlayerSpawns(out var spawns))
            {
                Assert.All(scene.Data.playerParty.AllInstances, unit => Assert.Contains(unit.CurrentNode, spawns));
                Assert.Equal(3, scene.Data.playerParty.AllInstances.Select(unit => unit.CurrentNode).Distinct().Count());
            }
            using (scene.Graph.PoolSpecialSpawnPoints(out var points))
            {
                // The boss comes back on the last special spawn point.
                Assert.Equal(points.Last(), fight.BossInstance.CurrentNode);
            }
            // The next cycle's attack is already announced.
            Assert.NotEmpty(hits);

            // Three more turns finish the second cycle, and the new room comes from pool A, so the
            // pools take turns.
            fight.PlayTurn(4);
            fight.PlayTurn(5);
            fight.PlayTurn(6);
            Assert.True(InPool("_poolA", scene.Graph.RevealedRoomsContext.RevealedRooms.Single()));
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void AttackChoiceIsWeightedAndNeverThreeInARow()
        {
            using var scene = new Scene("AeshiNero");
            var attack = Controller.Attack;
            // The private chooser is reached by reflection, and Reset brings its weights back to
            // their starting values.
            var choice = typeof(AnAttack).GetField("_attackChoice", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(attack);
            var type = choice.GetType();
            type.GetMethod("Reset").Invoke(choice, null);
            int Choose() => (int)type.GetMethod("Choose").Invoke(choice, null);
            float Weight(string name) => (float)type.GetProperty(name).GetValue(choice);

            // A pick takes a step (max 10 / 2 uses) off its own weight and refills the other.
            int first = Choose();
            // With a maximum of 10, the weapon picked drops to 5 and the other stays at 10; index
            // 0 maps to BiteWeight and index 1 to MissilesWeight.
            Assert.Equal(5f, Weight(first == 0 ? "BiteWeight" : "MissilesWeight"));
            Assert.Equal(10f, Weight(first == 0 ? "MissilesWeight" : "BiteWeight"));

            // Three hundred picks must include both weapons and never the same weapon three times
            // in a row.
            var picks = Enumerable.Range(0, 300).Select(_ => Choose()).ToList();
            Assert.Contains(0, picks);
            Assert.Contains(1, picks);
            for (int i = 2; i < picks.Count; i++)
            {
                Assert.False(picks[i] == picks[i - 1] && picks[i] == picks[i - 2], $"three {picks[i]} in a row at {i}");
            }
            // A weight at zero forces the other weapon.
            type.GetProperty("BiteWeight").SetValue(choice, 0f);
            Assert.Equal(1, Choose());
        }

        [Fact]
        public void TheBiteExitLiesInTheBiteZoneOffTheEnterAndHitsPlayers()
        {
            using var scene = new Scene("AeshiNero");
            Start(scene);
            var sand = Controller.Sand;
            var boss = scene.Fight.BossInstance;
            // Preparing the bite gives two hits: the enter, pivoted on and covering the boss node,
            // and the exit.
            scene.Run(sand.Turn1_PrepareBite());

            var bite = scene.Data.delayedHits.Hits.Where(hit => hit.weaponSheet.name == "AeshiNeroBite").ToList();
            Assert.Equal(2, bite.Count);
            Assert.Equal(boss.CurrentNode, bite[0].pivot);
            Assert.Contains(boss.CurrentNode, bite[0].nodes);
            // The exit must fit inside the bite zone laid out from the boss node and facing, and
            // share no node with the enter.
            using (scene.Graph.PoolAoeNodes(sand.BiteZonePatron, boss.CurrentNode, boss.CurrentDirection, out var zone))
            {
                Assert.All(bite[1].nodes, node => Assert.Contains(node, zone));
            }
            Assert.Empty(bite[1].nodes.Intersect(bite[0].nodes));
            // Tarma stands in the bite zone, so the exit must reach a player.
            Assert.Contains(scene.Data.playerParty.AllInstances, unit => bite[1].nodes.Contains(unit.CurrentNode));
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void PlayerMovesAndPropHitsPushPointsOfInterestAndACanceledMovePopsIt()
        {
            using var scene = new Scene("AeshiNero");
            var fight = scene.Fight;
            var detection = Resources.Load<AeshiNeroSoundDetection>("AeshiNeroSoundDetection");
            var tutorial = Resources.Load<AeshiNeroSoundDetectionTutorialCondition>("AeshiNeroSoundDetectionTutorial");
            Start(scene);
            fight.PlayTurn(1);
            // Marco walked to (4, 3), then Eri shot the barrel on (1, 5): the newest is the current
            // one, and nobody stands on it.
            Assert.Equal((scene.Node(1, 5), 2), (detection.Node, detection.Count));
            Assert.True(tutorial.IsMet());

            // Only TurnStart runs for turn 2, so the hand-made move below happens before the boss
            // acts.
            scene.Fight.Step("turn 2 start", scene.Data.table.TurnStart(fight.Ai, scene.Graph, fight.BossInstance));
            var tarma = scene.Unit("Tarma");
            // The path is built by hand from the pool with two nodes, from the unit's node to (5,
            // 4), then given an owner and a graph; post-processing pushes (5, 4) and the count
            // becomes 3.
            var path = Rentetor.Tools.StaticPooler<PathContext>.Get();
            path.path.Nodes.Add(tarma.CurrentNode);
            path.path.Nodes.Add(scene.Node(5, 4));
            path.SetOwner(tarma);
            path.SetGraph(scene.Graph);
            tarma.SetNode(scene.Node(5, 4));
            scene.Run(scene.Data.pathPostProcess.PostProcess(path));
            Assert.Equal((scene.Node(5, 4), 3), (detection.Node, detection.Count));
            // A player now stands on the newest point, so the tutorial condition no longer holds.
            Assert.False(tutorial.IsMet());
            // Canceling the move pops (5, 4), bringing the count back to 2, and puts the unit back
            // on its start node (6, 5).
            scene.Graph.CancelMovement(path);
            Assert.Equal((scene.Node(1, 5), 2), (detection.Node, detection.Count));
            Assert.Equal(scene.Node(6, 5), tarma.CurrentNode);

            // Switched off, the detection takes no more points.
            scene.Run(detection.SetActive(false));
            scene.Run(scene.Data.pathPostProcess.PostProcess(path));
            Assert.Equal((scene.Node(1, 5), 2), (detection.Node, detection.Count));
            Assert.False(tutorial.IsMet());
        }

        [Fact]
        public void AdminPanelReplacesTheRoomAndShowsTheBiteZone()
        {
            using var scene = new Scene("AeshiNero");
            Start(scene);
            // Replace Room swaps in a room from pool B, and a numeric button reveals the room with
            // that id.
            scene.Fight.Admin("Replace Room");
            Assert.True(InPool("_poolB", scene.Graph.RevealedRoomsContext.RevealedRooms.Single()));

            scene.Fight.Admin("12");
            Assert.Equal("12", scene.Graph.RevealedRoomsContext.RevealedRooms.Single().Id);

            // The hit count is taken first so the zone shown can be singled out as the only hit
            // added.
            int before = scene.Data.delayedHits.Hits.Count;
            scene.Fight.Admin("Show Bite Zone");
            var zone = scene.Data.delayedHits.Hits.Skip(before).Single();
            Assert.Equal("AeshiNeroBite", zone.weaponSheet.name);
            Assert.Contains(scene.Fight.BossInstance.CurrentNode, zone.nodes);
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void SaveAndRestoreKeepTheChosenWeaponWeightsAndChargingLaser()
        {
            using var scene = new Scene("AeshiNero");
            var fight = scene.Fight;
            Start(scene);
            fight.PlayTurn(1);
            fight.PlayTurn(2);
            // The save is taken after turn 2, while the laser is charging, and the weapon and
            // weights are read from the attack before the restore so they can be compared after
            // it.
            var data = scene.Data.table.Save(scene.Graph, fight.BossInstance);
            Controller.Attack.GetSaveData(out var weapon, out var bite, out var missiles);
            Assert.True(data.aeshiNero.chargingLaser);
            var saved = JsonUtility.ToJson(data);

            fight.Restore(saved);
            Controller.Attack.GetSaveData(out var restoredWeapon, out var restoredBite, out var restoredMissiles);
            Assert.Equal((weapon, bite, missiles), (restoredWeapon, restoredBite, restoredMissiles));
            Assert.True(Controller.Instance.ChargingLaser);
            Assert.Equal(data.healthPoints, fight.BossInstance.HealthPoints);
        }
    }
}

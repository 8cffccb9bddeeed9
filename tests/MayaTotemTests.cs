/*
 * Tests the Maya totem boss in its own scene. Helpers drive the boss table's Init and TurnEnd and
 * the start post-processor through Scene.Run, then read the boss instance and the delayed hits
 * queued for each weapon. The tests check the strategy cycle (-1 before the start, then 0, 1, 2
 * and back to 0), the jump history over spawn points, the crush and flame on the landing node, and
 * a save and restore. Each test builds its own Scene and disposes it, which detaches the error log
 * listener.
 */
using System.Collections;
using System.Linq;
using Rentetor.MetalSlug.Bosses.MayaTotem;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;
using Xunit;

namespace Bosses.Tests
{
    public class MayaTotemTests
    {
        /// <summary>
        /// The cast expects the scene's boss instance to be a MayaTotemInstance; any other type
        /// throws InvalidCastException.
        /// </summary>
        private static MayaTotemInstance Boss(Scene scene) => (MayaTotemInstance)scene.Fight.BossInstance;

        private static void Init(Scene scene)
            => scene.Run(scene.Data.table.Init(scene.Fight.Ai, scene.Graph, scene.Fight.BossRoom, scene.Fight.BossInstance));

        /// <summary>
        /// Wraps the start post-processor in an iterator so Scene.Run can drive it like the table's
        /// routines; nothing runs until Run iterates it.
        /// </summary>
        private static IEnumerator Start(Scene scene)
        {
            yield return scene.Data.start.PostProcess();
        }

        private static void TurnEnd(Scene scene)
            => scene.Run(scene.Data.table.TurnEnd(scene.Fight.Ai, scene.Graph, scene.Fight.BossInstance));

        /// <summary>
        /// Flattens the target nodes of every delayed hit from the named weapon sheet into strings,
        /// so a test can check with Contains whether a node is warned.
        /// </summary>
        private static string[] Hits(Scene scene, string weapon)
            => scene.Data.delayedHits.Hits.Where(hit => hit.weaponSheet.name == weapon).SelectMany(hit => hit.nodes).Select(n => n.ToString()).ToArray();

        [Fact]
        public void TheTotemSpawnsJumpsCrushesAndComesBackFromItsSave()
        {
            using var scene = new Scene("MayaTotem");
            // Plays six turns and gets back the save text; the asserts match raw JSON fragments,
            // so they depend on the serialized field names and their order.
            var save = scene.Fight.Play(6);

            Assert.Contains("\"state\":0", save);
            Assert.Contains("\"jumpNode\":{\"hasNode\":true,\"coordinates\":{\"x\":1,\"y\":1", save);
            var boss = Boss(scene);
            Assert.Null(boss.CurrentNode);
            Assert.Equal(scene.Node(1, 1), boss.JumpNode);
            Assert.Equal(3, boss.JumpHistory.Count);
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void TheStartSpawnsJumpsAndWarnsOnTheLandingNode()
        {
            using var scene = new Scene("MayaTotem");
            Init(scene);
            scene.Run(Start(scene));

            var boss = Boss(scene);
            Assert.Equal(0, boss.StrategyIndex);
            Assert.Null(boss.CurrentNode);
            Assert.Equal(new[] { scene.Node(4, 3) }, boss.JumpHistory);
            Assert.InRange(scene.Data.enemyParty.AllInstances.Count, 2, 3);
            // Every spawned enemy stands one node from (4, 3), the node the first jump recorded.
            Assert.All(scene.Data.enemyParty.AllInstances, enemy => Assert.Equal(1, enemy.CurrentNode.Distance(scene.Node(4, 3))));
            var landing = boss.JumpNode.ToString();
            // The landing node carries a crush warning but no flame warning.
            Assert.Contains(landing, Hits(scene, "MayaTotemCrushWeapon"));
            Assert.DoesNotContain(landing, Hits(scene, "MayaTotemFlameWeapon"));
        }

        [Fact]
        public void TheCrushDamagesThrowsToFreeTilesThenTheFlameBurns()
        {
            using var scene = new Scene("MayaTotem");
            Init(scene);
            scene.Run(Start(scene));
            var boss = Boss(scene);
            var landing = boss.JumpNode;
            var marco = scene.Unit("Marco");
            // Marco is placed one node above the landing, on the tile the crush will throw him
            // from.
            marco.SetNode(scene.Graph.DistantNeighbour(landing, Rentetor.MetalSlug.Pathfinding.EDirection.UP, 1));
            var thrownFrom = marco.CurrentNode;
            // Tarma stands there too and Eri takes the free tile east of it: the one free tile
            // next to them is for one of the two only.
            Assert.Equal(thrownFrom, scene.Unit("Tarma").CurrentNode);
            scene.Unit("Eri").SetNode(scene.Graph.DistantNeighbour(thrownFrom, Rentetor.MetalSlug.Pathfinding.EDirection.RIGHT, 1));

            TurnEnd(scene);

            Assert.Equal(landing, boss.CurrentNode);
            Assert.Null(boss.JumpNode);
            // Crush 3, then the flame 2 on the tile the unit was thrown to, next to where it stood.
            Assert.Equal(5, marco.HP);
            Assert.NotEqual(thrownFrom, marco.CurrentNode);
            Assert.Equal(1, marco.CurrentNode.Distance(thrownFrom));
            // Exactly one unit, Marco himself, stands on his new tile, so the throw did not stack
            // him onto Eri or Tarma.
            Assert.Single(scene.Data.enemyParty.AllInstances.Concat(scene.Data.playerParty.AllInstances), unit => unit.CurrentNode == marco.CurrentNode);
            // All delayed hits have been consumed by the end of the turn.
            Assert.Empty(scene.Data.delayedHits.Hits);
        }

        [Fact]
        public void TheStrategiesCycleAndADeclinedCrushIsRetried()
        {
            using var scene = new Scene("MayaTotem");
            Init(scene);
            var boss = Boss(scene);
            // Before the start no strategy has run yet.
            Assert.Equal(-1, boss.StrategyIndex);
            scene.Run(Start(scene));
            Assert.Equal(0, boss.StrategyIndex);

            // The post-processor runs its strategy only when it is the next one: not twice in a row.
            var landing = boss.JumpNode;
            scene.Run(Start(scene));
            Assert.Equal(landing, boss.JumpNode);

            // The crush declines while the totem has no landing node or stands on the map, and is
            // tried again next turn.
            boss.JumpNode = null;
            TurnEnd(scene);
            boss.JumpNode = landing;
            boss.SetNode(scene.Node(4, 3));
            TurnEnd(scene);
            Assert.Equal(0, boss.StrategyIndex);
            Assert.Equal(scene.Node(4, 3), boss.CurrentNode);
            boss.SetNode(null);
            TurnEnd(scene);
            // The crush lands only with a landing node set and the totem off the map: the index
            // advances to 1 and the totem stands on the landing.
            Assert.Equal(1, boss.StrategyIndex);
            Assert.Equal(landing, boss.CurrentNode);

            TurnEnd(scene);
            Assert.Equal(2, boss.StrategyIndex);
            Assert.Equal(landing, boss.CurrentNode);
            TurnEnd(scene);
            // After strategy 2 the index wraps to 0 and the totem leaves the map again for a new
            // jump.
            Assert.Equal(0, boss.StrategyIndex);
            Assert.Null(boss.CurrentNode);
        }

        [Fact]
        public void TheJumpAvoidsItsHistoryUntilNoSpawnPointIsLeft()
        {
            using var scene = new Scene("MayaTotem");
            Init(scene);
            var boss = Boss(scene);
            // Three spawn points are already in the history, so the jump can only pick (6, 4).
            boss.JumpHistory.AddRange(new[] { scene.Node(1, 1), scene.Node(6, 1), scene.Node(1, 4) });
            TurnEnd(scene);
            Assert.Equal(scene.Node(6, 4), boss.JumpNode);

            // Every spawn point is in the history: the history starts over from the node it leaves.
            boss.SetNode(scene.Node(6, 4));
            boss.JumpNode = null;
            // Resetting the index to -1 makes the next TurnEnd run strategy 0, the jump.
            boss.StrategyIndex = -1;
            TurnEnd(scene);
            Assert.Equal(new[] { scene.Node(6, 4) }, boss.JumpHistory);
            Assert.NotNull(boss.JumpNode);
            Assert.NotEqual(scene.Node(6, 4), boss.JumpNode);
        }

        [Fact]
        public void ARestoredTotemGoesOnWithItsCycle()
        {
            // Two turn ends from Init take the index from -1 to 1, so strategiesRun - 1 is
            // expected after the restore and strategiesRun % 3, that is 2, after one more turn.
            const int strategiesRun = 2;
            using var scene = new Scene("MayaTotem");
            Init(scene);
            var boss = Boss(scene);
            for (int i = 0; i < strategiesRun; i++)
            {
                TurnEnd(scene);
            }
            // Nodes are kept as strings so they can be compared with the restored boss's nodes.
            var node = boss.CurrentNode?.ToString();
            var landing = boss.JumpNode?.ToString();
            var history = boss.JumpHistory.Select(n => n.ToString()).ToArray();
            Assert.NotEmpty(history);
            var save = JsonUtility.ToJson(scene.Data.table.Save(scene.Graph, boss));

            scene.Fight.Restore(save);
            // The boss is fetched again after the restore rather than reusing the old reference.
            boss = Boss(scene);

            Assert.Equal(strategiesRun - 1, boss.StrategyIndex);
            Assert.Equal(node, boss.CurrentNode?.ToString());
            Assert.Equal(landing, boss.JumpNode?.ToString());
            Assert.Equal(history, boss.JumpHistory.Select(n => n.ToString()));
            TurnEnd(scene);
            Assert.Equal(strategiesRun % 3, boss.StrategyIndex);
            Assert.Empty(scene.Errors);
        }
    }
}

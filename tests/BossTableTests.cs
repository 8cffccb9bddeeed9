/*
 * Tests the boss table, which routes each fight step (Init, Turn0, TurnStart, TurnEnd, Save,
 * Restore) to the controller that matches the boss sheet. The Truck scene shows steps reaching its
 * controller, a sheet with no entry shows each step logging an error and doing nothing, and IsBoss
 * plus the start flow show which units and maps count as a boss.
 */
using System.Collections.Generic;
using Rentetor.MetalSlug.Bosses;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;
using Xunit;

namespace Bosses.Tests
{
    public class BossTableTests
    {
        [Fact]
        public void EachStepGoesToTheControllerOfTheBossSheet()
        {
            using var scene = new Scene("Truck");
            var fight = scene.Fight;
            // Init runs before the other steps, which act on the state it sets up.
            scene.Run(scene.Data.table.Init(fight.Ai, scene.Graph, fight.BossRoom, fight.BossInstance));
            // The truck drives on its turn start; the restore then puts it on the node of the data.
            scene.Run(scene.Data.table.TurnStart(fight.Ai, scene.Graph, fight.BossInstance));
            Assert.Equal("(4, 1)", fight.BossInstance.CurrentNode.ToString());

            var data = scene.Data.table.Save(scene.Graph, fight.BossInstance);
            Assert.Equal(new Vector3Int(4, 1, 0), data.position.coordinates);
            // The saved position is replaced by (2, 1). Restore must move the boss there, away
            // from where the turn start put it.
            data.position = new NullableNode(scene.Node(2, 1));
            scene.Run(scene.Data.table.Restore(fight.Ai, scene.Graph, fight.BossInstance, data));
            Assert.Equal("(2, 1)", fight.BossInstance.CurrentNode.ToString());
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void ASheetWithNoEntryLogsAnErrorAndRunsNothing()
        {
            using var scene = new Scene("Truck");
            var fight = scene.Fight;
            var table = scene.Data.table;
            var start = fight.BossInstance.CurrentNode;
            // Re-inits the boss with a sheet that has no controller in the table.
            scene.Run(fight.BossInstance.Init(Resources.Load<BossSheet>("NoEntryBoss"), scene.Graph, start));

            scene.Run(table.Init(fight.Ai, scene.Graph, fight.BossRoom, fight.BossInstance));
            scene.Run(table.Turn0(fight.BossInstance));
            scene.Run(table.TurnStart(fight.Ai, scene.Graph, fight.BossInstance));
            scene.Run(table.TurnEnd(fight.Ai, scene.Graph, fight.BossInstance));
            var data = table.Save(scene.Graph, fight.BossInstance);

            // Five calls (Init, Turn0, TurnStart, TurnEnd and Save) each log one "found no
            // controller" error. Nothing is queued, the boss does not move, and Save returns a
            // default BossData.
            Assert.Equal(5, scene.Errors.Count);
            Assert.All(scene.Errors, error => Assert.Contains("found no controller", error));
            Assert.Empty(scene.Data.delayedHits.Hits);
            Assert.Same(start, fight.BossInstance.CurrentNode);
            Assert.Equal(default(BossData), data);
        }

        [Fact]
        public void OnlyUnitsOfABossProxySheetAreTheBoss()
        {
            using var scene = new Scene("AbulAbbas");
            scene.Start();
            var table = (BossTable)scene.Data.table;
            var enemy = scene.SpawnEnemy(5, 2);

            // A null unit, a player and an ordinary spawned enemy are not the boss. Only the
            // AbulAbbas unit is.
            Assert.False(table.IsBoss(null));
            Assert.False(table.IsBoss(scene.Unit("Marco")));
            Assert.False(table.IsBoss(enemy));
            Assert.True(table.IsBoss(scene.Data.enemyParty.AllInstances.Find(unit => unit.name == "AbulAbbasUnit")));
        }

        [Fact]
        public void TheFlowPreparesAndOpensTheFightOnlyWhenTheMapHasABoss()
        {
            using var scene = new Scene("Truck");
            var fight = scene.Fight;
            scene.Run(scene.Data.table.Init(fight.Ai, scene.Graph, fight.BossRoom, fight.BossInstance));

            // With no boss on the graph, the start post-process queues no hit. With the boss set
            // back, it queues exactly one.
            scene.Graph.Boss = null;
            fight.Step("no boss", scene.Data.start.PostProcess().Wait());
            Assert.Empty(scene.Data.delayedHits.Hits);

            scene.Graph.Boss = fight.BossInstance;
            fight.Step("boss", scene.Data.start.PostProcess().Wait());
            Assert.Single(scene.Data.delayedHits.Hits);
            Assert.Empty(scene.Errors);
        }

    }
}

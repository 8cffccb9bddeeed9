using System.Collections.Generic;
using System.Linq;
using Rentetor.MetalSlug.Bosses.Paqar;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Props;
using UnityEngine;
using Xunit;

namespace Bosses.Tests
{
    public class PaqarTests
    {
        private static PaqarController Controller => Resources.Load<PaqarController>("PaqarController");

        private static string[] Totems(Scene scene, string tile)
        {
            using (scene.Graph.PoolPropModules<Prop>(out var props))
            {
                return props.Where(prop => prop.Tile.name == tile).Select(prop => prop.Origin.ToString()).OrderBy(node => node).ToArray();
            }
        }

        private static string[] Pivots(Scene scene, string weapon)
            => scene.Data.delayedHits.Hits.Where(hit => hit.weaponSheet.name == weapon).Select(hit => hit.pivot.ToString()).OrderBy(node => node).ToArray();

        [Fact]
        public void SixTurnsCrushThunderSpawnSwapCaninesAndPhoenixes()
        {
            using var scene = new Scene("Paqar");
            var save = scene.Fight.Play(6);

            // Two initial canines and one spawned: phoenixes after the third swap, on the same nodes.
            Assert.Contains("\"paqar\":{\"turnOffset\":0,\"currentTotemTypeIsCanine\":false,\"spawnedTotems\":[{\"nodes\":[{\"x\":9,\"y\":0,\"z\":0}]", save);
            Assert.Equal(new[] { "(0, 7)", "(4, 3)", "(9, 0)" }, Totems(scene, "PaqarPhoenixTile"));
            Assert.Empty(Totems(scene, "PaqarCanineTile"));
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void StartSpawnsTheFirstTotemsAndWarnsOfTheCrushAndTheCanines()
        {
            using var scene = new Scene("Paqar");
            scene.Start();

            Assert.Equal(new[] { "(0, 7)", "(9, 0)" }, Totems(scene, "PaqarCanineTile"));
            // Turn 0 is even: the crush (the only reachable spawn whose blow spares the soldier), one
            // totem spawn up to the cap of three, and one canine mark per canine.
            Assert.Equal(new[] { "(2, 2)" }, Pivots(scene, "PaqarCrush"));
            Assert.Equal(new[] { "(4, 3)" }, Pivots(scene, "PaqarTotemSpawn"));
            Assert.Equal(2, Pivots(scene, "PaqarCanineBite").Length);
            Assert.Equal(2, scene.Data.playerParty.AllInstances.Count(unit => unit.HasStatus(Resources.Load<Status>("PaqarCanineMark"))));
            Assert.Empty(Pivots(scene, "PaqarThunder"));
        }

        [Fact]
        public void CrushKillsWhatStandsUnderTheLandingAndCaninesBite()
        {
            using var scene = new Scene("Paqar");
            scene.Start();
            var tarma = scene.Unit("Tarma");
            var marked = scene.Data.playerParty.AllInstances.Where(unit => unit.HasStatus(Resources.Load<Status>("PaqarCanineMark"))).ToList();

            scene.Data.flow.Turns = 1;
            scene.Run(scene.Data.table.TurnStart(scene.Fight.Ai, scene.Graph, scene.Fight.BossInstance));

            Assert.Equal(scene.Node(2, 2), scene.Fight.BossInstance.CurrentNode);
            Assert.False(tarma.Alive);
            // The body is moved off the boss's footprint.
            using (var footprint = scene.Fight.BossInstance.GetNodes(scene.Graph))
            {
                Assert.DoesNotContain(tarma.CurrentNode, footprint);
            }
            Assert.All(marked.Where(unit => unit.Alive), unit => Assert.Equal(unit.MaxHP - 1, unit.HP));
            Assert.All(scene.Data.playerParty.AllInstances, unit => Assert.False(unit.HasStatus(Resources.Load<Status>("PaqarCanineMark"))));
        }

        [Fact]
        public void CrushAndThunderAlternateWithTheTurnOffset()
        {
            using var scene = new Scene("Paqar");
            scene.Start();
            Assert.Single(Pivots(scene, "PaqarCrush"));

            // A forced turn lands the crush and raises the offset: turn 0 of the flow now prepares
            // as turn 1, the thunder, and turn 1 as turn 2, the crush again.
            scene.Run(Controller.ForceTurn());
            Assert.Equal(1, Controller.Turn);
            scene.Run(scene.Data.table.TurnEnd(scene.Fight.Ai, scene.Graph, scene.Fight.BossInstance));
            Assert.Empty(Pivots(scene, "PaqarCrush"));
            Assert.Equal(2, Pivots(scene, "PaqarThunder").Length);

            scene.Data.flow.Turns = 1;
            scene.Run(scene.Data.table.TurnEnd(scene.Fight.Ai, scene.Graph, scene.Fight.BossInstance));
            Assert.Single(Pivots(scene, "PaqarCrush"));
            Assert.Empty(Pivots(scene, "PaqarThunder"));
        }

        [Fact]
        public void ThunderSkipsAStrikeLeftWithTooFewNodesAndSparesEnemies()
        {
            using var scene = new Scene("Paqar");
            scene.Fight.Step("init", scene.Data.table.Init(scene.Fight.Ai, scene.Graph, scene.Fight.BossRoom, scene.Fight.BossInstance));
            // Around the boss at (7, 5) the strikes fall on (8, 7), (8, 3) and (6, 4); two enemies
            // leave (8, 7) two nodes, no more than the minimum, so it ranks last of the three.
            scene.SpawnEnemy(9, 7);
            scene.SpawnEnemy(7, 7);
            var enemy = scene.SpawnEnemy(6, 3);

            scene.Run(Controller.Attack.ThunderPrepare());

            Assert.Equal(new[] { "(6, 4)", "(8, 3)" }, Pivots(scene, "PaqarThunder"));
            Assert.All(scene.Data.delayedHits.Hits, hit => Assert.DoesNotContain(enemy.CurrentNode, hit.nodes));

            var hp = scene.Unit("Marco").HP;
            scene.Unit("Marco").SetNode(scene.Node(8, 2));
            scene.Run(Controller.Attack.ThunderPerform());
            Assert.Equal(hp - 2, scene.Unit("Marco").HP);
            Assert.Equal(enemy.MaxHP, enemy.HP);
            Assert.Empty(scene.Data.delayedHits.Hits);
        }

        [Fact]
        public void TotemsSpawnUpToTheirCapAndKillWhatStandsThere()
        {
            using var scene = new Scene("Paqar");
            scene.Start();
            var marco = scene.Unit("Marco");
            marco.SetNode(scene.Node(4, 3));

            scene.Run(Controller.Totems.SpawnPerform());

            Assert.False(marco.Alive);
            Assert.NotEqual(scene.Node(4, 3), marco.CurrentNode);
            Assert.Equal(new[] { "(0, 7)", "(4, 3)", "(9, 0)" }, Totems(scene, "PaqarCanineTile"));
            Assert.False(scene.Graph.IsNodeFree(scene.Node(4, 3)));

            // Three stand: the cap is reached and no spawn is announced.
            scene.Run(Controller.Totems.SpawnPrepare());
            Assert.Empty(Pivots(scene, "PaqarTotemSpawn"));
        }

        [Fact]
        public void SwapTurnsEveryTotemIntoTheOtherTypeOnItsNode()
        {
            using var scene = new Scene("Paqar");
            scene.Start();

            scene.Run(Controller.Totems.Swap());
            Assert.Empty(Totems(scene, "PaqarCanineTile"));
            Assert.Equal(new[] { "(0, 7)", "(9, 0)" }, Totems(scene, "PaqarPhoenixTile"));
            Assert.False(scene.Graph.IsNodeFree(scene.Node(9, 0)));

            // Swapped back, each node holds one canine again, not the old one beside a new one.
            scene.Run(Controller.Totems.Swap());
            Assert.Equal(new[] { "(0, 7)", "(9, 0)" }, Totems(scene, "PaqarCanineTile"));
            Assert.Empty(Totems(scene, "PaqarPhoenixTile"));
        }

        [Fact]
        public void PhoenixesActOnTheDamagedEnemyFirst()
        {
            using var scene = new Scene("Paqar");
            scene.Start();
            scene.Run(Controller.Totems.Swap());
            var enemies = new List<CharacterInstance> { scene.Data.enemyParty.AllInstances[0] };
            for (int x = 5; x <= 8; x++)
            {
                enemies.Add(scene.SpawnEnemy(x, 6));
            }

            // Two phoenixes, five enemies: whichever one is hurt is always among those healed,
            // and a heal takes no one past max HP.
            foreach (var hurt in enemies)
            {
                hurt.TakeDamage(1);
                scene.Run(Controller.Totems.PhoenixPrepare());
                Assert.All(enemies, unit => Assert.Equal(unit.MaxHP, unit.HP));
            }

            // A dead enemy is out of the fight: the two heals always go to the two hurt living ones.
            enemies[0].TakeDamage(enemies[0].MaxHP);
            for (int i = 0; i < 5; i++)
            {
                enemies[1].TakeDamage(1);
                enemies[2].TakeDamage(1);
                scene.Run(Controller.Totems.PhoenixPrepare());
                Assert.All(enemies.Skip(1), unit => Assert.Equal(unit.MaxHP, unit.HP));
            }
        }

        [Fact]
        public void SaveThenRestoreBringsTheTotemsBack()
        {
            using var scene = new Scene("Paqar");
            var fight = scene.Fight;
            scene.Start();
            fight.PlayTurn(1);
            fight.PlayTurn(2);
            var saved = JsonUtility.ToJson(scene.Data.table.Save(scene.Graph, fight.BossInstance));

            fight.Restore(saved);

            Assert.Equal(new[] { "(0, 7)", "(4, 3)", "(9, 0)" }, Totems(scene, "PaqarPhoenixTile"));
            Assert.False(scene.Graph.IsNodeFree(scene.Node(4, 3)));
            // Restored totems are not recorded twice: a new save holds the same three.
            Assert.Equal(saved, JsonUtility.ToJson(scene.Data.table.Save(scene.Graph, fight.BossInstance)));
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void AdminPanelCrushesOnAChosenTargetAndForcesATurn()
        {
            using var scene = new Scene("Paqar");
            scene.Start();

            scene.Fight.Admin("1");
            Assert.Equal(new[] { "(2, 5)" }, Pivots(scene, "PaqarCrush"));
            scene.Fight.Admin("Force Turn");
            Assert.Equal(scene.Node(2, 5), scene.Fight.BossInstance.CurrentNode);
            Assert.Equal(1, Controller.Turn);

            // The forced turn 0 swapped the canines; the spawn announced again lands a phoenix.
            scene.Fight.Admin("Spawn/Perform");
            Assert.Equal(new[] { "(0, 7)", "(4, 3)", "(9, 0)" }, Totems(scene, "PaqarPhoenixTile"));
            Assert.Empty(scene.Errors);
        }
    }
}

/*
 * Tests the boss toolkit, namely the boss context and BossAttackHelper, using the truck's context
 * on the Truck scene. Context gets the context from the provider, typed for the truck instance and
 * controller. Weapon builds a WeaponSheet by overwriting its serialized fields from inline JSON,
 * so each test sets damage or area itself. The tests cover delayed hits per weapon, status marks
 * on players, the search for non-overlapping hits, damage modifiers, an area override, enemy
 * spawns and hit scores.
 */
using System.Collections.Generic;
using System.Linq;
using Rentetor.MetalSlug.Bosses;
using Rentetor.MetalSlug.Bosses.Truck;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.Weapons;
using UnityEngine;
using Xunit;

namespace Bosses.Tests
{
    /// <summary>
    /// The boss context and attack helper, through the truck's context on the truck's scene.
    /// </summary>
    public class BossToolkitTests
    {
        private static TruckController.TruckContext Context(Scene scene)
        {
            var controller = Resources.Load<TruckController>("TruckController");
            var provider = Resources.Load<BossContextProvider>("BossContextProvider");
            // The generic arguments pick the truck's context, instance, controller and data types.
            // The third argument is passed as null.
            return provider.GetContext<TruckController.TruckContext, TruckInstance, TruckController, BossData>(
                (TruckInstance)scene.Fight.BossInstance, controller, null);
        }

        private static WeaponSheet Weapon(string json)
        {
            var weapon = ScriptableObject.CreateInstance<WeaponSheet>();
            JsonUtility.FromJsonOverwrite(json, weapon);
            return weapon;
        }

        [Fact]
        public void DelayedHitsAreAnnouncedPerformedAndClearedPerWeapon()
        {
            using var scene = new Scene("Truck");
            var context = Context(scene);
            // Mortar deals 4 and shell deals 1.
            var mortar = Weapon("{\"_characteristics\":[{\"characteristic\":\"Damage\",\"value\":4}]}");
            var shell = Weapon("{\"_characteristics\":[{\"characteristic\":\"Damage\",\"value\":1}]}");
            scene.Run(context.AnnounceDelayedHit(mortar, scene.Node(3, 1)));
            scene.Run(context.AnnounceDelayedHit(shell, scene.Node(2, 0)));
            Assert.True(context.HasDelayedHits(mortar));
            Assert.True(context.TryGetFirstHitPivot(shell, out var pivot));
            Assert.Equal("(2, 0)", pivot.ToString());

            // Performing the mortar fires only the mortar's queued hits. Marco goes from 10 to 6,
            // and the shell's hit stays queued until it is cleared without firing.
            scene.Run(context.PerformDelayedHits(mortar, Vector2Int.zero, ScriptableObject.CreateInstance<FxSortHandle>()));
            Assert.Equal(6, scene.Unit("Marco").HP);
            Assert.Equal(8, scene.Unit("Eri").HP);
            Assert.False(context.HasDelayedHits(mortar));
            Assert.True(context.HasDelayedHits(shell));

            context.ClearDelayedHits(shell);
            Assert.Empty(scene.Data.delayedHits.Hits);
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void StatusHitsMarkDifferentLivingPlayersAndClearingTakesTheMarkOff()
        {
            using var scene = new Scene("Truck");
            var context = Context(scene);
            var mark = ScriptableObject.CreateInstance<Status>();
            // Eri is dead before the hits are drawn, so a request for 5 gives only 2, each on a
            // different living player and each marked with the status.
            scene.Unit("Eri").KillImmediate(false);

            using (context.GetStatusHits(Weapon("{}"), mark, 5, out var hits))
            {
                Assert.Equal(2, hits.Count);
                Assert.Equal(2, hits.Select(hit => hit.Target).Distinct().Count());
                Assert.DoesNotContain(hits, hit => hit.Target.name == "Eri");
                Assert.All(hits, hit => Assert.True(hit.Target.HasStatus(mark)));
                scene.Run(context.AnnounceDelayedHits(hits));
                // Clearing by weapon and mark removes both the queued hits and the marks on the
                // players.
                context.ClearDelayedHits(hits[0].weaponSheet, mark);
            }
            Assert.Empty(scene.Data.delayedHits.Hits);
            Assert.DoesNotContain(scene.Data.playerParty.AllInstances, unit => unit.HasStatus(mark));
        }

        [Fact]
        public void TheHitSearchTakesNoOverlapAndAvoidsEnemiesByTheirWeight()
        {
            using var scene = new Scene("Truck");
            var context = Context(scene);
            scene.SpawnEnemy(5, 2);
            // A weapon whose area is three cells in a row along x. The zone is the first revealed
            // room's nodes.
            var line = Weapon("{\"_aoe\":{\"_cells\":[{\"x\":0,\"y\":0},{\"x\":1,\"y\":0},{\"x\":2,\"y\":0}]}}");
            var zone = scene.Graph.RevealedRoomsContext.RevealedRooms[0].Nodes;

            var hits = new List<DelayedHit>();
            // Asks for 4 line hits inside the zone. They must not overlap, must avoid the enemy on
            // (5, 2), and must stay in the zone.
            scene.Run(BossAttackHelper.FillHits(context, line, 4, zone, hits));
            Assert.Equal(4, hits.Count);
            var covered = hits.SelectMany(hit => hit.nodes).ToList();
            Assert.Equal(covered.Count, covered.Distinct().Count());
            Assert.DoesNotContain(scene.Node(5, 2), covered);
            Assert.All(hits, hit => Assert.All(hit.nodes, node => Assert.Contains(node, zone)));

            // One tile to hit and an enemy on one of the two: the default weights never take it,
            // weights that ignore enemies do.
            var single = Weapon("{}");
            var pivots = new List<Node> { scene.Node(5, 2), scene.Node(6, 2) };
            hits.Clear();
            scene.Run(BossAttackHelper.FillHits(context, single, 2, pivots, hits));
            Assert.Equal("(6, 2)", hits.Single().pivot.ToString());
            hits.Clear();
            // Weights of 0 and 0 with true make the enemy cost nothing, so both pivots are taken.
            scene.Run(BossAttackHelper.FillHits(context, single, 2, new SMalusWeights(0, 0), true, pivots, hits));
            Assert.Equal(2, hits.Count);
        }

        [Fact]
        public void AnAttackAddsItsUsersModifiersToTheDamageAndASetOverrideIsItsAreaEvenEmpty()
        {
            using var scene = new Scene("Truck");
            var context = Context(scene);
            var marco = scene.Unit("Marco");
            var gun = Weapon("{\"_characteristics\":[{\"characteristic\":\"Damage\",\"value\":1}]}");
            var bonus = new Modifiers();
            JsonUtility.FromJsonOverwrite("{\"values\":[{\"characteristic\":\"Damage\",\"value\":2}]}", bonus);
            // The gun's dummy user gets +2 damage, so the attack deals 1 + 2 = 3 and Marco goes
            // from 10 to 7.
            context.GetDummy(gun).AddModifiers(bonus, true);
            scene.Run(context.PerformAttack(gun, marco.CurrentNode));
            Assert.Equal(10 - 3, marco.HP);

            var runOver = Resources.Load<WeaponSheet>("RunOver");
            var aoe = Resources.Load<NodeListValue>("RunOverAoe");
            // Synchronizing RunOverAoe to an empty list sets it as the area, and the attack covers
            // no node. Once it is cleared, the area falls back to the target node.
            aoe.GetValue.Synchronize(new List<Node>());
            using (var attack = context.GetAttack(runOver, marco.CurrentNode))
            {
                Assert.Empty(attack.AoeContext.Nodes);
            }
            aoe.GetValue.Clear();
            using (var attack = context.GetAttack(runOver, marco.CurrentNode))
            {
                Assert.Equal(new[] { marco.CurrentNode }, attack.AoeContext.Nodes);
            }
        }

        [Fact]
        public void ASpawnOnATakenNodeMakesNoUnitAnAssistIsKeptAndNoDirectionHasNoNeighbour()
        {
            using var scene = new Scene("Truck");
            var enemies = scene.Data.enemyParty.AllInstances;
            var sheet = scene.SpawnEnemy(5, 2).EnemySheet;
            var count = enemies.Count;
            // Spawning onto (5, 2), which an enemy holds, adds no unit.
            scene.Run(scene.Data.factory.SpawnEnemy(scene.Graph, sheet, scene.Node(5, 2), EDirection.LEFT, true));
            Assert.Equal(count, enemies.Count);

            // The last argument true spawns an assist. The previous enemy is not an assist and the
            // new one is.
            scene.Run(scene.Data.factory.SpawnEnemy(scene.Graph, sheet, scene.Node(6, 2), EDirection.LEFT, true));
            Assert.Equal(new[] { false, true }, enemies.Skip(count - 1).Select(scene.Data.enemyParty.IsAssist));
            // Direction None gives no neighbour.
            Assert.Null(scene.Graph.DistantNeighbour(scene.Node(5, 2), EDirection.None, 1));

            // A player's body keeps its node; a dead enemy's body is out of the fight and keeps none.
            var marco = scene.Unit("Marco");
            marco.TakeDamage(marco.MaxHP);
            enemies[^1].TakeDamage(enemies[^1].MaxHP);
            // Of these two spawns, only the one on (6, 2) over the dead enemy succeeds, giving
            // count + 2 in all. Marco's body still holds his node.
            scene.Run(scene.Data.factory.SpawnEnemy(scene.Graph, sheet, marco.CurrentNode, EDirection.LEFT));
            scene.Run(scene.Data.factory.SpawnEnemy(scene.Graph, sheet, scene.Node(6, 2), EDirection.LEFT));
            Assert.Equal(count + 2, enemies.Count);
            Assert.Equal(scene.Node(6, 2), enemies[^1].CurrentNode);
        }

        [Fact]
        public void ScoresCountTheNodesLeftLessTheMaluses()
        {
            using var scene = new Scene("Truck");
            var context = Context(scene);
            scene.SpawnEnemy(5, 2);

            var hit = new List<Node> { scene.Node(4, 2), scene.Node(5, 2), scene.Node(9, 2) };
            var zone = scene.Graph.RevealedRoomsContext.RevealedRooms[0].Nodes;
            // The node (9, 2) lies outside the zone and is trimmed, which leaves 2. The enemy on
            // (5, 2) costs 3 under the default weights, so the score is 2 - 3 = -1.
            Assert.Equal(2 - 3, BossAttackHelper.GetScore(context, hit, zone));
            // Scoring against a zone trims the nodes outside it from the caller's list.
            Assert.Equal(2, hit.Count);
            // With an enemy weight of 5, the same 2 nodes score 2 - 5 = -3.
            Assert.Equal(2 - 5, BossAttackHelper.GetScore(context, hit, new SMalusWeights(5, 0)));
        }
    }
}

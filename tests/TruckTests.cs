/*
 * Tests a three-turn fight against the "Truck" boss, each built on its own disposable Scene. One
 * test plays three turns and checks the fight reloaded from the returned save. Another steps init,
 * start and each turn by hand, and follows the line of delayed hits as it moves ahead of the
 * truck. The last makes the truck longer so the landing node falls off the map.
 */
using System.Linq;
using Xunit;

namespace Bosses.Tests
{
    public class TruckTests
    {
        [Fact]
        public void TheTruckRunsOverTheLineAheadAndRevealsTheExit()
        {
            using var scene = new Scene("Truck");
            var fight = scene.Fight;
            // Play returns the save text. The later checks search it for the stored health and x
            // coordinate.
            var save = fight.Play(3);

            // Play ends on a fresh load restored from the save: the truck is back where it stopped.
            Assert.Equal("(10, 1)", fight.BossInstance.CurrentNode.ToString());
            // Health was 38 after turn 1 (see the second test) and is 36 after turn 3.
            Assert.Contains("\"healthPoints\":36", save);
            Assert.Contains("\"x\":10", save);
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void EachTurnHitsAndThrowsBackTheUnitsOnTheLine()
        {
            using var scene = new Scene("Truck");
            var fight = scene.Fight;
            // Init runs before Turn0. Turn0 then queues the single delayed hit on the three nodes
            // ahead.
            fight.Step("init", scene.Data.table.Init(fight.Ai, scene.Graph, fight.BossRoom, fight.BossInstance));
            fight.Step("start", scene.Data.table.Turn0(fight.BossInstance));
            // Single also checks that exactly one delayed hit is queued.
            Assert.Equal(new[] { "(2, 1)", "(3, 1)", "(4, 1)" }, scene.Data.delayedHits.Hits.Single().nodes.Select(n => n.ToString()));

            fight.PlayTurn(1);
            var marco = scene.Unit("Marco");
            Assert.Equal(6, marco.HP);
            // Marco stood on (3, 1), as the third test notes, so this hit throws him two nodes
            // back.
            Assert.Equal("(1, 1)", marco.CurrentNode.ToString());
            Assert.Equal(8, scene.Unit("Eri").HP);
            Assert.Equal("(4, 1)", fight.BossInstance.CurrentNode.ToString());
            Assert.Equal(38, fight.BossInstance.HealthPoints);
            // After the truck reaches (4, 1), the hit line moves on to the next three nodes.
            Assert.Equal(new[] { "(5, 1)", "(6, 1)", "(7, 1)" }, scene.Data.delayedHits.Hits.Single().nodes.Select(n => n.ToString()));

            fight.PlayTurn(2);
            // A second room is revealed on turn 2; this is the exit the first test's name refers
            // to.
            Assert.Equal(2, scene.Graph.RevealedRoomsContext.RevealedRooms.Count);
            fight.PlayTurn(3);
            var tarma = scene.Unit("Tarma");
            Assert.Equal(8, tarma.HP);
            Assert.Equal("(7, 1)", tarma.CurrentNode.ToString());
        }

        [Fact]
        public void AUnitWithNoLandingNodeBehindTheTruckIsHitButNotThrown()
        {
            using var scene = new Scene("Truck");
            var boss = scene.Fight.BossInstance;
            scene.Start();
            // A truck four long: Marco, run over on (3, 1), would land on (-1, 1), past the map's edge.
            boss.Sheet.GetPatron().Size = new UnityEngine.Vector2Int(1, 4);

            // Only TurnStart runs here, not a whole turn.
            scene.Run(scene.Data.table.TurnStart(scene.Fight.Ai, scene.Graph, boss));
            var marco = scene.Unit("Marco");
            Assert.Equal(6, marco.HP);
            // With no landing node Marco stays put, but he takes the same damage as a thrown unit.
            Assert.Equal("(3, 1)", marco.CurrentNode.ToString());
            Assert.Empty(scene.Errors);
        }
    }
}

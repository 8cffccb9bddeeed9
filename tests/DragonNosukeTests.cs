/*
 * Xunit tests drive the DragonNosuke boss through a Scene harness and check its attack warnings,
 * its room fall, its save and restore, its admin panel and its animation fallback. Each test
 * builds its own Scene and starts it, then either plays scripted turns through the scene's Fight
 * or calls the boss controller, fetched from Resources, directly. Results are read back from the
 * scene data: the delayed hits that stand for warned attacks, the revealed rooms, the state of the
 * units and the boss save. The Warned and Picks helpers turn those hits and the controller's
 * chosen pair into weapon names for the assertions to compare.
 */
using System.Collections.Generic;
using System.Linq;
using Rentetor.MetalSlug.Bosses.DragonNosuke;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;
using Xunit;

namespace Bosses.Tests
{
    public class DragonNosukeTests
    {
        /// <summary>
        /// Fetched through Resources.Load on each access rather than kept in a field, so every call
        /// reaches whatever asset that path loads.
        /// </summary>
        private static DragonNosukeController Controller => Resources.Load<DragonNosukeController>("DragonNosukeController");

        /// <summary>
        /// Weapon sheet names of the pending delayed hits, with duplicates dropped so that a
        /// multi-tile attack counts once. Distinct keeps the order in which each name first
        /// appears, which is why the turn-2 check can compare an ordered pair.
        /// </summary>
        private static string[] Warned(Scene scene) => scene.Data.delayedHits.Hits.Select(hit => hit.weaponSheet.name).Distinct().ToArray();

        /// <summary>
        /// Returns the controller's current pair in order. In the cycle test, the first is warned
        /// on the turn it is picked and the second on the following turn.
        /// </summary>
        private static string[] Picks(Scene scene)
        {
            Controller.GetAttacks(out var attack1, out var attack2);
            return new[] { attack1, attack2 };
        }

        [Fact]
        public void TheThreeTurnCycleWarnsAttackOneThenTwoThenTheCrushWithTheRoomFall()
        {
            // The using declaration disposes the scene when the test method returns.
            using var scene = new Scene("DragonNosuke");
            var fight = scene.Fight;
            scene.Start();
            // Turned west at Init, the boss stands east and south of its node.
            using (var nodes = fight.BossInstance.GetNodes(scene.Graph))
            {
                // Assert.Equal compares sequences element by element, so GetNodes must yield the
                // cells in exactly this order, not only this set.
                Assert.Equal(new[] { new Vector2Int(7, 6), new Vector2Int(7, 5), new Vector2Int(8, 6), new Vector2Int(8, 5) }, nodes.Select(node => node.Cell));
            }
            // The pair is read after Start, so Start has already chosen the attacks and warned the
            // first one.
            var picks = Picks(scene);
            Assert.Equal(new[] { picks[0] }, Warned(scene));
            fight.PlayTurn(1);
            // After turn 1, only the second pick is pending, so the first pick's warning no longer
            // remains in the delayed hits.
            Assert.Equal(new[] { picks[1] }, Warned(scene));
            fight.PlayTurn(2);
            // Turn 2 queues the crush and the room fall together. Their order here is the order in
            // which each weapon's first hit was queued.
            Assert.Equal(new[] { "DragonNosukeCrush", "DragonNosukeFall" }, Warned(scene));
            // Both rooms are still revealed while the fall is only warned. After turn 3, room 2
            // alone remains.
            Assert.Equal(2, scene.Graph.RevealedRoomsContext.RevealedRooms.Count);
            fight.PlayTurn(3);
            // The crush and the fall are dealt, the drones come, and the next pair is picked and
            // its first attack warned.
            Assert.Equal(new[] { "DragonNosukeRoom2" }, scene.Graph.RevealedRoomsContext.RevealedRooms.Select(room => room.Id));
            Assert.Contains(scene.Data.enemyParty.AllInstances, unit => unit.name == "DragonNosukeDroneSheet");
            // Picks is read again because turn 3 chose a new pair.
            Assert.Equal(new[] { Picks(scene)[0] }, Warned(scene));
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void TheTwoPickedAttacksDifferAndNeverAreTheCrush()
        {
            using var scene = new Scene("DragonNosuke");
            scene.Start();
            // Gathers every name seen over 20 re-picks. The final check needs all three non-crush
            // attacks to appear, so it relies on 20 random draws being enough to cover them.
            var seen = new HashSet<string>();
            for (int i = 0; i < 20; i++)
            {
                Controller.PickAttacks();
                var picks = Picks(scene);
                Assert.NotEqual(picks[0], picks[1]);
                seen.UnionWith(picks);
            }
            Assert.Equal(new[] { "DragonNosukeFlamethrower", "DragonNosukeGatlingCloche", "DragonNosukeGatlingWalk" }, seen.OrderBy(name => name));
        }

        [Fact]
        public void TheRoomFallWarnsRaisedTilesWithNowhereToLandAndEnemiesThenDropsTheOthers()
        {
            using var scene = new Scene("DragonNosuke");
            scene.Start();
            // The drone is spawned at (1, 1) before the fall is prepared, so it is not counted
            // among room 2's arrivals.
            var drone = scene.SpawnEnemy(1, 1);
            var marco = scene.Unit("Marco");
            var tarma = scene.Unit("Tarma");
            scene.Run(Controller.RoomFall.Prepare());
            // Room 2 comes with its soldier, held in reserve; the drone already there is not.
            var soldier = scene.Data.enemyParty.AllInstances.Single(unit => unit.name == "DragonNosukeSoldier");
            var reserve = Resources.Load<Status>("DragonNosukeReserve");
            Assert.True(soldier.HasStatus(reserve));
            Assert.False(drone.HasStatus(reserve));
            // Room 1's column 3 is raised over room 2's ground (nowhere to land); columns 4 and 5
            // land on room 2's raised tiles; the drone's tile is warned whatever its height.
            var warned = scene.Data.delayedHits.Hits.Where(hit => hit.weaponSheet.name == "DragonNosukeFall").Select(hit => hit.pivot.Cell).ToList();
            // 14 = the 13 tiles of column 3 (y from 0 to 12) plus the drone's tile at (1, 1).
            Assert.Equal(14, warned.Count);
            Assert.All(Enumerable.Range(0, 13), y => Assert.Contains(new Vector2Int(3, y), warned));
            Assert.Contains(new Vector2Int(1, 1), warned);
            var room2 = scene.Graph.RevealedRoomsContext.RevealedRooms[1];
            Assert.Contains(soldier.CurrentNode, room2.Nodes);

            // Performing the crush also resolves the fall prepared above. Afterwards only room 2
            // is revealed, and both Marco and the boss stand on its nodes.
            scene.Run(Controller.Attack.CrushPerform());
            Assert.False(tarma.Alive);
            Assert.False(drone.Alive);
            Assert.True(marco.Alive);
            Assert.Contains(marco.CurrentNode, room2.Nodes);
            Assert.Equal(new Vector2Int(2, 6), marco.CurrentNode.Cell);
            Assert.Contains(scene.Fight.BossInstance.CurrentNode, room2.Nodes);
            Assert.Equal(new[] { room2 }, scene.Graph.RevealedRoomsContext.RevealedRooms);
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void TheCrushDealsItsDamageOnItsWarnedTiles()
        {
            using var scene = new Scene("DragonNosuke");
            scene.Start();
            scene.Run(Controller.Attack.CrushPrepare());
            var crush = scene.Data.delayedHits.Hits.Single(hit => hit.weaponSheet.name == "DragonNosukeCrush");
            var falls = scene.Data.delayedHits.Hits.Where(hit => hit.weaponSheet.name == "DragonNosukeFall").Select(hit => hit.pivot).ToList();
            var marco = scene.Unit("Marco");
            // Marco is placed on a crush tile that is neither the crush's pivot nor a fall tile,
            // so the HP read below reflects the crush alone.
            marco.SetNode(crush.nodes.First(node => node != crush.pivot && !falls.Contains(node)));
            scene.Run(Controller.Attack.CrushPerform());
            Assert.Equal(6, marco.HP);
            Assert.Equal(80, scene.Fight.BossInstance.HealthPoints);
        }

        [Fact]
        public void SaveThenRestoreKeepsThePicksAndTheSpots()
        {
            using var scene = new Scene("DragonNosuke");
            var fight = scene.Fight;
            scene.Start();
            // Three turns run the whole cycle, so the save taken next holds a pair picked after
            // the crush.
            fight.PlayTurn(1);
            fight.PlayTurn(2);
            fight.PlayTurn(3);
            var save = JsonUtility.ToJson(scene.Data.table.Save(scene.Graph, fight.BossInstance));
            var picks = Picks(scene);
            var position = fight.BossInstance.CurrentNode.Cell;

            // Restoring must bring back the same picks and position. Saving again must also give
            // byte-identical JSON, so every saved field has to round-trip.
            fight.Restore(save);
            Assert.Equal(picks, Picks(scene));
            Assert.Equal(position, fight.BossInstance.CurrentNode.Cell);
            Assert.Equal(save, JsonUtility.ToJson(scene.Data.table.Save(scene.Graph, fight.BossInstance)));
        }

        [Fact]
        public void TheAdminPanelSpawnsDronesBreaksAndClearsTheGroundAndChangesTheRoom()
        {
            using var scene = new Scene("DragonNosuke");
            var fight = scene.Fight;
            scene.Start();
            fight.Admin("Spawn drones");
            Assert.NotEmpty(scene.Data.enemyParty.AllInstances);
            // Every enemy node after the spawn has z above 0.
            Assert.All(scene.Data.enemyParty.AllInstances, drone => Assert.True(drone.CurrentNode.z > 0));
            // The room's hide-on-break tilemap, outside the dragon zone, fades on Break and is back on Clear.
            var breakMap = scene.Graph.RevealedRoomsContext.RevealedRooms[0].GetComponentsInChildren<UnityEngine.Tilemaps.Tilemap>(true).Single(map => map.name == "break");
            fight.Admin("Break");
            Assert.Equal(0, breakMap.color.a);
            fight.Admin("Clear");
            Assert.Equal(1, breakMap.color.a);
            fight.Admin("Change Room");
            Assert.Equal(new[] { "DragonNosukeRoom2" }, scene.Graph.RevealedRoomsContext.RevealedRooms.Select(room => room.Id));
            // The players on tiles that fall were moved to safe ones first.
            Assert.All(scene.Data.playerParty.AllInstances, unit => Assert.True(unit.Alive));
        }

        [Fact]
        public void WithNoSpotNorthTheSlotsKeepTheirPlaces()
        {
            using var scene = new Scene("DragonNosuke");
            var fight = scene.Fight;
            // Five tiles north of (7, 9) is off the room: the north slot stays empty.
            scene.Run(fight.BossInstance.Move(scene.Graph, scene.Node(7, 9), 100));
            scene.Start();
            Controller.Attack.PickAttacks();
            scene.Run(Controller.Attack.GatlingWalkPrepare());
            // From the middle spot the walk heads for the only other one, south.
            Assert.All(scene.Data.delayedHits.Hits, hit => Assert.InRange(hit.pivot.Cell.y, 4, 9));
            // Without this check, the InRange assertion above would also pass on an empty list.
            Assert.NotEmpty(scene.Data.delayedHits.Hits);
            scene.Run(Controller.Attack.CrushPrepare());
            scene.Run(Controller.Attack.CrushPerform());
            // The save is round-tripped through JSON into BossData so the slots are read as they
            // are stored.
            var slots = JsonUtility.FromJson<BossData>(JsonUtility.ToJson(scene.Data.table.Save(scene.Graph, fight.BossInstance))).dragonNosuke.validPositions;
            // Slot 0, the north one, holds no node. Slots 1 and 2 hold y 9, the middle spot the
            // boss stood on, and y 4, the south spot.
            Assert.Equal(new[] { false, true, true }, slots.Select(slot => slot.hasNode));
            Assert.Equal(new[] { 9, 4 }, slots.Skip(1).Select(slot => slot.coordinates.y));
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void TheViewFallsBackToTheClipOfItsTurretAndFlamethrowerDirections()
        {
            using var scene = new Scene("DragonNosuke");
            var boss = scene.Fight.BossInstance;
            var view = boss.GetComponent<DragonNosukeInstanceView>();
            // A fresh table with two clips: cannonStart suffixed with the turret direction, and
            // idle. Each has only a Front orientation.
            var table = ScriptableObject.CreateInstance<Rentetor.MetalSlug.Characters.CharacterAnimationsTable>();
            var turret = view.turretDirection.ToString();
            JsonUtility.FromJsonOverwrite("{\"_animations\":[{\"name\":\"cannonStart" + turret + "\",\"orientations\":[\"Front\"]},"
                + "{\"name\":\"idle\",\"orientations\":[\"Front\"]}]}", table);
            // The private _animations field of BossInstanceView is set by reflection so the view
            // plays from this table.
            typeof(BossInstanceView).GetField("_animations", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(view, table);
            scene.Run(boss.PlayAnim("cannonStart"));
            // cannonStart resolves to the clip carrying the turret direction, and the Front
            // orientation is appended to the name.
            Assert.Equal("cannonStart" + turret + "Front", view.CurrentAnim);
            scene.Run(boss.PlayAnim("idle"));
            // idle has no direction in the table and resolves to idle followed by Front.
            Assert.Equal("idleFront", view.CurrentAnim);
        }
    }
}

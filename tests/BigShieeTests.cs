/*
 * Tests the BigShiee boss on its scene: how the node selector maps the cursor onto the boss's
 * cells, side rooms that spawn counter-clockwise and drop, the uber cannon that enough player
 * damage cancels, the HP steps shown for it, the rules of the attack pick, and save then restore.
 * The current pick is read back from the boss save, either as a field or by matching the
 * serialized JSON. Scripted turns come from scene.Fight.PlayTurn, and single phases from
 * controller coroutines passed to scene.Run.
 */
using System.Collections.Generic;
using System.Linq;
using Rentetor.MetalSlug.Bosses.BigShiee;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.UI;
using UnityEngine;
using Xunit;

namespace Bosses.Tests
{
    public class BigShieeTests
    {
        [Fact]
        public void TheSelectorTurnsTheNodeStackedOnABossCellIntoTheBossNodeAtTheUnitsHeight()
        {
            using var scene = new Scene("BigShiee");
            // GetStack lists every node stacked on cell (3, 3). The context's currentIndex chooses
            // which of them the cursor is on.
            var cell = scene.Graph.TilemapGraph.GetStack(new Vector2Int(3, 3)).ToList();
            var context = new NodeSelectorContext { graph = scene.Graph, selectedUnit = scene.Unit("Eri"), currentIndex = 1 };
            scene.Data.nodeSelector.Select(context, cell);
            // The cursor on (3, 3, 2) hovers the boss's node under it, at Eri's height 0, drawn 2 higher.
            Assert.Equal(new Vector3Int(3, 3, 0), context.hovered.Coordinates);
            using (scene.Fight.BossInstance.PoolNodes(scene.Graph, out var boss))
            {
                Assert.Contains(context.hovered, boss);
            }
            // Hovering the boss's node adds no extra hovered nodes. The selector reports an
            // elevation of 2 so the cursor is drawn at the stacked height.
            Assert.Empty(context.hoveredNodes);
            Assert.Equal(2, scene.Data.nodeSelector.GetElevation(context, 0));
            // The cursor on the boss's node at Eri's height keeps it.
            context.currentIndex = 0;
            scene.Data.nodeSelector.Select(context, cell);
            Assert.Equal(new Vector3Int(3, 3, 0), context.hovered.Coordinates);
        }

        [Fact]
        public void SideRoomsSpawnCounterClockwiseAndTheOldestSideRoomDrops()
        {
            using var scene = new Scene("BigShiee");
            var fight = scene.Fight;
            scene.Start();
            var entries = scene.Graph.RevealedRoomsContext.Rooms;
            // At the start the revealed rooms are the centre, with no direction, then the rooms up
            // and left.
            Assert.Equal(new[] { EDirection.None, EDirection.UP, EDirection.LEFT }, entries.Select(e => e.direction));

            fight.PlayTurn(1);
            // Each turn adds a side room one step further counter-clockwise: down after turn 1,
            // then right after turn 3.
            Assert.Equal(EDirection.DOWN, entries[^1].direction);
            // Marco walked onto the north room, which is warned and falls at the next turn start.
            Assert.Contains(scene.Data.delayedHits.Hits, hit => hit.weaponSheet.name == "BigShieeDestroyRoom" && hit.pivot.Cell.y >= 6);
            fight.PlayTurn(2);
            // After turn 2, the room with Id "2" is gone and Marco, who stood on it, is dead. His
            // node still counts as revealed.
            Assert.DoesNotContain(scene.Graph.Rooms, room => room.Id == "2");
            var marco = scene.Unit("Marco");
            Assert.False(marco.Alive);
            Assert.True(scene.Graph.IsRevealed(marco.CurrentNode));
            fight.PlayTurn(3);
            Assert.Equal(EDirection.RIGHT, entries[^1].direction);
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void PlayerDamageCancelsTheUberCannonAndTheStepsShowTheThreshold()
        {
            using var scene = new Scene("BigShiee");
            var fight = scene.Fight;
            scene.Start();
            // Turn 1 (scripted): Eri hits once (HP 58), the cannon comes out with four rooms standing,
            // then the three players hit it 2 each after the turn end: 6 from 58 cancels it.
            fight.PlayTurn(1);
            Assert.Equal(52, fight.BossInstance.HealthPoints);
            // The save still names the cannon as the latest pick, even though it was cancelled.
            // Only its queued hits and the UberCannonOut flag are cleared.
            Assert.Equal("\"latestWeaponPick\":\"BigShieeUberCannon\"", System.Text.RegularExpressions.Regex.Match(
                JsonUtility.ToJson(scene.Data.table.Save(scene.Graph, fight.BossInstance)), "\"latestWeaponPick\":\"[^\"]*\"").Value);
            Assert.DoesNotContain(scene.Data.delayedHits.Hits, hit => hit.weaponSheet.name == "BigShieeUberCannon");
            Assert.False(((BigShieeInstance)fight.BossInstance).UberCannonOut);
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void DamageUnderTheThresholdLeavesTheUberCannonAndItFires()
        {
            using var scene = new Scene("BigShiee");
            scene.Start();
            var controller = Resources.Load<BigShieeController>("BigShieeController");
            // Spawning all rooms first gives the four standing rooms the cannon needs before it is
            // prepared.
            scene.Run(controller.RoomSpawner.SpawnAllRooms());
            scene.Run(controller.Attack.UberCannonPrepare());
            var cell = scene.Fight.BossInstance.CurrentNode.Cell;
            // Eri's 2 is under the 6 that cancels it.
            scene.Attack("Eri", cell.x, cell.y);
            Assert.Contains(scene.Data.delayedHits.Hits, hit => hit.weaponSheet.name == "BigShieeUberCannon");
            // Performing the cannon removes its queued hits and stores in the save the id of a
            // room to drop.
            scene.Run(controller.Attack.UberCannonPerform());
            Assert.DoesNotContain(scene.Data.delayedHits.Hits, hit => hit.weaponSheet.name == "BigShieeUberCannon");
            Assert.NotEmpty(scene.Data.table.Save(scene.Graph, scene.Fight.BossInstance).bigShiee.uberCannonTargetRoomToDropId);
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void StepsSplitIntoBrokenWillBreakAndIntact()
        {
            using var scene = new Scene("BigShiee");
            var fight = scene.Fight;
            scene.Start();
            // Reads the steps view's private controller so that the test drives the same
            // controller the view listens to.
            var controller = Scene.Field<BigShieeController>(fight.Ui[0].GetComponent<BigShieeMortarStepsView>(), "_bigShieeController");
            var boss = fight.BossInstance;
            // 10 damage takes him from 60 to 50, the HP the steps are then built from.
            scene.Run(boss.TakeDamage(10, EDirection.UP, ""));
            scene.Run(controller.RoomSpawner.SpawnAllRooms());
            scene.Run(controller.Attack.UberCannonPrepare());
            // The steps show once the cannon is announced, from the HP it came out at: 50 and 50 - 6.
            var preview = Scene.Field<AttackDamagePreview>(fight.Ui[0].GetComponent<BigShieeMortarStepsView>(), "_attackPreview");
            var eri = scene.Unit("Eri");
            using var attack = scene.Data.attackFactory.CreateAttack(scene.Graph, eri, eri.CurrentNode, boss.CurrentNode);
            preview.Preview(attack);
            // One pooler per group: broken, will break and intact, in that order. Each item count
            // is the number of steps in that group.
            var poolers = fight.Ui[0].GetComponentsInChildren<Rentetor.Tools.TransformPoolerComponent>(true);
            // Eri's previewed 2 would take 50 to 48: the 50 step will break, the 44 one holds.
            Assert.Equal(new[] { 1, 1, 0 }, poolers.Select(p => p.Items.Count));
            // A real hit of 1 takes 50 to 49 and breaks the 50 step. The preview's 2 would then
            // reach 47, which is still above 44, so that step stays intact.
            scene.Run(boss.TakeDamage(1, EDirection.UP, ""));
            Assert.Equal(new[] { 1, 0, 1 }, poolers.Select(p => p.Items.Count));
            // Clears the preview so the view stops showing previewed damage.
            preview.Preview(null);
        }

        [Fact]
        public void RoomDropCountdownsAndTheAdminPanel()
        {
            using var scene = new Scene("BigShiee");
            var fight = scene.Fight;
            scene.Start();
            // The "Spawn All Rooms" button reveals the centre and all four side rooms.
            fight.Admin("Spawn All Rooms");
            Assert.Equal(5, scene.Graph.RevealedRoomsContext.RevealedRooms.Count);
            // The HUD shows each side room's turns left before it drops, counter-clockwise.
            var countdowns = fight.UiText().Split('\n').Where(line => line.Contains("RoomDropUi")).Select(line => line[(line.LastIndexOf(' ') + 1)..]);
            Assert.Equal(new[] { "1", "3", "5", "7" }, countdowns);
            Assert.Empty(scene.Errors);
        }

        /// <summary>
        /// Reads the latest weapon pick from a fresh boss save.
        /// </summary>
        private static string Pick(Scene scene) => scene.Data.table.Save(scene.Graph, scene.Fight.BossInstance).bigShiee.latestWeaponPick;

        [Fact]
        public void TheAttackPickNeverRepeatsTakesTheCannonOnlyWithFourRoomsAndWeighsByParity()
        {
            using var scene = new Scene("BigShiee");
            scene.Start();
            var controller = Resources.Load<BigShieeController>("BigShieeController");
            var picks = new List<string> { Pick(scene) };
            // Six prepares with alternating parity while only three rooms stand.
            for (int i = 0; i < 6; i++)
            {
                scene.Run(controller.Attack.Prepare(i % 2 == 0 ? EOddEven.Odd : EOddEven.Even));
                picks.Add(Pick(scene));
            }
            // Three rooms: mortar and volley only.
            Assert.DoesNotContain("BigShieeUberCannon", picks);

            // Spawning one more side room brings the standing rooms to four, which lets the cannon
            // be picked.
            scene.Run(controller.RoomSpawner.SpawnAndPrepareDrop());
            Assert.Equal(4, scene.Graph.RevealedRoomsContext.RevealedRooms.Count);
            var odd = new List<string>();
            var even = new List<string>();
            for (int i = 0; i < 8; i++)
            {
                var parity = i % 2 == 0 ? EOddEven.Odd : EOddEven.Even;
                scene.Run(controller.Attack.Prepare(parity));
                picks.Add(Pick(scene));
                (parity == EOddEven.Odd ? odd : even).Add(Pick(scene));
            }
            // The cannon weighs 20 against 1 and 1 on odd turns and 0 on even ones.
            Assert.All(odd, pick => Assert.Equal("BigShieeUberCannon", pick));
            Assert.DoesNotContain("BigShieeUberCannon", even);
            // Zip pairs each pick with the pick just before it, starting from the one taken before
            // any prepare, so no two consecutive picks may be equal.
            Assert.All(picks.Skip(1).Zip(picks), pair => Assert.NotEqual(pair.First, pair.Second));
        }

        [Fact]
        public void SaveThenRestoreKeepsThePickTheRoomsToDropAndTheCannon()
        {
            using var scene = new Scene("BigShiee");
            var fight = scene.Fight;
            scene.Start();
            fight.PlayTurn(1);
            fight.PlayTurn(2);
            fight.PlayTurn(3);
            // After three turns the save shows the cannon as the latest pick.
            var save = JsonUtility.ToJson(scene.Data.table.Save(scene.Graph, fight.BossInstance));
            Assert.Contains("\"latestWeaponPick\":\"BigShieeUberCannon\"", save);

            fight.Restore(save);
            // Restoring and saving again must give the same JSON string, so every saved field
            // survives the round trip.
            Assert.Equal(save, JsonUtility.ToJson(scene.Data.table.Save(scene.Graph, fight.BossInstance)));
            // The cannon was out when saved: the restore brings it out again.
            Assert.True(((BigShieeInstance)fight.BossInstance).UberCannonOut);
            Assert.Empty(scene.Errors);
        }
    }
}

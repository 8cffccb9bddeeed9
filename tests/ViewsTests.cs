/*
 * Tests the boss UI views, the boss music and the audio provider on the "Truck" and "AbulAllen"
 * scenes. PlayTruck gathers every output line of a three-turn Truck fight into one text. Show runs
 * Init and then shows the boss views, whose state UiText reads back. Health markers sit every 4
 * points. A marker counts as broken once health is at or below it, and as WillBreak when the
 * previewed damage would take health there. The other tests cover the proxy view's items, the
 * damage preview on proxy units, and how the provider picks audio entries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Example;
using Rentetor.MetalSlug.Bosses;
using Rentetor.MetalSlug.Bosses.UI;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.LevelBuilding.UI;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.UI;
using Rentetor.Tools.Audio;
using UnityEngine;
using Xunit;

namespace Bosses.Tests
{
    public class ViewsTests
    {
        /// <summary>
        /// The line callback appends each line, so the text also holds the lines of the fight
        /// restored at the end.
        /// </summary>
        private static string PlayTruck()
        {
            var output = new StringBuilder();
            new Fight("Truck", line => output.AppendLine(line)).Play(3);
            return output.ToString();
        }

        [Fact]
        public void TheStartShowsTheHealthMarkersBreakAsTheTruckLosesHealth()
        {
            var output = PlayTruck();

            // The previewed hit would take health to 36, which is at or below that marker, so only
            // 36 is WillBreak.
            Assert.Contains("-- Tarma aims at (9, 1):\n  ui BossInstanceHealthFragmentView: Intact 4 8 12 16 20 24 28 32, WillBreak 36, Broken -\n", output);
            // Turn 3 ends at 36 HP, and the restored fight shows it too.
            Assert.Contains("HP 36/40\n", output);
            // Marker 36 must not show as broken anywhere before Tarma's turn 3 header.
            Assert.DoesNotContain("Broken 36\n", output[..output.IndexOf("== turn 3 Tarma ==")]);
            // The final lines come from the restored fight, which shows 36 as broken.
            Assert.EndsWith("ui BossInstanceHealthFragmentView: Intact 4 8 12 16 20 24 28 32, WillBreak -, Broken 36\n  ui BossCharacterProxyView: IsProxy False\n  ui BossSheetSpriteView: Picture TruckSprite\n", output);
        }

        [Fact]
        public void TheStartShowsTheTrucksSpriteAndAnEmptyProxyView()
        {
            using var scene = new Scene("Truck");
            scene.Run(Show(scene.Fight));
            // At 40 of 40 health every marker from 4 to 36 is intact; there is no marker at 40.
            Assert.Equal("  ui BossInstanceHealthFragmentView: Intact 4 8 12 16 20 24 28 32 36, WillBreak -, Broken -\n  ui BossCharacterProxyView: IsProxy False\n  ui BossSheetSpriteView: Picture TruckSprite", scene.Fight.UiText());

            // A sheet with no sprite in the table clears the picture.
            scene.Fight.Ui[2].GetComponent<BossSheetUiElement>().SetSheet(Resources.Load<BossSheet>("NoEntryBoss"));
            Assert.EndsWith("Picture -", scene.Fight.UiText());
        }

        [Fact]
        public void TheStartPlaysTheMusicOfTheTruck()
        {
            Assert.Contains("music: TruckMusic (all: TruckMusic, AbulAbbasTheme, AllenONeilTheme, AbulAllenTheme)\n", PlayTruck());
        }

        [Fact]
        public void MarkersSplitIntoBrokenWillBreakAndIntactForThePreviewedDamageAndNoStepDrawsNone()
        {
            using var scene = new Scene("Truck");
            var fight = scene.Fight;
            var boss = fight.BossInstance;
            scene.Run(Show(fight));
            // The view follows the boss: it redraws when the boss is hit.
            scene.Run(boss.TakeDamage(8, EDirection.LEFT, ""));
            Assert.StartsWith("  ui BossInstanceHealthFragmentView: Intact 4 8 12 16 20 24 28, WillBreak -, Broken 32 36\n", fight.UiText());

            using var attack = scene.Data.attackFactory.CreateAttack(scene.Graph, scene.Unit("Eri"), scene.Unit("Eri").CurrentNode, scene.Node(1, 1));
            using var sync = scene.Data.attackFactory.CreateAttack(scene.Graph, scene.Unit("Marco"), scene.Unit("Marco").CurrentNode, scene.Node(0, 1));
            scene.Data.damagePreview.Preview(attack, new List<AttackContext> { sync });
            Assert.True(scene.Data.damagePreview.TryGetDamage(boss, out var damage));
            // Eri's 2 plus Marco's synced 2 previews 4 damage, taking 32 down to 28. That makes
            // marker 28 WillBreak.
            Assert.Equal((2, 2), (damage.damage, damage.syncAttacksDamage));
            Assert.StartsWith("  ui BossInstanceHealthFragmentView: Intact 4 8 12 16 20 24, WillBreak 28, Broken 32 36\n", fight.UiText());

            // Clearing the preview moves marker 28 back to intact.
            scene.Data.damagePreview.Preview(null);
            Assert.StartsWith("  ui BossInstanceHealthFragmentView: Intact 4 8 12 16 20 24 28, WillBreak -, Broken 32 36\n", fight.UiText());

            // No step draws no marker.
            JsonUtility.FromJsonOverwrite("{\"_healthStep\":0}", boss.Sheet);
            scene.Run(boss.TakeDamage(1, EDirection.LEFT, ""));
            Assert.StartsWith("  ui BossInstanceHealthFragmentView: Intact -, WillBreak -, Broken -\n", fight.UiText());
        }

        [Fact]
        public void TheProxyViewShowsOneItemPerUnitOfTheProxyBossAndThePreviewCountsTheirDamage()
        {
            using var scene = new Scene("AbulAllen");
            var fight = scene.Fight;
            scene.Start();
            var view = fight.Ui[1].GetComponent<BossCharacterProxyView>();
            // Reads the view's private item list.
            var items = Scene.Field<List<CharacterInstanceUIControllerItem>>(view, "_items");
            // There is one item per unit of the proxy boss, in this order.
            Assert.Equal(new[] { "AbulAbbasUnit", "AllenONeilUnit" }, items.Select(item => item.Character.name));
            Assert.Contains("IsProxy True, unit AbulAbbasUnit, unit AllenONeilUnit\n", fight.UiText());

            // The preview counts the damage to the units the proxy is made of.
            var abul = items[0].Character;
            using var attack = scene.Data.attackFactory.CreateAttack(scene.Graph, scene.Unit("Tarma"), scene.Unit("Tarma").CurrentNode, abul.CurrentNode);
            scene.Data.damagePreview.Preview(attack);
            Assert.True(scene.Data.damagePreview.TryGetDamage(fight.BossInstance, out var damage));
            // Damage dealt to a unit the proxy is made of is counted for the boss instance.
            Assert.Equal(2, damage.damage);
            scene.Data.damagePreview.Preview(null);
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void TheAudioProviderAnswersTheFirstEntryOfTheBossOnTheMapAndNothingWithoutBoss()
        {
            using var scene = new Scene("Truck");
            var provider = ScriptableObject.CreateInstance<BossAudioProvider>();
            // NoEntryBoss is not on the map, so its entry is skipped. Of the two Truck entries,
            // the first wins.
            JsonUtility.FromJsonOverwrite("{\"_flow\":\"TacticMapFlowManager\",\"_bosses\":[{\"boss\":\"NoEntryBoss\",\"audio\":\"TruckMusic\"},"
                + "{\"boss\":\"Truck\",\"audio\":\"TruckMoveStart\"},{\"boss\":\"Truck\",\"audio\":\"TruckMusic\"}]}", provider);

            Assert.True(provider.TryGetEvent(out var audioEvent));
            Assert.Equal("TruckMoveStart", audioEvent.name);
            var events = new List<AudioEvent>();
            provider.FillAllEvents(events);
            // All entries are listed regardless of boss. Each event appears once, in order of
            // first appearance, so the second TruckMusic is dropped.
            Assert.Equal(new[] { "TruckMusic", "TruckMoveStart" }, events.ConvertAll(e => e.name));

            scene.Graph.Boss = null;
            // With no boss on the graph, TryGetEvent fails and gives null.
            Assert.False(provider.TryGetEvent(out audioEvent));
            Assert.Null(audioEvent);
        }

        /// <summary>
        /// Runs Init first, then shows the boss views once it completes.
        /// </summary>
        private static System.Collections.IEnumerator Show(Fight fight)
            => fight.ThenShowBoss(fight.Scene.table.Init(fight.Ai, fight.Graph, fight.BossRoom, fight.BossInstance));
    }
}

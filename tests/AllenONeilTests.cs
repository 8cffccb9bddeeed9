/*
 * Exercises the AllenONeil boss through a test Scene: each test starts the scene, plays turns,
 * presses admin buttons or runs controller actions directly, then checks units' nodes, statuses,
 * modifiers and the delayed hits queued per weapon. The helpers find enemies by name, turn each
 * queued hit into its nodes joined by spaces so whole lines compare as strings, and load statuses
 * from Resources by name. Most tests end by asserting the scene logged no errors. The last test
 * uses the AbulAllen scene, where the two bosses act each step and one save holds both.
 */
using System.Collections.Generic;
using System.Linq;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Bosses.AllenONeil;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Damage;
using UnityEngine;
using Xunit;

namespace Bosses.Tests
{
    /// <summary>
    /// The AllenONeil fight on its scene, his supporters, his leave, his admin panel, and the team
    /// of AbulAbbas and AllenONeil as one boss.
    /// </summary>
    public class AllenONeilTests
    {
        /// <summary>
        /// Find returns the first enemy with that name, or null if there is none. Names shared by
        /// respawned supporters go through Units, which keeps them all in party order.
        /// </summary>
        private static CharacterInstance Unit(Scene scene, string name) => scene.Data.enemyParty.AllInstances.Find(u => u.name == name);

        private static List<CharacterInstance> Units(Scene scene, string name) => scene.Data.enemyParty.AllInstances.FindAll(u => u.name == name);

        /// <summary>
        /// Filters queued hits by weapon sheet name and by whether the hit has a Target. With
        /// following false only untargeted hits pass, and with true only targeted ones, so each
        /// call sees one of two disjoint sets. Each remaining hit becomes its nodes joined by
        /// spaces, for example "(4, 4) (4, 3) (4, 2)".
        /// </summary>
        private static List<string> Hits(Scene scene, string weapon, bool following = false)
            => scene.Data.delayedHits.Hits.Where(h => h.weaponSheet.name == weapon && (h.Target != null) == following)
                .Select(h => string.Join(" ", h.nodes)).ToList();

        /// <summary>
        /// Loads the status asset of that name so HasStatus can check for it.
        /// </summary>
        private static Status Status(string name) => Resources.Load<Status>(name);

        [Fact]
        public void HisSupportersComeAndCheerWhileMachineGunAndJumpSalvoAlternate()
        {
            using var scene = new Scene("AllenONeil");
            scene.Start();
            var oneil = Unit(scene, "AllenONeilUnit");
            Assert.True(oneil.View.Visible);
            Assert.Equal("(1, 1)", Unit(scene, "AllenONeilRebel").CurrentNode.ToString());
            Assert.Equal("(8, 6)", Unit(scene, "AllenONeilRebelGunner").CurrentNode.ToString());
            Assert.Equal(new[] { "(4, 4) (4, 3) (4, 2)", "(4, 6) (4, 7)" }, Hits(scene, "AllenONeilMachineGun"));

            // After turn 1 he stands on (2, 2), is cheered, and carries exactly one modifier set.
            scene.Fight.PlayTurn(1);
            Assert.Empty(Hits(scene, "AllenONeilMachineGun"));
            Assert.Equal("(2, 2)", oneil.CurrentNode.ToString());
            Assert.True(oneil.HasStatus(Status("AllenONeilCheered")));
            // The pooled modifier list is valid only inside this using block.
            using (oneil.PoolModifiers(out var modifiers))
            {
                Assert.Single(modifiers);
            }
            // The respawn comes in on a reinforcement point, not on the initial points.
            Assert.Equal("(9, 3)", Units(scene, "AllenONeilRebel")[1].CurrentNode.ToString());
            // A salvo hit next to him, one on each player, and the bonus hit that follows Eri.
            Assert.Equal(new[] { "(1, 2)", "(3, 3)", "(5, 2)", "(6, 4)" }, Hits(scene, "AllenONeilSalvo").OrderBy(h => h));
            // Of the four salvo hits, only the one on (5, 2) follows a target. It matches the
            // salvo mark checked on Eri next.
            Assert.Equal(new[] { "(5, 2)" }, Hits(scene, "AllenONeilSalvo", following: true));
            Assert.True(scene.Unit("Eri").HasStatus(Status("AllenONeilSalvoMark")));
            // The grenade follows the player he marked at the turn start.
            Assert.Single(scene.Data.playerParty.AllInstances, p => p.HasStatus(Status("AllenONeilGrenadeMark")));
            Assert.Single(Hits(scene, "AllenONeilGrenade", following: true));

            scene.Fight.PlayTurn(2);
            // On turn 2 the machine gun is back with three lines rather than the two at the start.
            Assert.Equal(3, Hits(scene, "AllenONeilMachineGun").Count);
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void KillingACheeringSupporterTakesHisBonusOff()
        {
            using var scene = new Scene("AllenONeil");
            scene.Start();
            scene.Fight.PlayTurn(1);
            var oneil = Unit(scene, "AllenONeilUnit");

            // Tarma's attack on (1, 1), where the first supporter stood at the start, kills him.
            // That removes the cheer, the targeted salvo hit and Eri's mark. The four salvo hits
            // still queued are now all untargeted.
            scene.Attack("Tarma", 1, 1);
            Assert.False(Units(scene, "AllenONeilRebel")[0].Alive);
            Assert.False(oneil.HasStatus(Status("AllenONeilCheered")));
            Assert.Empty(Hits(scene, "AllenONeilSalvo", following: true));
            Assert.Equal(4, Hits(scene, "AllenONeilSalvo").Count);
            Assert.False(scene.Unit("Eri").HasStatus(Status("AllenONeilSalvoMark")));

            // The gunner gives modifiers only: killing him consumes them.
            scene.Attack("Marco", 8, 6);
            using (oneil.PoolModifiers(out var modifiers))
            {
                Assert.Empty(modifiers);
            }
        }

        [Fact]
        public void AfterDyingHeLeavesByHelicopterAndOnlyThenAreRevivesBlockedAgain()
        {
            using var scene = new Scene("AllenONeil");
            scene.Start();
            // This computer answers whether a dead player may be revived. It is checked on Marco,
            // who is killed just below.
            var canRevive = Resources.Load<CanReviveComputer>("AllenONeilCanReviveComputer");
            var marco = scene.Unit("Marco");
            marco.KillImmediate(false);
            Assert.False(canRevive.CanRevive(marco));
            var oneil = Unit(scene, "AllenONeilUnit");
            // Reads the view's private helicopter player by field name, so the test can check its
            // final state after he leaves.
            var helicopter = Scene.Field<CharacterAnimPlayer>(oneil.View, "_helicopterPlayer");

            // 100 damage kills him. Revives open at once, and only the after-actions post-process,
            // which runs his leave, blocks them again.
            oneil.TakeDamage(100);
            Assert.True(canRevive.CanRevive(marco));
            // Step runs the after-actions post-process to its end under that label.
            scene.Fight.Step("after actions", scene.Data.afterActions.PostProcess().Wait());
            Assert.False(canRevive.CanRevive(marco));
            Assert.True(oneil == null);
            // After the leave, the helicopter must be fully transparent, back at local (0, 6, 0)
            // and inactive.
            Assert.Equal(0f, helicopter.Renderer.color.a);
            Assert.Equal(new Vector3(0, 6, 0), helicopter.transform.localPosition);
            Assert.False(helicopter.gameObject.activeSelf);
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void ARestoredFightShowsHimAgain()
        {
            // Builds the fight from the scene name with a callback that does nothing. After
            // Play(1), his view must be visible.
            var fight = new Example.Fight("AllenONeil", _ => { });
            fight.Play(1);
            Assert.True(fight.Scene.enemyParty.AllInstances.Find(u => u.name == "AllenONeilUnit").View.Visible);
        }

        [Fact]
        public void TheAdminPanelForcesATurnAndJumpsWhereAsked()
        {
            using var scene = new Scene("AllenONeil");
            scene.Start();
            // Admin presses a panel button by its label. "Force Turn" runs his turn, which leaves
            // him cheered with three machine-gun lines.
            scene.Fight.Admin("Force Turn");
            Assert.True(Unit(scene, "AllenONeilUnit").HasStatus(Status("AllenONeilCheered")));
            Assert.Equal(3, Hits(scene, "AllenONeilMachineGun").Count);

            // The "3" button moves him to (7, 2). "Salve/Prepare" then announces the four salvo
            // hits.
            scene.Fight.Admin("3");
            Assert.Equal("(7, 2)", Unit(scene, "AllenONeilUnit").CurrentNode.ToString());
            scene.Fight.Admin("Salve/Prepare");
            Assert.Equal(4, Hits(scene, "AllenONeilSalvo").Count);
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void TheMachineGunSparesHisSupportersAndFiresMoreWhenCheered()
        {
            using var scene = new Scene("AllenONeil");
            scene.Start();
            var oneil = Unit(scene, "AllenONeilUnit");
            var rebel = Units(scene, "AllenONeilRebel")[0];
            // The supporter is put on (4, 3), a node of an opening machine-gun line, and he is
            // cheered. The prepared gun must fire three lines and none may cover that node.
            rebel.SetNode(scene.Node(4, 3));
            oneil.AddStatus(Status("AllenONeilCheered"));
            var controller = Resources.Load<AllenONeilController>("AllenONeilController");
            using (controller.PoolActions(out var actions))
            {
                // Runs only the action's prepare coroutine, which queues the lines without firing
                // them.
                scene.Run(actions.Find(a => a.name == "Machine Gun").prepare());
            }
            var hits = Hits(scene, "AllenONeilMachineGun");
            Assert.Equal(3, hits.Count);
            Assert.DoesNotContain(hits, h => h.Contains("(4, 3)"));

            // Marco is moved onto the last node of the first machine-gun line so that the shot
            // reaches him.
            scene.Unit("Marco").SetNode(scene.Data.delayedHits.Hits.First(h => h.weaponSheet.name == "AllenONeilMachineGun").nodes.Last());
            var anims = new List<string>();
            using (controller.PoolActions(out var actions))
            {
                var fire = actions.Find(a => a.name == "Machine Gun").perform().StartCoroutine();
                // Steps the player loop one frame at a time until the fire coroutine ends,
                // recording his animation each frame.
                for (; !fire.IsDone; PlayerLoop.Step())
                {
                    anims.Add(oneil.View.CurrentAnim);
                }
            }
            Assert.Equal(2, rebel.HP);
            Assert.Equal(8, scene.Unit("Marco").HP);
            // His machine-gun animation plays while each shot waits to fire.
            Assert.Contains("machinegun", anims);
        }

        [Fact]
        public void TheTeamRunsBothBossesEachStepWithTheirOwnBodies()
        {
            // In the paired scene, each boss announces two opening attacks, and his machine-gun
            // lines differ from those in his solo scene.
            using var scene = new Scene("AbulAllen");
            scene.Start();
            var abul = Unit(scene, "AbulAbbasUnit");
            var oneil = Unit(scene, "AllenONeilUnit");
            Assert.True(abul.View.Visible && oneil.View.Visible);
            Assert.Equal(2, Hits(scene, "AbulAbbasWhirlwind").Count);
            Assert.Equal(2, Hits(scene, "AllenONeilMachineGun").Count);
            Assert.Equal(new[] { "(7, 6) (6, 6) (5, 6)", "(9, 6) (10, 6) (11, 6)" }, Hits(scene, "AllenONeilMachineGun"));

            scene.Fight.PlayTurn(1);
            Assert.Equal("(3, 7)", abul.CurrentNode.ToString());
            Assert.Equal("(8, 2)", oneil.CurrentNode.ToString());
            Assert.Equal(2, Hits(scene, "AbulAbbasTeleportStrike").Count);
            scene.Fight.PlayTurn(2);
            Assert.Equal("(1, 4)", abul.CurrentNode.ToString());

            // One save of the shared boss instance holds the sum of both units' HP and an
            // AbulAbbas section with its latest bonus set.
            var save = scene.Data.table.Save(scene.Graph, scene.Fight.BossInstance);
            Assert.Equal(abul.HP + oneil.HP, save.healthPoints);
            Assert.NotNull(save.abulAbbas.latestBonus);
            Assert.Empty(scene.Errors);
        }
    }
}

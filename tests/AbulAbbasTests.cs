/*
 * Drives the AbulAbbas boss scene through scripted turns, admin buttons and direct controller
 * calls, then checks map nodes, statuses, facing and pending delayed hits. Each test builds a
 * fresh Scene inside a using block, which disposes it at the end. Most tests start it fully, but
 * the first runs only the table's Init step so it can check the state before the start processor.
 * Helpers read units, hits and saved boss data back out of the scene data, and the controller's
 * private parts are reached by reflection through Scene.Field.
 */
using System.Collections.Generic;
using System.Linq;
using Rentetor.MetalSlug.Bosses.AbulAbbas;
using Rentetor.MetalSlug.Bosses.Annoncement;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Damage;
using UnityEngine;
using Xunit;

namespace Bosses.Tests
{
    /// <summary>
    /// The AbulAbbas fight on its scene: his turn plan, buffs, whirlwind, teleport and spawns, the
    /// intro and left-map processors, the revive rule and the admin panel.
    /// </summary>
    public class AbulAbbasTests
    {
        /// <summary>
        /// The controller is loaded by resource name on every access, and the tests read its Turns
        /// counter and its action objects through it.
        /// </summary>
        private static AbulAbbasController Controller => Resources.Load<AbulAbbasController>("AbulAbbasController");

        /// <summary>
        /// Find gives null when no enemy has this name, so lookups made after he leaves the party
        /// can come back null.
        /// </summary>
        private static CharacterInstance Abul(Scene scene) => scene.Data.enemyParty.AllInstances.Find(u => u.name == "AbulAbbasUnit");

        /// <summary>
        /// FindAll keeps party order, and the tests rely on that when they use indexes, Last and
        /// Single on the result.
        /// </summary>
        private static List<CharacterInstance> Units(Scene scene, string name) => scene.Data.enemyParty.AllInstances.FindAll(u => u.name == name);

        /// <summary>
        /// Keeps only hits whose weapon sheet has this name and turns each pivot into text such as
        /// "(4, 6)", so positions are compared as strings in delayed-hit order.
        /// </summary>
        private static List<string> Hits(Scene scene, string weapon)
            => scene.Data.delayedHits.Hits.Where(h => h.weaponSheet.name == weapon).Select(h => h.pivot.ToString()).ToList();

        /// <summary>
        /// Saves the whole table but returns only the boss block, which lets tests read turnOffset
        /// and latestBonus without touching private fields.
        /// </summary>
        private static AbulAbbasData SaveData(Scene scene) => scene.Data.table.Save(scene.Graph, scene.Fight.BossInstance).abulAbbas;

        /// <summary>
        /// Pools the controller's actions, picks one by name and runs either its prepare or its
        /// perform coroutine; leaving the using returns the pooled list.
        /// </summary>
        private static void Press(Scene scene, string action, bool prepare)
        {
            using (Controller.PoolActions(out var actions))
            {
                var choice = actions.Find(a => a.name == action);
                scene.Run(prepare ? choice.prepare() : choice.perform());
            }
        }

        [Fact]
        public void HisTurnsBuffWhirlTeleportAndCallSoldiers()
        {
            using var scene = new Scene("AbulAbbas");
            var fight = scene.Fight;
            // Only Init runs here, not the full start, so he can be seen at (4, 6) and still
            // hidden before the start processor shows him.
            scene.Run(scene.Data.table.Init(fight.Ai, scene.Graph, fight.BossRoom, fight.BossInstance));
            Assert.Equal("(4, 6)", Abul(scene).CurrentNode.ToString());
            Assert.False(Abul(scene).View.Visible);

            // Start post-processing makes him visible, marks two whirlwind hits and gives the
            // first soldier the berserker preview.
            fight.Step("start", scene.Data.start.PostProcess().Wait());
            Assert.True(Abul(scene).View.Visible);
            Assert.Equal(2, Hits(scene, "AbulAbbasWhirlwind").Count);
            Assert.True(Units(scene, "AbulAbbasSoldier")[0].HasStatus(Resources.Load<Status>("AbulAbbasBerserkerPreview")));

            // Turn 1 puts the berserker on (2, 6), leaves the named player unit at 9 HP, marks
            // teleport strikes on (8, 4) and (1, 4), and previews damage on two soldiers.
            fight.PlayTurn(1);
            Assert.Equal("(2, 6)", Units(scene, "AbulAbbasBerserker").Single().CurrentNode.ToString());
            Assert.Equal(9, scene.Unit("Tarma").HP);
            Assert.Equal(new[] { "(8, 4)", "(1, 4)" }, Hits(scene, "AbulAbbasTeleportStrike"));
            Assert.Equal(2, Units(scene, "AbulAbbasSoldier").Count(u => u.HasStatus(Resources.Load<Status>("AbulAbbasDamagePreview"))));

            // Turn 2 performs the teleport: he lands on (1, 4) facing right, both previews become
            // damage bonuses, and the teleport marks are gone.
            fight.PlayTurn(2);
            Assert.Equal("(1, 4)", Abul(scene).CurrentNode.ToString());
            Assert.Equal(EDirection.RIGHT, Abul(scene).View.CurrentDirection);
            Assert.Equal(2, Units(scene, "AbulAbbasSoldier").Count(u => u.HasStatus(Resources.Load<Status>("AbulAbbasDamageBonus"))));
            Assert.Equal("(3, 4)", Units(scene, "AbulAbbasSoldier").Last().CurrentNode.ToString());
            Assert.Empty(Hits(scene, "AbulAbbasTeleportStrike"));
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void TheIntroPlaysTheAnnouncementOfHisSheet()
        {
            using var scene = new Scene("AbulAbbas");
            var played = new List<bool>();
            // The static event gets a handler that records each flag; it is removed in finally so
            // that a failing Start leaves no handler behind for later tests.
            IntroAnnoncement.onPlay += played.Add;
            try
            {
                scene.Start();
            }
            finally
            {
                IntroAnnoncement.onPlay -= played.Add;
            }
            // Two calls are expected, true then false, and afterwards the intro object is left
            // inactive.
            Assert.Equal(new[] { true, false }, played);
            var intro = Object.FindObjectOfType<BossAnnoncements>().GetComponentInChildren<IntroAnnoncement>(true);
            Assert.False(intro.gameObject.activeSelf);
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void PlayersCanBeRevivedOnlyWhileHeLiesDeadOnTheMapThenHeLeaves()
        {
            using var scene = new Scene("AbulAbbas");
            scene.Start();
            var canRevive = Resources.Load<CanReviveComputer>("AbulAbbasCanReviveComputer");
            var marco = scene.Unit("Marco");
            // A player killed while he still stands cannot be revived.
            marco.KillImmediate(false);
            Assert.False(canRevive.CanRevive(marco));

            // A 100-damage hit leaves him dead on the map, and reviving becomes allowed.
            Abul(scene).TakeDamage(100);
            Assert.True(canRevive.CanRevive(marco));

            // The after-actions processor takes him off the map, which ends the revive window; a
            // later turn must still play without errors.
            scene.Fight.Step("after actions", scene.Data.afterActions.PostProcess().Wait());
            Assert.False(canRevive.CanRevive(marco));
            Assert.Null(Abul(scene).CurrentNode);
            Assert.True(Abul(scene) == null);
            scene.Fight.PlayTurn(1);
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void KilledBeforeHisTurnHeLeavesTheMapWithoutActing()
        {
            using var scene = new Scene("AbulAbbas");
            scene.Start();
            // Leaving him at 1 HP lets one scripted attack on his cell, flagged to come before the
            // boss, kill him before he acts, so the fight ends with no berserker spawned.
            Abul(scene).TakeDamage(Abul(scene).HP - 1);
            var cell = Abul(scene).CurrentNode.Cell;
            scene.Data.actions.Add(new Example.BossScene.SAction { turn = 1, unit = "Tarma", attack = true, target = new Vector2Int(cell.x, cell.y), beforeBoss = true });
            scene.Fight.PlayTurn(1);
            Assert.True(scene.Fight.Over);
            Assert.Null(Abul(scene).CurrentNode);
            Assert.Empty(Units(scene, "AbulAbbasBerserker"));
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void TheAdminPanelForcesATurnAndRunsTheButtonItNames()
        {
            using var scene = new Scene("AbulAbbas");
            scene.Start();
            // At scene start, Force Turn raises turnOffset to 1 and Controller.Turns follows it to
            // 1.
            scene.Fight.Admin("Force Turn");
            Assert.Equal(1, SaveData(scene).turnOffset);
            Assert.Equal(1, Controller.Turns);

            // A button named "Group/Step" runs that action's prepare or perform step.
            scene.Fight.Admin("Teleportation/Prepare");
            Assert.Equal(2, Hits(scene, "AbulAbbasTeleportStrike").Count);

            scene.Fight.Admin("Teleportation/Perform");
            Assert.Empty(Hits(scene, "AbulAbbasTeleportStrike"));
            Assert.NotEqual("(4, 6)", Abul(scene).CurrentNode.ToString());

            // A bare number picks the teleport spawn with that key: "4" lands him on (4, 1).
            scene.Fight.Admin("4");
            Assert.Equal("(4, 1)", Abul(scene).CurrentNode.ToString());
            Assert.Empty(scene.Errors);
        }

        [Fact]
        public void OddTurnsAlsoPrepareTheTeleportAndTheOffsetShiftsThePlan()
        {
            using var scene = new Scene("AbulAbbas");
            scene.Start();
            var fight = scene.Fight;
            Assert.Empty(Hits(scene, "AbulAbbasTeleportStrike"));

            // Setting the flow to turn 1, an odd turn, makes TurnEnd prepare the teleport with two
            // marks.
            scene.Data.flow.Turns = 1;
            scene.Run(Controller.TurnEnd(scene.Graph, fight.BossInstance));
            Assert.Equal(2, Hits(scene, "AbulAbbasTeleportStrike").Count);

            // Turn 2 performs the teleport and ends as an even turn, which prepares none.
            fight.PlayTurn(2);
            Assert.Empty(Hits(scene, "AbulAbbasTeleportStrike"));

            // One forced turn makes turn 4 play as turn 5: it prepares a teleport again.
            scene.Run(Controller.ForceTurn());
            Assert.Empty(Hits(scene, "AbulAbbasTeleportStrike"));
            scene.Data.flow.Turns = 4;
            Assert.Equal(5, Controller.Turns);
            scene.Run(Controller.TurnEnd(scene.Graph, fight.BossInstance));
            Assert.Equal(2, Hits(scene, "AbulAbbasTeleportStrike").Count);
        }

        [Fact]
        public void BuffsAlternateAndPickTheLeastBuffedOrTheMostHurtSoldiers()
        {
            using var scene = new Scene("AbulAbbas");
            scene.Start();
            // Scene.Field reads the private _buffs object by reflection.
            var buffs = Scene.Field<AbulBuffs>(Controller, "_buffs");
            var first = SaveData(scene).latestBonus;
            // Each Prepare switches latestBonus, so after two calls it is back at the first value.
            scene.Run(buffs.Prepare());
            var second = SaveData(scene).latestBonus;
            scene.Run(buffs.Prepare());
            Assert.NotEqual(first, second);
            Assert.Equal(first, SaveData(scene).latestBonus);

            var soldiers = Units(scene, "AbulAbbasSoldier");
            var bonus = Resources.Load<Status>("AbulAbbasDamageBonus");
            // The first two soldiers already carry the bonus, so the damage prepare must choose
            // the third, least buffed one.
            soldiers[0].AddStatus(bonus);
            soldiers[1].AddStatus(bonus);
            var lines = new List<string>();
            // Log lines are captured only around the press, to check the announcement line that
            // goes with the damage prepare.
            Application.LogCallback log = (line, _, _) => lines.Add(line);
            Application.logMessageReceived += log;
            Press(scene, "Damage", prepare: true);
            Application.logMessageReceived -= log;
            Assert.True(soldiers[2].HasStatus(Resources.Load<Status>("AbulAbbasDamagePreview")));
            Assert.Contains("Margaret over AbulAbbasSoldier: His men are getting stronger, take them out!", lines);

            // The 2 damage makes soldier 1 the most hurt, so the berserker prepare marks him alone
            // and clears the damage previews.
            soldiers[1].TakeDamage(2);
            Press(scene, "Berserker", prepare: true);
            var berserker = Resources.Load<Status>("AbulAbbasBerserkerPreview");
            Assert.Equal(new[] { soldiers[1] }, soldiers.Where(s => s.HasStatus(berserker)));
            Assert.DoesNotContain(soldiers, s => s.HasStatus(Resources.Load<Status>("AbulAbbasDamagePreview")));

            // The marked soldier turns berserker on his node with his statuses.
            Press(scene, "Berserker", prepare: false);
            var transformed = Units(scene, "AbulAbbasBerserker").Single();
            Assert.Equal("(7, 6)", transformed.CurrentNode.ToString());
            Assert.True(transformed.HasStatus(bonus));
            Assert.Null(soldiers[1].CurrentNode);
        }

        [Fact]
        public void TheTeleportMarksReachableSpawnsFirstAndLandsOnAMarkedOne()
        {
            using var scene = new Scene("AbulAbbas");
            scene.Start();
            var teleport = Controller.Teleportation;
            // Passing true pools only the spawns reachable from his node, and false pools every
            // spawn; both pools are returned when the using blocks end.
            using (teleport.PoolTargets(true, out var reachable))
            using (teleport.PoolTargets(false, out var all))
            {
                Assert.Equal(new[] { "2", "3" }, reachable.Keys.OrderBy(k => k));
                Assert.Equal(new[] { "2", "3", "4" }, all.Keys.OrderBy(k => k));
            }

            // With three marks, the two spawns his own leads to come first, then the far spawn 4.
            var target = Scene.Field<object>(teleport, "_target");
            // Setting the private targetsCount to 3 makes Prepare mark three spawns; the first two
            // come in either order, so they are sorted before the compare.
            target.GetType().GetField("targetsCount").SetValue(target, 3);
            scene.Run(teleport.Prepare());
            var hits = Hits(scene, "AbulAbbasTeleportStrike");
            Assert.Equal(new[] { "(1, 4)", "(8, 4)" }, hits.Take(2).OrderBy(h => h));
            Assert.Equal("(4, 1)", hits[2]);

            scene.Run(teleport.Perform());
            var landed = Abul(scene).CurrentNode.ToString();
            Assert.Contains(landed, hits);
            // His facing depends on the spawn he lands on: (8, 4) faces left, (1, 4) faces right,
            // and (4, 1) faces up.
            Assert.Equal(landed == "(8, 4)" ? EDirection.LEFT : landed == "(1, 4)" ? EDirection.RIGHT : EDirection.UP, Abul(scene).View.CurrentDirection);
            Assert.Empty(Hits(scene, "AbulAbbasTeleportStrike"));
        }

        [Fact]
        public void SoldiersComeOnlyWhileTheArmyIsNotOverItsCap()
        {
            using var scene = new Scene("AbulAbbas");
            scene.Start();
            var soldier = Resources.Load<EnemySheet>("AbulAbbasSoldier");
            // The two extra soldiers bring the count to 5, so the scene starts with three.
            scene.Run(scene.Data.factory.SpawnEnemy(scene.Graph, soldier, scene.Node(0, 0), default));
            scene.Run(scene.Data.factory.SpawnEnemy(scene.Graph, soldier, scene.Node(1, 0), default));
            Assert.Equal(5, Units(scene, "AbulAbbasSoldier").Count);
            // The first perform calls in one or two soldiers within distance 2 of him; the second
            // adds none, which shows the cap counts the new ones.
            scene.Run(Controller.Spawn.Perform());
            int called = Units(scene, "AbulAbbasSoldier").Count - 5;
            Assert.InRange(called, 1, 2);
            Assert.All(Units(scene, "AbulAbbasSoldier").Skip(5), u => Assert.True(u.CurrentNode.Distance(Abul(scene).CurrentNode) <= 2));

            int count = Units(scene, "AbulAbbasSoldier").Count;
            scene.Run(Controller.Spawn.Perform());
            Assert.Equal(count, Units(scene, "AbulAbbasSoldier").Count);
        }

        [Fact]
        public void SaveThenRestoreKeepsTheTurnOffsetAndTheBonusToPerform()
        {
            using var scene = new Scene("AbulAbbas");
            scene.Start();
            // Forcing a turn before saving means the restore has to bring turnOffset back as 1.
            scene.Run(Controller.ForceTurn());
            var save = scene.Data.table.Save(scene.Graph, scene.Fight.BossInstance);

            // Restoring from JSON goes through the same text form a save file would use; a
            // non-null Perform shows the buffs still hold a bonus to apply.
            scene.Fight.Restore(JsonUtility.ToJson(save));
            Assert.Equal(1, Controller.Turns);
            Assert.Equal(save.abulAbbas.latestBonus, SaveData(scene).latestBonus);
            Assert.NotNull(Scene.Field<AbulBuffs>(Controller, "_buffs").Perform());
        }
    }
}

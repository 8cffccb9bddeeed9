using System.Collections.Generic;
using System.Reflection;
using Example;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bosses.Tests
{
    /// <summary>
    /// Loads a boss's scene as the start does, quietly, and gathers the errors logged meanwhile.
    /// </summary>
    internal sealed class Scene : System.IDisposable
    {
        public readonly Fight Fight;
        public readonly List<string> Errors = new();

        public Scene(string boss)
        {
            Fight = new Fight(boss, _ => { });
            Fight.Load();
            Application.logMessageReceived += OnLog;
        }

        public TacticMapGraph Graph => Fight.Graph;
        public BossScene Data => Fight.Scene;

        public Node Node(int x, int y) => Graph.GetNode(new Vector3Int(x, y, 0), true);

        public CharacterInstance Unit(string name) => Data.playerParty.AllInstances.Find(unit => unit.name == name);

        public void Run(System.Collections.IEnumerator routine) => Fight.Run(routine);

        /// <summary>
        /// A player's attack on the cell, through the scene's attack manager and post-process.
        /// </summary>
        public void Attack(string unit, int x, int y)
        {
            var attacker = Unit(unit);
            using var attack = Data.attackFactory.CreateAttack(Graph, attacker, attacker.CurrentNode, Node(x, y));
            Run(Data.attackManager.Attack(attack));
            Run(Data.attackPostProcess.PostProcess(attack));
        }

        /// <summary>
        /// Init, then the flow's start (Prepare and Turn0), as the start runs them.
        /// </summary>
        public void Start()
        {
            Fight.Step("init", Fight.ThenShowBoss(Data.table.Init(Fight.Ai, Graph, Fight.BossRoom, Fight.BossInstance)));
            Fight.Step("start", Data.start.PostProcess().Wait());
        }

        /// <summary>
        /// An enemy of a new sheet with 5 HP, spawned on the cell through the game's factory.
        /// </summary>
        public CharacterInstance SpawnEnemy(int x, int y)
        {
            var sheet = ScriptableObject.CreateInstance<Rentetor.MetalSlug.LevelBuilding.EnemySheet>();
            JsonUtility.FromJsonOverwrite("{\"_prefab\":\"Soldier\",\"_characteristics\":[{\"characteristic\":\"Health\",\"value\":5}]}", sheet);
            Run(Data.factory.SpawnEnemy(Graph, sheet, Node(x, y), EDirection.LEFT));
            return Data.enemyParty.AllInstances[^1];
        }

        public static T Field<T>(object target, string name)
            => (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type is LogType.Error or LogType.Exception)
            {
                Errors.Add(condition);
            }
        }

        public void Dispose() => Application.logMessageReceived -= OnLog;
    }

    internal static class RoutineExtensions
    {
        /// <summary>
        /// A routine that waits on the handle (a started step).
        /// </summary>
        public static System.Collections.IEnumerator Wait(this object handle)
        {
            yield return handle;
        }
    }
}

using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Bosses;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.TacticMap.UI;
using Rentetor.Tools.Audio;
using Rentetor.Tools.FSM;
using Rentetor.Tools.IMGUI;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// What a boss's scene holds, as the editor would have laid it out: the rooms, the parties and
    /// their units, the boss, the flow's assets, the players' scripted actions and the boss HUD.
    /// </summary>
    public class BossScene : ScriptableObject
    {
        [Serializable]
        public class SUnit
        {
            public CharacterSheet sheet;
            public Vector2Int cell;
            public EDirection direction = EDirection.UP;
        }

        /// <summary>
        /// A player action of a turn: the unit moves along the cells, then attacks the target cell
        /// if it has one.
        /// </summary>
        [Serializable]
        public class SAction
        {
            public int turn;
            public string unit;
            public List<Vector2Int> path = new();
            public bool attack;
            public Vector2Int target;
            /// <summary>
            /// The action is played in the players' turn that follows the boss's turn end (when the
            /// boss's warnings are out) instead of after its turn start.
            /// </summary>
            public bool afterTurnEnd;
            /// <summary>
            /// The player takes the move back once it is made.
            /// </summary>
            public bool cancel;
            /// <summary>
            /// Played before the boss's turn start, while its announced attack still waits.
            /// </summary>
            public bool beforeBoss;
            /// <summary>
            /// The attack aims at the boss's node, wherever it stands then (a boss made of units: the
            /// node of the first of them still on the map).
            /// </summary>
            public bool atBoss;
        }

        public List<TacticMapRoom> rooms = new();
        public int revealedRooms = 1;
        public CharacterParty playerParty;
        public CharacterParty enemyParty;
        public List<SUnit> players = new();
        public List<SUnit> enemies = new();
        public TacticMapFactory factory;
        public BossSheet bossSheet;
        public BossInstance bossPrefab;
        public AbstractBossTable table;
        public TacticMapFlowManager flow;
        public AiController ai;
        public FlowPostProcess start;
        public DelayedHitsListValue delayedHits;
        public PathPostProcess pathPostProcess;
        public AttackFactory attackFactory;
        public AttackManager attackManager;
        public AttackPostProcess attackPostProcess;
        public List<SAction> actions = new();
        /// <summary>
        /// Assets whose state the board shows (what a boss's map sign or tutorial shows).
        /// </summary>
        public List<UnityEngine.Object> watched = new();
        public BaseAdminInterface admin;
        /// <summary>
        /// Objects the scene holds besides the map and the units, such as the announcement player.
        /// </summary>
        public List<GameObject> sceneObjects = new();
        /// <summary>
        /// The flow step run once the players' actions of a turn are done, before the boss ends it.
        /// </summary>
        public FlowPostProcess afterActions;
        /// <summary>
        /// Prefabs holding the transition views the mission's flow plays when the boss dies.
        /// </summary>
        public List<GameObject> transitions = new();
        /// <summary>
        /// The flow step the mission plays when the boss dies (a phase's transition to the next).
        /// </summary>
        public FlowPostProcess bossDeath;
        /// <summary>
        /// The mission being played, once the flow has loaded one in place of the scene's rooms.
        /// </summary>
        public MissionSheetReference mission;
        /// <summary>
        /// The boss HUD: prefabs holding boss UI elements, shown with the boss once it is set up.
        /// </summary>
        public List<GameObject> ui = new();
        /// <summary>
        /// Where the players' attacks are previewed while they aim, for the HUD.
        /// </summary>
        public AttackDamagePreview damagePreview;
        /// <summary>
        /// The fight's node selector, through which an aimed cell gives the node aimed at.
        /// </summary>
        public NodeSelector nodeSelector;
        /// <summary>
        /// The music of the fight.
        /// </summary>
        public AudioEventProvider music;
    }
}

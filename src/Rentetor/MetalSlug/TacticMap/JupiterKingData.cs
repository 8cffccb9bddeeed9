using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// What a save keeps of the three-phase fight: the latest attack picked, the turn offset of
    /// forced turns, the rooms dropped so far and each phase's picks.
    /// </summary>
    [Serializable]
    public struct JupiterKingData
    {
        [Serializable]
        public class P1Attack
        {
            public List<string> randomPicks = new();
            public int hpBeforeNuke;
            public string roomToDropFromId;
        }

        [Serializable]
        public class P1Move
        {
            public List<int> pickedIndexes = new();
            public bool cancelled;
        }

        [Serializable]
        public class P2Move
        {
            public bool movedAtTurnStart;
            public EDirection latestDirection = EDirection.None;
            public EDirection penultimateDirection = EDirection.None;
        }

        public string latestWeaponPick;
        public int turnOffset;
        public List<string> droppedRooms;
        public P1Attack p1Attack;
        public P1Move p1Move;
        public JkP2Attack p2Attack;
        public P2Move p2Move;
        public JkP3Attack p3Attack;

        /// <summary>
        /// Fills what a fresh (default) or loaded save lacks.
        /// </summary>
        public void Init()
        {
            droppedRooms ??= new();
            p1Attack ??= new();
            p1Attack.randomPicks ??= new();
            p1Move ??= new();
            p1Move.pickedIndexes ??= new();
            p2Attack ??= new();
            p2Move ??= new();
            p3Attack ??= new();
            p3Attack.crushPickedIndexes ??= new();
        }
    }

    /// <summary>
    /// Phase 2 picks: how many times each attack was picked, and the health when the nuke was
    /// announced.
    /// </summary>
    [Serializable]
    public class JkP2Attack
    {
        public int laserPicks;
        public int lavaKickPicks;
        public int missilesPicks;
        public int hpBeforeNuke;
    }

    /// <summary>
    /// Phase 3 picks: how many times laser and bombs were picked, and the crush targets picked.
    /// </summary>
    [Serializable]
    public class JkP3Attack
    {
        public int laserPicks;
        public int bombsPicks;
        public List<int> crushPickedIndexes = new();
    }
}

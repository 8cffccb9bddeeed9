using System;
using Rentetor.MetalSlug.Bosses.BigShiee;
using Rentetor.MetalSlug.Bosses.DragonNosuke;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// What a save keeps of the boss: its health, cell and facing; bosses add their own parts.
    /// </summary>
    [Serializable]
    public struct BossData
    {
        public int healthPoints;
        public NullableNode position;
        public EDirection direction;
        public BigShieeData bigShiee;
        public DragonNosukeData dragonNosuke;
        public AbulAbbasData abulAbbas;
        /// <summary>
        /// The step a boss that goes through a cycle of steps is at.
        /// </summary>
        public int state;
        public MayaTotemData mayaTotem;
        public AeshiNeroData aeshiNero;
        public JupiterKingData jupiterKing;
        public PaqarData paqar;

        public BossData(BossInstance boss)
        {
            healthPoints = boss.HealthPoints;
            position = new NullableNode(boss.CurrentNode);
            direction = boss.CurrentDirection;
            bigShiee = default;
        }
    }
}

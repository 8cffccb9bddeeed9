/*
 * Holds the totem boss's runtime state: a pending jump node, a lazily created jump history and a
 * strategy index starting at -1. It also turns the history into NullableNode entries for saving.
 */
using System.Collections.Generic;
using Rentetor.MetalSlug.Bosses.MayaTotem;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;

namespace Rentetor.MetalSlug.Bosses.MayaTotem
{
	internal class MayaTotemInstance : BossInstance
	{
		internal Node JumpNode { get; set; }
		internal List<Node> JumpHistory => _jumpHistory ??= new List<Node>();
		private List<Node> _jumpHistory;
		
		internal int StrategyIndex { get; set; } = -1;

		private List<NullableNode> SavableJumpHistory => _savableJumpHistory ?? (_savableJumpHistory = new List<NullableNode>()); 
		private List<NullableNode> _savableJumpHistory;

		/// <summary>
		/// The same list instance is cleared and refilled on each call, so an earlier result is
		/// overwritten.
		/// </summary>
		internal List<NullableNode> GetSavableJumpHistory()
		{
			List<NullableNode> savableJumpHistory = SavableJumpHistory;
			savableJumpHistory.Clear();
			
			foreach (Node node in JumpHistory)
			{
				savableJumpHistory.Add(new NullableNode(node));
			}

			return savableJumpHistory;
		}
	}
}

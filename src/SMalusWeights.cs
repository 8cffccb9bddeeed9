/*
 * Holds two integer weights, one for enemies and one for destructibles, and Default sets them to 3
 * and 2.
 */
using System;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses {
	[Serializable]
	public struct SMalusWeights {
		public int enemy;
		public int destructible;

		public SMalusWeights(int enemy, int destructible) {
			this.enemy = enemy;
			this.destructible = destructible;
		}

		public static SMalusWeights Default = new SMalusWeights(3, 2);
	}
}

/*
 * Copies a boss's sound parameters from a list of entries, each pairing a boss sheet with a
 * parameter name and value, into the caller's dictionary for every entry whose sheet is the boss's
 * current one.
 */
using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Audio
{
    /// <summary>
    /// The sound parameters each boss plays its sounds with.
    /// </summary>
    [CreateAssetMenu(fileName = "BossAudioParameterTable", menuName = "MetalSlug/Audio/BossAudioParameterTable")]
    public class BossAudioParameterTable : ScriptableObject
    {
        [Serializable]
        private class SParameter
        {
            public BossSheet boss;
            public string parameter;
            public float value;
        }

        [SerializeField] private List<SParameter> _parameters = new();

        public void Fill(BossInstance boss, Dictionary<string, float> parameters)
        {
            foreach (var entry in _parameters)
            {
                if (entry.boss == boss.Sheet)
                {
                    // Writing by index means a name already in the dictionary, or repeated in the
                    // list, is overwritten, so the later entry wins.
                    parameters[entry.parameter] = entry.value;
                }
            }
        }
    }
}

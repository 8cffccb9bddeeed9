using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.Characters
{
    /// <summary>
    /// The animations a character has, by name, each in the orientations it was drawn in. The
    /// clips are named placeholders.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterAnimationsTable", menuName = "MetalSlug/CharacterAnimationsTable")]
    public class CharacterAnimationsTable : ScriptableObject
    {
        [SerializeField] private List<MsAnimation> _animations = new();

        /// <summary>
        /// The animation of that name, or else one whose name differs only in case.
        /// </summary>
        public MsAnimation GetAnim(string name)
            => GetAnimNoFallback(name) ?? _animations.Find(a => string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase));

        public MsAnimation GetAnimNoFallback(string name) => _animations.Find(a => a.name == name);

        /// <summary>
        /// Loads the animation tables of the characters whose names start with the prefix.
        /// </summary>
        public static System.Collections.IEnumerator LoadAsync(string prefix)
        {
            yield break;
        }
    }

    [Serializable]
    public class MsAnimation
    {
        public string name;
        public List<string> orientations = new();

        /// <summary>
        /// The clip drawn in that orientation, or null.
        /// </summary>
        public OrientedMsAnimation GetOrientedAnim(string orientation)
            => orientations.Contains(orientation) ? new OrientedMsAnimation(name, orientation) : null;
    }

    /// <summary>
    /// An animation of a character's table for one facing. Animations are named placeholders.
    /// </summary>
    public class OrientedMsAnimation
    {
        public OrientedMsAnimation(string name) => Name = name;

        public OrientedMsAnimation(string name, string orientation)
        {
            Name = name;
            Orientation = orientation;
        }

        public string Name { get; }
        public string Orientation { get; }

        public override string ToString() => $"{Name}{Orientation}";
    }
}

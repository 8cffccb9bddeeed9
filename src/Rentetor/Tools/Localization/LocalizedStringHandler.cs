using System;
using UnityEngine;

namespace Rentetor.Tools.Localization
{
    /// <summary>
    /// A text shown to the player, by its key. This module carries no string tables: the key is
    /// the text.
    /// </summary>
    [Serializable]
    public class LocalizedStringHandler
    {
        [SerializeField] private string _key;

        public bool IsEmpty => string.IsNullOrEmpty(_key);

        public string GetString(params object[] args) => args == null || args.Length == 0 ? _key : string.Format(_key, args);

        public override string ToString() => GetString();
    }
}

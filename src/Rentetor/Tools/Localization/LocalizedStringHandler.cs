using System;

namespace Rentetor.Tools.Localization
{
    /// <summary>
    /// A text of the game's string tables; here the text itself.
    /// </summary>
    [Serializable]
    public class LocalizedStringHandler
    {
        public string key;

        public override string ToString() => key;
    }
}

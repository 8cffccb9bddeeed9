namespace Values
{
    /// <summary>
    /// A game option read as a bool.
    /// </summary>
    [System.Serializable]
    public class BoolValueRef
    {
        public bool value;

        public static implicit operator bool(BoolValueRef reference) => reference != null && reference.value;
    }
}

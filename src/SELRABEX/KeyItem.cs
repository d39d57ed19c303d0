namespace SELRABEX
{
    /// <summary>
    /// A combo item: a key, the name shown and the object it stands for.
    /// </summary>
    public class KeyItem
    {
        public KeyItem(int key, string name, object value = null)
        {
            Key = key;
            Name = name;
            Value = value;
        }

        public int Key { get; private set; }
        public string Name { get; private set; }
        public object Value { get; private set; }
    }
}

namespace SelsaRix.UI.Forms
{
    /// <summary>
    /// A combo box entry that shows Text and carries Value.
    /// </summary>
    public class ComboboxItem<T>
    {
        public ComboboxItem(T value, string text)
        {
            Value = value;
            Text = text;
        }

        public T Value { get; }

        public string Text { get; }

        public override string ToString()
        {
            return Text;
        }
    }
}

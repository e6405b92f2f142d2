/*
 * Immutable pair of a value and its display label. ToString returns the label, so the mode and
 * source option lists show text instead of the raw value.
 */
namespace App
{
    internal sealed class LabeledValue<T>
    {
        private readonly T value;
        private readonly string label;

        public LabeledValue(T value, string label)
        {
            this.value = value;
            this.label = label;
        }

        public T Value
        {
            get { return value; }
        }

        public string Label
        {
            get { return label; }
        }

        public override string ToString()
        {
            return Label;
        }
    }
}

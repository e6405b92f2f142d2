/*
 * Pairs a connection type code with display text fetched from DisplayLabels on each access;
 * ToString returns that text for list display.
 */
namespace App
{
    internal sealed class ProtocolOption
    {
        private readonly int _code;

        public ProtocolOption(int code)
        {
            _code = code;
        }

        public int Code
        {
            get { return _code; }
        }

        public string Label
        {
            get { return DisplayLabels.GetProfileKindText(Code); }
        }

        public override string ToString()
        {
            return Label;
        }
    }
}

// Stand-in for the Maps host's range of allowed values.
namespace Maps.Common
{
    public class Limits<T>
    {
        public T Min { get; set; }

        public T Max { get; set; }

        public override string ToString() => $"{Min} to {Max}";
    }
}

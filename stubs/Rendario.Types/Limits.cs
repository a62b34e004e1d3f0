// Stand-in for Rendario's range of allowed values.
namespace Rendario.Types
{
    public class Limits<T>
    {
        public T Min { get; set; }

        public T Max { get; set; }

        public override string ToString() => $"{Min} to {Max}";
    }
}

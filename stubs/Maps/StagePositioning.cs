// Stand-in for the Maps host's tiling arithmetic.
using Rendario.Types;

namespace Maps.Common.TilingMath
{
    public static class StagePositioning
    {
        /// <summary>Gets the size of a row (or column) of tiles that overlap by the given percentage: the overlaps counted once.</summary>
        public static Length GetTotalSize(uint tiles, Length tileSize, Percentage overlap) =>
            new Length(tileSize.RawValue * (tiles - ((tiles - 1) * overlap.RawValue / 100)));
    }
}

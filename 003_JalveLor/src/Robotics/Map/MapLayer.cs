/*
 * Holds one square byte grid of a map, tagged with a layer type. GetValue returns the cell at x,
 * y, or null when either coordinate falls outside the grid. Both length methods report the grid's
 * single side length.
 */
using System;

namespace JalveLor.Robotics.Map
{
    public class MapLayer
    {
        public MapLayer(int mapWidthAndHeight)
        {
            Cells = new byte[mapWidthAndHeight, mapWidthAndHeight];
        }

        public byte[,] Cells { get; }

        public MapLayerType Type { get; set; }

        public byte? GetValue(int x, int y)
        {
            if (x >= Cells.GetLength(1) || x < 0 || y >= Cells.GetLength(1) || y < 0) return null;

            return Cells[x, y];
        }

        public int XLength()
        {
            return Cells.GetLength(1);
        }

        public int YLength()
        {
            return Cells.GetLength(1);
        }
    }
}

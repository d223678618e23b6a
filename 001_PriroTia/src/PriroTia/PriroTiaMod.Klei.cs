using System;
using System.Collections.Generic;
using System.Linq;

namespace PriroTia;

/// <summary>
/// The colony game's messages and the cell helpers its effects use to place things near the
/// cursor: cells are numbered row by row, Grid.WidthInCells to a row.
/// </summary>
public partial class PriroTiaMod
{
    /// <summary>Shows title, text and the signed amount (negative for a loss), at the object if given.</summary>
    public static void showMessage(string title, string text, float amount = 0, Transform at = null) =>
        ScreenMessages.Show(title, text, amount, at?.position);

    /// <summary>The cell under the cursor, -1 off the grid.</summary>
    public static int getCursorCell() => Grid.PosToCell(GameCursor.position);

    private static bool IsCell(int cell) => cell >= 0 && cell < Grid.CellCount;

    /// <summary>Not solid: gas, liquid or vacuum.</summary>
    public static bool IsEmpty(int cell) => IsCell(cell) && !Grid.Element[cell].IsSolid;

    /// <summary>The nearest cell within radius (in each direction) that passes, -1 if none does.</summary>
    public static int SearchCell(int cell, int radius, Func<int, bool> pred)
    {
        if (!IsCell(cell)) return -1;
        int width = Grid.WidthInCells, x = cell % width, y = cell / width;
        var found = from dy in Enumerable.Range(-radius, 2 * radius + 1)
                    from dx in Enumerable.Range(-radius, 2 * radius + 1)
                    where x + dx >= 0 && x + dx < width && IsCell(cell + dy * width + dx) && pred(cell + dy * width + dx)
                    orderby dx * dx + dy * dy
                    select cell + dy * width + dx;
        return found.DefaultIfEmpty(-1).First();
    }

    /// <summary>The cells that pass and are joined to the cell (itself included, if it passes) within the given steps.</summary>
    public static List<int> FloodCell(int cell, int steps, Func<int, bool> pred)
    {
        var cells = new List<int>();
        if (!IsCell(cell) || !pred(cell)) return cells;
        cells.Add(cell);
        var edge = new List<int> { cell };
        for (int step = 0; step < steps; step++)
        {
            var next = new List<int>();
            foreach (int c in edge)
            {
                int x = c % Grid.WidthInCells;
                foreach (int n in new[] { x > 0 ? c - 1 : -1, x < Grid.WidthInCells - 1 ? c + 1 : -1, c - Grid.WidthInCells, c + Grid.WidthInCells })
                    if (IsCell(n) && !cells.Contains(n) && pred(n))
                    {
                        cells.Add(n);
                        next.Add(n);
                    }
            }
            edge = next;
        }
        return cells;
    }
}

using System;
using TenTec.Windows.iGridLib;

namespace JaldeNia.UI
{
    /// <summary>
    /// Helpers for grids.
    /// </summary>
    internal static class GridHelpers
    {
        #region Public static methods

        /// <summary>
        /// Removes the selected rows. Returns true when rows were removed.
        /// </summary>
        public static bool RemoveSelectedRows(iGrid grid)
        {
            if (grid.SelectedRows.Count == 0) return false;

            grid.BeginUpdate();
            try
            {
                for (int i = grid.Rows.Count - 1; i >= 0; i--)
                {
                    if (grid.Rows[i].Selected) grid.Rows.RemoveAt(i);
                }
            }
            finally
            {
                grid.EndUpdate();
            }
            return true;
        }

        /// <summary>
        /// Moves the focus on from the grid: to the next control, or the previous one with Shift.
        /// </summary>
        public static void HandleGridTabKey(iGrid grid, Func<bool, bool> processTabKey, bool shift)
        {
            processTabKey(!shift);
        }

        #endregion
    }
}

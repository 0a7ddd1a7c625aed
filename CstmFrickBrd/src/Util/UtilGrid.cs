using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace CstmFrickBrd.Util {
  public static class UtilGrid {
    /// <summary>
    /// Outlines every cell of the grid in the brush. The lines are drawn once the dispatcher is
    /// idle, so the column and row definitions the keys add right after this call are counted.
    /// </summary>
    public static void DrawGridLine(Grid grid, SolidColorBrush brush) {
      grid.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)(() => {
        var cols = Math.Max(1, grid.ColumnDefinitions.Count);
        var rows = Math.Max(1, grid.RowDefinitions.Count);
        for (int col = 0; col < cols; col++) {
          for (int row = 0; row < rows; row++) {
            var line = new Border {
              BorderBrush = brush,
              BorderThickness = new Thickness(0.5),
              IsHitTestVisible = false,
            };
            Grid.SetColumn(line, col);
            Grid.SetRow(line, row);
            grid.Children.Add(line);
          }
        }
      }));
    }
  }
}

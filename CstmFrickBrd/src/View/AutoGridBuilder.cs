/*
 * Builds the keys of the main screen from the key config. Exec flattens all groups into one list,
 * grows the main grid to the highest key position and asks the chosen builder for one element per
 * key. The builders lay out TextBlock labels from a key's centre and flick values. The layouts are
 * a 3×3 cross, the centre beside a column of flicks, or the centre alone, and the mixed builders
 * pick one by whether the key has any flick label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CstmFrickBrd.Model;

namespace CstmFrickBrd.View {
    /// <summary>
    /// キー設定からメイン画面のキーを自動で作る。
    /// The design's MainGrid Tag picks the builder; each builder makes the labels of one key.
    /// </summary>
    public class AutoGridBuilder {
        /// <summary>Style keys the key design (Save.Data.KeyDesignXaml) defines.</summary>
        private const string StyleCenter = "KeyCenterLabel";
        private const string StyleFlick = "KeyFlickLabel";

        /// <summary>
        /// Gives the grid the columns and rows the keys' positions need and puts, for every group
        /// and key, one element named L_{group}_{x}_{y} in that cell. All start hidden; the
        /// current group's are shown by the controller.
        /// </summary>
        public void Exec(Window window, MainWindow controller, Grid mainGrid,
            Dictionary<Tuple<string, int, int>, PointInfo> table, ConfigGroup[] groups,
            Func<Window, ConfigGroupKey, FrameworkElement> builder) {
            // All groups share one grid, so the group name is kept with each key to tell apart
            // layers on the same cell.
            var keys = groups.SelectMany(g => g.Keys.Select(k => new { Group = g.Name, Key = k })).ToList();
            // With no keys the grid stays as the design made it; Max below would throw on an empty
            // list.
            if (keys.Count == 0) {
                return;
            }
            // Columns are only added, never removed: with X values 0 to 4 and one design column,
            // four are added to reach five.
            while (mainGrid.ColumnDefinitions.Count <= keys.Max(k => k.Key.Position.X)) {
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition());
            }
            while (mainGrid.RowDefinitions.Count <= keys.Max(k => k.Key.Position.Y)) {
                mainGrid.RowDefinitions.Add(new RowDefinition());
            }
            foreach (var k in keys) {
                var element = builder(window, k.Key);
                // A key of group "kana" at (2,1) gets the name L_kana_2_1; ChangeFontSize in
                // UtilWindow finds key elements by the L_ prefix.
                element.Name = String.Format("L_{0}_{1}_{2}", k.Group, k.Key.Position.X, k.Key.Position.Y);
                element.Visibility = Visibility.Hidden;
                Grid.SetColumn(element, k.Key.Position.X);
                Grid.SetRow(element, k.Key.Position.Y);
                mainGrid.Children.Add(element);
            }
        }

        /// <summary>
        /// 中央と上下左右を十字に並べる。
        /// </summary>
        public static FrameworkElement BuildCross(Window window, ConfigGroupKey key) {
            // Three equal columns and rows: the centre goes in cell (1,1) and each flick in the
            // cell on its side.
            var grid = new Grid();
            for (int i = 0; i < 3; i++) {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.RowDefinitions.Add(new RowDefinition());
            }
            AddLabel(window, grid, StyleFlick, key.Up, 1, 0);
            AddLabel(window, grid, StyleFlick, key.Left, 0, 1);
            AddLabel(window, grid, StyleCenter, key.Center, 1, 1);
            AddLabel(window, grid, StyleFlick, key.Right, 2, 1);
            AddLabel(window, grid, StyleFlick, key.Down, 1, 2);
            return grid;
        }

        /// <summary>
        /// 中央の横にフリックの文字を並べる。
        /// </summary>
        public static FrameworkElement BuildEnum(Window window, ConfigGroupKey key) {
            var grid = new Grid();
            // The centre takes two thirds of the width, and the flicks share the last third.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            AddLabel(window, grid, StyleCenter, key.Center, 0, 0);
            var list = new UniformGrid { Columns = 1 };
            // Only flicks with label text get a row in the single-column UniformGrid, so a key
            // with two such flicks splits the column into halves.
            foreach (var flick in Flicks(key).Where(f => LabelText(f) != "")) {
                list.Children.Add(MakeLabel(window, StyleFlick, flick));
            }
            Grid.SetColumn(list, 1);
            grid.Children.Add(list);
            return grid;
        }

        /// <summary>
        /// 中央の文字だけ。
        /// </summary>
        public static FrameworkElement BuildCenterOnly(Window window, ConfigGroupKey key) {
            var grid = new Grid();
            AddLabel(window, grid, StyleCenter, key.Center, 0, 0);
            return grid;
        }

        /// <summary>
        /// フリックのあるキーは十字、ないキーは中央だけ。
        /// </summary>
        public static FrameworkElement BuildAutoMix1(Window window, ConfigGroupKey key) {
            return HasFlick(key) ? BuildCross(window, key) : BuildCenterOnly(window, key);
        }

        /// <summary>
        /// フリックのあるキーは列挙、ないキーは中央だけ。
        /// </summary>
        public static FrameworkElement BuildAutoMix2(Window window, ConfigGroupKey key) {
            return HasFlick(key) ? BuildEnum(window, key) : BuildCenterOnly(window, key);
        }

        /// <summary>
        /// This order, Up, Left, Right, Down, is the top-to-bottom order of the flicks in
        /// BuildEnum.
        /// </summary>
        private static IEnumerable<ConfigKeyValue> Flicks(ConfigGroupKey key) {
            return new[] { key.Up, key.Left, key.Right, key.Down };
        }

        private static bool HasFlick(ConfigGroupKey key) {
            // A direction with a Code but no Value or Preview has no label text, so it does not
            // count as a flick here.
            return Flicks(key).Any(f => LabelText(f) != "");
        }

        /// <summary>
        /// The preview's text rules: the Preview text over the Value, braces dropped.
        /// </summary>
        private static string LabelText(ConfigKeyValue value) {
            // Example: Value "{ENTER}" with no Preview shows ENTER; a null value or a null Value
            // gives an empty label.
            if (!string.IsNullOrEmpty(value?.Preview)) {
                return value.Preview;
            }
            return value?.Value?.Replace("{", "").Replace("}", "") ?? "";
        }

        /// <summary>
        /// When the key design lacks the style, TryFindResource gives null and the label keeps the
        /// default TextBlock look.
        /// </summary>
        private static TextBlock MakeLabel(Window window, string style, ConfigKeyValue value) {
            return new TextBlock {
                Text = LabelText(value),
                Style = window.TryFindResource(style) as Style,
            };
        }

        private static void AddLabel(Window window, Grid grid, string style, ConfigKeyValue value, int col, int row) {
            var label = MakeLabel(window, style, value);
            Grid.SetColumn(label, col);
            Grid.SetRow(label, row);
            grid.Children.Add(label);
        }
    }
}

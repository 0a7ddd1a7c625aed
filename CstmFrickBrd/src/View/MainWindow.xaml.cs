/*
 * Runs a touch flick keyboard window: it builds key cells from the configured groups, turns
 * touches on those cells into key sends, and keeps a preview window, a touch pad form and font
 * sizes in step with the main window. A touch goes down on a cell border and is recorded per touch
 * device. It then ends either as a tap, where lifting on the same cell sends the center key, or as
 * a flick, where leaving the cell sends the side key in the direction of the larger offset from
 * the cell's center. Keys configured for long press also start a repeat timer. The active group in
 * currentState decides both which labels are visible and which table entries a touch resolves to,
 * and SwitchLang cycles it through langList. BuildGrid polls until InitImeMode has set
 * currentState, MakePointsTable must fill the table before BuildPreviewWindow registers preview
 * info, and a background loop applies pending resizes about once a second until Finish clears
 * live.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CstmFrickBrd.Model;
using static CstmFrickBrd.Model.Save;
using CstmFrickBrd.Util;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace CstmFrickBrd.View {
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public class MainWindow {

        #region private members

        /// <summary>
        /// Keyed by (group name, grid column, grid row). It is filled once by MakePointsTable from
        /// the configuration and read by FindGridTable, which throws when a key has no entry.
        /// </summary>
        private Dictionary<Tuple<string, int, int>, PointInfo> table = new Dictionary<Tuple<string, int, int>, PointInfo>();

        /// <summary>
        /// Records which element each finger went down on. ExecTouchDown writes it, and ExecTouchUp
        /// and ExecTouchLeave read and remove the entry, so a lift or leave is judged against the
        /// element of the original press.
        /// </summary>
        private Dictionary<TouchDevice, FrameworkElement> touchingMap = new Dictionary<TouchDevice, FrameworkElement>();

        /// <summary>
        /// Ordered (group name, IME mode) pairs in configuration order, cycled by SwitchLang. It
        /// stays empty until MakeLangList runs, and then SwitchLang only logs and returns false.
        /// </summary>
        private List<Tuple<string, ImeMode>> langList = Enumerable.ToList(Enumerable.Empty<Tuple<string, ImeMode>>());

        /// <summary>
        /// The active group. Item1 selects which "L_" labels are shown and which table entries
        /// touches resolve to, and Item2 is compared with the system IME state. It is null until
        /// InitImeMode sets it.
        /// </summary>
        private Tuple<string, ImeMode> currentState;

        /// <summary>
        /// Created in BuildPreviewWindow and then used by every touch handler and by the location
        /// handler to show, hide and move the preview.
        /// </summary>
        private PreviewController previewCtrl;

        private Window window;

        private SettingForm settingForm;

        /// <summary>
        /// Created with the object, shown once and then hidden in InitComponent, and later toggled
        /// by MouseFormToggle and placed by SetTouchPadLocation.
        /// </summary>
        private TouchPadForm touchPad = new TouchPadForm();

        private Button SwitchLangButton;

        private Button MinButton;

        private Button CloseButton;

        private Button SettingButton;

        private Button MouseButton;

        /// <summary>
        /// Holds the repeat timers started by WatchLongPress, so StopTimers can stop every pending
        /// repeat at once.
        /// </summary>
        private List<DispatcherTimer> pressTimerList = new List<DispatcherTimer>();

        /// <summary>
        /// Cache of MainGrid children whose names start with "L_", set by BuildCacheBorders.
        /// ChangeVisibleGridInternals walks it and needs it to be non-null.
        /// </summary>
        private FrameworkElement[] gridChildren;

        /// <summary>
        /// Holds the task started by StartBackGroundThread for the resize loop.
        /// </summary>
        private Task taskFontStretch;

        /// <summary>
        /// 実行変数。
        /// </summary>
        private bool live = true;
        #endregion

        #region public members

        public Grid FirstGrid { get; set; }

        public Grid MainGrid { get; set; }

        public WinApiFormAspect AspectRate { get; set; }
        /// <summary>
        /// Dirty flag polled by ChangeLoopSize. ChangeFontSize and StartBackGroundThread set it,
        /// and the loop clears it before each resize pass. Its initial true value makes the first
        /// pass resize.
        /// </summary>
        public bool isFormSizeChanged = true;

        /// <summary>
        /// The last window size ChangeFontSize has seen. It lets repeated SizeChanged events with
        /// the same size skip marking a resize.
        /// </summary>
        public Size PrevWindowSize { get; set; }

        /// <summary>
        /// The last key sent other than code 1080, so Rerun can resend it.
        /// </summary>
        public KeyInfo PrevKeyInfo { get; private set; }

        #endregion

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="window">MainWindow</param>
        public MainWindow(Window window) {
            Log.Debug(Def.S_FSTART);
            // The constructor only stores the window and hooks ContentRendered. Grid, table,
            // preview and event wiring happen through the public Build, Make and Init methods.
            this.window = window;
            window.ContentRendered += Window_Loaded;
        }

        /// <summary>
        /// ロード完了。
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        private void Window_Loaded(object sender, EventArgs e) {
            // Init has no body, so this only routes any startup exception to a shown message.
            UtilExcept.CatchAndShow(
                () => Init()
                , ex => "起動処理に失敗しました。エラー内容=" + ex.Message
                );
        }

        /// <summary>
        /// ウインドウが閉じられる前に発生
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        private void Window_Closing(object sender, EventArgs e) {
            // This handler is attached in InitEventHandler, so a close before InitComponent has
            // run on the dispatcher does not save positions.
            UtilExcept.CatchAndShow(
                () => Finish()
                , ex => "保存データの書き込みに失敗しました。ウインドウ位置・サイズが保存できませんでした。エラーの内容=" + ex.Message
                );
        }

        #region GUI イベントハンドラ

        /// <summary>
        /// [言語切り替えボタンのクリックイベント]
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        private void Button_Click_Switch_Lang(object sender, RoutedEventArgs e) {
            // Sends virtual key 25, the same code SendKeyKanji uses. The no-op callback means the
            // title flag colors are not updated here, and currentState and the visible group stay
            // unchanged.
            UtilExcept.Catch(
                () => UtilKeys.SendVirtualKey(25, false, (a, b) => { return; }),
                "言語切り替えボタンを検知。"
                );
        }

        /// <summary>
        /// [設定ボタンのクリックイベント]
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        private void Button_Click_Setting(object sender, RoutedEventArgs e) {
            UtilExcept.Catch(
                () => ShowSettingForm(),
                "設定ボタン押下を検知。"
                );
        }

        /// <summary>
        /// 設定フォームの表示（すでに表示しているなら、設定フォームをアクティブ化する）。
        /// </summary>
        private void ShowSettingForm() {
            // At most one settings form exists at a time. While it is open a second click does
            // nothing, and clearing the field on Closed lets the next click create a new one.
            if (settingForm == null) {
                settingForm = new SettingForm(window, this, previewCtrl, touchPad);
                settingForm.Closed += this.SettingForm_Closed;
                settingForm.Show();
            }
        }

        /// <summary>
        /// 設定フォームが閉じられた時のイベントハンドラ。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingForm_Closed(object sender, EventArgs e) {
            // Resetting to null is what allows ShowSettingForm to open a fresh form later.
            settingForm = null;
        }

        /// <summary>
        /// [最小化ボタンのクリックイベント]
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        private void Button_Click_Min(object sender, RoutedEventArgs e) {
            UtilExcept.Catch(
                () => RunMinimize(),
                "最小化ボタン押下を検知。"
            );
        }

        /// <summary>
        /// [終了ボタンのクリックイベント]
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        private void Button_Click_Close(object sender, RoutedEventArgs e) {
            UtilExcept.Catch(
                () => Close(),
                "終了ボタン押下を検知。"
            );
        }
        #endregion

        /// <summary>
        /// キーが押された時の処理。
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        private void gridLabel_TouchDown(object sender, TouchEventArgs e) {
            // Each touch handler wraps its work so an exception is logged under a short tag
            // instead of escaping the WPF event.
            UtilExcept.Catch(
                () => ExecTouchDown(sender, e)
                , "<TD>"
                );
        }

        /// <summary>
        /// キーから指が外れた時の処理。
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        private void gridLabel_TouchLeave(object sender, TouchEventArgs e) {
            UtilExcept.Catch(
                () => ExecTouchLeave(sender, e)
                , "<TL>"
                );
        }

        /// <summary>
        /// キーが離された時の処理。
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        private void gridLabel_TouchUp(object sender, TouchEventArgs e) {
            UtilExcept.Catch(
                () => ExecTouchUp(sender, e)
                , "<TU>"
                );
        }

        /// <summary>
        /// ウインドウのサイズが変更された時の処理。
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e) {
            UtilExcept.Catch(
                () => ChangeSize(sender, e)
            );
        }

        /// <summary>
        /// スリープやウェイクアップと言った、電源モードが変化したときの処理。
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e) {
            UtilExcept.Catch(
                () => {
                    // Clearing Topmost and setting it again makes the window re-assert its topmost
                    // placement after sleep or wake.
                    window.Topmost = false;
                    window.Topmost = true;
                }
            );
        }

        /// <summary>
        /// ウィンドウ位置が変更されたときの処理。
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        private void Window_LocationChanged(object sender, EventArgs e) {
            UtilExcept.CatchAndShow(
                () => {
                    // Keeps the preview window at the same top-left as the main window whenever
                    // the main window moves.
                    previewCtrl.MoveSynch(window.Top, window.Left);
                },
                ex => ex.Message
            );
        }

        /// <summary>
        /// キーを押してから一定時間後に起こるイベント。
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        private void PressTimer_Tick(object sender, EventArgs e) {
            // The timer's Tag carries the PointInfo of the pressed key, and OnLongPress reads it.
            UtilExcept.CatchAndShow(
                () => OnLongPress(sender, e),
                ex => ex.Message
            );
        }

        /// <summary>
        /// タッチイベントのデバイスが無くなるときのイベントハンドラ
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        private void TouchDevice_Deactivated(object sender, EventArgs e) {
            // Stops repeat timers when the touch device goes away, so a long press ends even if no
            // TouchUp reaches a cell.
            UtilExcept.CatchAndShow(
                () => StopTimers(),
                ex => ex.Message
            );
        }

        /// <summary>
        /// マウスボタンがクリックされた時の処理。
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        private void MouseButton_Click(object sender, RoutedEventArgs e) {
            // Shows or hides the touch pad form and re-anchors it above the window.
            UtilExcept.CatchAndShow(
                () => MouseFormToggle(),
                ex => ex.Message
            );
        }

        #region BuildAll関数

        /// <summary>
        /// 初期化処理。
        /// </summary>
        void Init() {
            //ここにコードを書いてはいけない。
            //Windowが生成されていないため、FindName()などが使えない。
        }

        /// <summary>
        /// Order matters here. Grid lines and the automatic layout come first, then the "L_" cache,
        /// then visibility for the active group, and finally the resize loop. As an async void
        /// method it returns to its caller at the first await.
        /// </summary>
        public async void BuildGrid() {
            Log.Debug(Def.S_FSTART);
            var groups = AppData.Conf.Groups;
            SetGridLine();

            BuildAutoGrid(groups);

            BuildCacheBorders();

            // Polls every 50 ms until InitImeMode has set currentState. If it is never set, the
            // method never continues past this point.
            while (currentState == null) {
                await Task.Delay(50);
            }
            // This must follow BuildCacheBorders, because it walks gridChildren, which is null
            // before that call.
            ChangeVisibleGridInternals();

            StartBackGroundThread();

            Log.Debug(Def.S_FEND);
        }

        public void BuildAutoGrid(ConfigGroup[] groups) {
            // The layout is chosen from MainGrid's Tag text. A missing grid or Tag gives an empty
            // string, which matches no design.
            string design = MainGrid?.Tag?.ToString() ?? "";
            AutoGridBuilder agb = new AutoGridBuilder();
            // The checks run in order and the first substring match wins. For example, Tag
            // "AutoCrossDesign" uses BuildCross, and a Tag matching none of the names builds
            // nothing.
            if (design.Contains("AutoCrossDesign")) {
                agb.Exec(window, this, MainGrid, this.table, groups, AutoGridBuilder.BuildCross);
            }
            else if (design.Contains("AutoNormalDesign")) {
                agb.Exec(window, this, MainGrid, this.table, groups, AutoGridBuilder.BuildEnum);
            }
            else if (design.Contains("AutoCenterOnlyDesign")) {
                agb.Exec(window, this, MainGrid, this.table, groups, AutoGridBuilder.BuildCenterOnly);
            }
            else if (design.Contains("AutoMix1")) {
                agb.Exec(window, this, MainGrid, this.table, groups, AutoGridBuilder.BuildAutoMix1);
            }
            else if (design.Contains("AutoMix2")) {
                agb.Exec(window, this, MainGrid, this.table, groups, AutoGridBuilder.BuildAutoMix2);
            }
        }

        public void BuildCacheBorders() {
            // Keeps only elements whose names start with "L_". The "B_" touch borders added by
            // BuildTouchEvent are excluded, so visibility changes never hide them.
            gridChildren =
                Enumerable.ToArray(
                    Enumerable.Where(
                        Enumerable.Cast<FrameworkElement>(MainGrid.Children)
                    , c => c.Name.StartsWith("L_")));
        }

        IEnumerable<System.Drawing.Point> MakePoints() {
            Log.Debug(Def.S_FSTART);
            // Produces every grid cell in column-major order. With 3 columns and 2 rows this gives
            // (0,0),(0,1),(1,0),(1,1),(2,0),(2,1).
            int[] cols = Enumerable.ToArray(Enumerable.Range(0, MainGrid.ColumnDefinitions.Count));
            int[] rows = Enumerable.ToArray(Enumerable.Range(0, MainGrid.RowDefinitions.Count));

            return Enumerable.SelectMany(cols, col => rows, (col, row) => (new System.Drawing.Point(col, row)));
        }

        /// <summary>
        /// タッチイベント周りを作る。
        /// </summary>
        public void BuildTouchEvent() {
            IEnumerable<System.Drawing.Point> points = MakePoints();
            foreach (var point in points) {
                // One border per cell receives the touches. Its brush is non-null so the border is
                // hit-tested, and alpha 1 keeps it almost invisible.
                Border b = new Border {
                    Name = String.Format("B_{0}_{1}", point.X, point.Y),
                    Background = new SolidColorBrush(Color.FromArgb(0x01, 0x00, 0x00, 0x00)), 
                };
                b.TouchDown += gridLabel_TouchDown;
                b.TouchLeave += gridLabel_TouchLeave;
                b.TouchUp += gridLabel_TouchUp;
                // Z-index 9 stacks the border above cell content with a lower z-index, so touches
                // land on it rather than on the labels.
                Panel.SetZIndex(b, 9);
                MainGrid.Children.Add(b);

                // The border's column and row are what FindGridTable later reads to find the key,
                // so they must equal the cell point.
                Grid.SetColumn(b, point.X);
                Grid.SetRow(b, point.Y);
            }
        }

        /// <summary>
        /// ポイント一覧表を作る。
        /// </summary>
        public void MakePointsTable() {
            Log.Debug(Def.S_FSTART);

            // The table is built only once, so a later call does not pick up changed
            // configuration.
            if (table.Count != 0) {
                return; //二回目は作らない。
            }

            var tupleSum =
            from grp in AppData.Conf.Groups
            from confKey in grp.Keys
            select new { GrpName=grp.Name, X=confKey.Position.X, Y=confKey.Position.Y, Val= confKey };
            // ToDictionary throws if two keys in the same group share a position. For example,
            // group "kana" with two keys at (1,2) would both map to the same ("kana",1,2) key.
            table = tupleSum.ToDictionary(e => new Tuple<string, int, int>(e.GrpName, e.X, e.Y), e => new PointInfo(e.Val));
        }

        /// <summary>
        /// テキストボックスの背景色と文字を画面に表示できるように変更する。
        /// </summary>
        private void ChangeVisibleGridInternals() {
            Log.Trace(Def.S_FSTART);

            // The first pass hides all descendants of every cached label. The second pass shows
            // only the labels of the active group and their descendants.
            foreach (var child in gridChildren) {
                UtilWpf.RunAllChild(child, ele => {
                    if (ele is FrameworkElement fwel) {
                        // Every descendant is hidden except those tagged "AlwaysVisible", so only
                        // the current group's labels, shown below, stay on screen.
                        if (UtilWindow.ContainsTag(fwel, "AlwaysVisible") != null) {
                            return;
                        }
                        fwel.Visibility = Visibility.Hidden;
                    }
                });
            }
            // Matches by substring of the name. For example, group "en" selects elements named
            // like "L_en_0_1".
            var children = gridChildren.Where(c => c.Name.Contains("L_" + currentState.Item1 + "_"));
            foreach (var child in children) {
                var column = (int)child.GetValue(Grid.ColumnProperty);
                var row = (int)child.GetValue(Grid.RowProperty);
                child.Visibility = Visibility.Visible;
                UtilWpf.RunAllChild(child, ele => {
                    if (ele is FrameworkElement fwel) {
                        fwel.Visibility = Visibility.Visible;
                    } 
                });
            }
            Log.Debug("child count=" + MainGrid.Children.Count);
        }

        /// <summary>
        /// キーが押された時の処理。
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        private void ExecTouchDown(object sender, TouchEventArgs e) {
            // Stopping timers first means a new press cancels any repeat still running from an
            // earlier long press.
            StopTimers();
            e.TouchDevice.Deactivated += TouchDevice_Deactivated;
            var touchDownTBox = sender as FrameworkElement;
            Log.Debug("<TD> label.name=" + touchDownTBox?.Name);
            // Stores the pressed element under this finger so the later up or leave resolves
            // against it.
            touchingMap[e.TouchDevice] = touchDownTBox;
            Log.Trace("TouchDevice.Id = " + e.TouchDevice.Id);
            // The sender is a cell border, so the lookup uses its grid position within the active
            // group. A missing entry throws.
            var point = FindGridTable(currentState, touchDownTBox, table);

            // Only keys whose configuration enables long press start the delayed repeat watch.
            if (point.KeyInfo.LongPress) {
                WatchLongPress(e.TouchDevice, touchDownTBox);
            }
            // Shows the preview for the pressed key at the touch, attached to the main window.
            previewCtrl.ShowPreviewWindow(point, Visibility.Visible, e, window);
        }

        /// <summary>
        /// キーが離された時の処理。
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        public void ExecTouchUp(object sender, TouchEventArgs e) {
            // Any release ends repeats and hides the preview before the key is resolved.
            StopTimers();
            previewCtrl.Hidden();
            FrameworkElement touchDown;
            // Reads and then drops the press record, so each recorded press is consumed once.
            touchingMap.TryGetValue(e?.TouchDevice, out touchDown);
            touchingMap.Remove(e?.TouchDevice);
            // The key is looked up from the element where the press began, not from where the
            // finger lifted.
            PointInfo point = FindGridTable(currentState, touchDown, table);
            var touchUp = sender as FrameworkElement;
            // Only a lift on a different, non-null element is ignored. A null sender gives null,
            // which is not false, so a lift with a null sender still sends.
            if (touchUp?.Equals(touchDown) == false) {
                return; //キーが色々なキーを跨いでいるか、engine外でキーが上げられた時は入力を処理しない。
            }
            var key = point.KeyInfo;
            // A tap sends the center key, copying its code, press flag, value, launch path and
            // arguments into a new KeyInfo.
            SendKey(new KeyInfo(key.Center.Code, key.Center.Press, key.Center.Value, key.Center.Launch, key.Center.Args));
        }

        /// <summary>
        /// キーから指が外れた時の処理。
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        public void ExecTouchLeave(object sender, TouchEventArgs e) {
            // Leaving the cell counts as a flick. It ends repeats, hides the preview and consumes
            // the press record, just as a lift does.
            StopTimers();
            previewCtrl.Hidden();
            FrameworkElement touchDown;
            touchingMap.TryGetValue(e?.TouchDevice, out touchDown);
            touchingMap.Remove(e?.TouchDevice);
            var key = FindGridTable(currentState, touchDown, table).KeyInfo;
            //今回指が存在している場所
            //タッチ座標を得る。
            double x, y;
            // Yields the finger's offset from the center of the pressed element. Positive x means
            // right and positive y means down.
            CalcDistance(e, touchDown, out x, out y);
            // The axis with the larger absolute offset decides the direction. For example, x=30,
            // y=-10 sends Right, and x=-5, y=-20 sends Up. Equal magnitudes fall to the vertical
            // branch, so x=0, y=0 sends Down.
            if (Math.Abs(x) > Math.Abs(y)) {
                if (x >= 0) {
                    SendKey(new KeyInfo(key.Right.Code, key.Right.Press, key.Right.Value, key.Right.Launch, key.Right.Args));
                } else {
                    SendKey(new KeyInfo(key.Left.Code, key.Left.Press, key.Left.Value, key.Left.Launch, key.Left.Args));
                }
            } else {
                if (y >= 0) {
                    SendKey(new KeyInfo(key.Down.Code, key.Down.Press, key.Down.Value, key.Down.Launch, key.Down.Args));
                } else {
                    SendKey(new KeyInfo(key.Up.Code, key.Up.Press, key.Up.Value, key.Up.Launch, key.Up.Args));
                }
            }
        }

        private static PointInfo FindGridTable(Tuple<string, ImeMode> ime, FrameworkElement touchDownTBox, Dictionary<Tuple<string, int, int>, PointInfo> tbl) {
            Log.Trace(Def.S_FSTART);

            // Reads the Grid attached column and row of the element. For example, group "kana" at
            // column 2, row 1 gives the key ("kana",2,1).
            var column = (int)touchDownTBox.GetValue(Grid.ColumnProperty);
            var row = (int)touchDownTBox.GetValue(Grid.RowProperty);
            var key = new Tuple<string, int, int>(ime.Item1, column, row);
            Log.Trace(key.ToString());
            PointInfo item;
            tbl.TryGetValue(key, out item);
            Log.Trace("table 検索結果=" + ObjectDumper.Dump(item));
            // A touch on a cell with no configured key ends here with an exception, which the
            // touch handler wrappers catch and log.
            if (item == null) {
                throw new Exception("Internal Error. Bug. Element not found in table.");
            }
            return item;
        }

        /// <summary>
        /// グリッド画面を作る。
        /// </summary>
        private void SetGridLine() {
            Log.Debug(Def.S_FSTART);
            // Grid lines are drawn only when the "GridLine" resource is a SolidColorBrush. Any
            // failure while drawing is rethrown as InvalidOperationException with the original
            // inner exception.
            if (window.Resources["GridLine"] is SolidColorBrush brush) {
                try {
                    UtilGrid.DrawGridLine(MainGrid, brush);
                } catch (Exception e) {
                    throw new InvalidOperationException("設定ファイルからArgbが取得出来ませんでした", e);
                }
            }
        }

        #endregion

        /// <summary>
        /// ウインドウサイズの監視スレッドを開始する。
        /// </summary>
        public void StartBackGroundThread() {
            // ChangeLoopSize is async void, so this task completes at the loop's first await
            // rather than when the loop ends.
            taskFontStretch = Task.Run(() => this.ChangeLoopSize());
            // Marks a resize pending so the first loop pass lays out fonts and panels.
            isFormSizeChanged = true;
        }

        /// <summary>
        /// 背景画像を作る。
        /// </summary>
        public void BuildPicture() {

            Log.Debug(Def.S_FSTART);
            // Starts as an empty image, so an empty picture name, or a load failure caught below,
            // still assigns a blank Source.
            BitmapImage bmp = new BitmapImage();
            UtilExcept.CatchAndShow(
                 () => {
                     if (string.IsNullOrEmpty(Data.MainFormPicture)) {
                         return;
                     }
                     // The path is joined as picture directory, a backslash and the file name, and
                     // treated as a relative Uri.
                     bmp = new BitmapImage(new Uri(UtilConfDir.PictureDir + "\\" + Data.MainFormPicture, UriKind.Relative));
                     // Freezing makes the bitmap usable from the dispatcher thread in the Invoke
                     // below.
                     bmp.Freeze();
                 },
                ex => ex.ToString()
            );
            // The Source is set through the window's dispatcher so the UI element is touched on
            // its own thread. A window without a "BgImage" element is left unchanged.
            window.Dispatcher.Invoke(() => {
                UtilExcept.CatchAndShow(
                    () => {
                        var image = window.FindName("BgImage");
                        if (image == null) {
                            return;
                        }
                        (image as Image).Source = bmp;
                    },
                    ex => ex.ToString()
                );
            });
            Log.Debug(Def.S_FEND);

        }

        /// <summary>
        /// プレビューウインドウを作る。
        /// </summary>
        public void BuildPreviewWindow() {
            UtilExcept.CatchAndShow(
               () => {
                   //プレビューウインドウを作る。
                   var fileName = Data.PreviewDesignXaml;
                   // Loads the preview window from a XAML file in the preview design directory.
                   // The file name comes from Data.PreviewDesignXaml.
                   var wnd = UtilConfDir.ReadXaml(Path.Combine(UtilConfDir.PreviewDesignXamlDir, fileName)) as Window;

                   previewCtrl = new PreviewController(wnd) { Topmost = true };

                   // Registers preview info for each table entry, so MakePointsTable must already
                   // have filled the table. An empty table registers nothing.
                   MakePreviewWindowInfo();

                   // Opens the preview hidden at the main window's current top-left.
                   previewCtrl.ShowHidden(window.Top, window.Left);
               },
               ex => ex.ToString()
            );

        }

        /// <summary>
        /// ［ユーザー設定ファイル］から［Window/TouchPadForm］に設定値を上書きする。
        /// </summary>
        public void LoadPosition() {
            // Applies the saved settings from memory to the window and the touch pad. Finish saves
            // them back on close.
            UserConfToObj.LoadMemoryToObj(window, touchPad);
        }

        /// <summary>
        /// 言語リストを作る。
        /// </summary>
        public void MakeLangList() {
            Log.Debug(Def.S_FSTART);
            // Keeps the configuration order, which is the cycle order SwitchLang follows.
            langList = Enumerable.ToList(AppData.Conf.Groups).ConvertAll(
                e => new Tuple<string, ImeMode>(e.Name, UtilImeMode.StrToImeMode(e.ImeMode))
                );
        }

        /// <summary>
        /// 画面の制御情報を作る。
        /// </summary>
        public void InitComponent() {
            Log.Debug(Def.S_FSTART);
            // Returns at once. The button lookups, window flags, touch pad show, aspect helper and
            // event wiring run later on the UI thread, so those fields stay null until then.
            Task.Run(() => {
                return window.Dispatcher.InvokeAsync(() => {
                    Log.Debug(Def.S_FSTART + ":Dispatcher.InvokeAsync");
                    SwitchLangButton = (window.FindName("SwitchLangButton") as Button);
                    MinButton = (window.FindName("MinButton") as Button);
                    CloseButton = (window.FindName("CloseButton") as Button);
                    SettingButton = (window.FindName("SettingButton") as Button);
                    MouseButton = (window.FindName("MouseButton") as Button);
                    window.ShowInTaskbar = true;
                    // Applies the not-active style to the window handle via WinApi, together with
                    // ShowActivated false below.
                    WinApi.SetNotActiveWindow(new WindowInteropHelper(window).Handle);
                    window.ShowActivated = false;
                    //touchPadはフォーカス奪われるとキーマウスだけ後から操作出来るようにならない。
                    touchPad.Show();  // Formアクティブ化 
                    // The touch pad is shown once and then hidden right away, so it starts
                    // invisible until MouseFormToggle.
                    touchPad.Visible = false;
                    // The aspect helper re-reads Data.MainWindowAspectRateFixed through the
                    // delegate each time it asks, rather than fixing the value now.
                    AspectRate = new WinApiFormAspect(window) { FuncSyncFlag = () => { return Data.MainWindowAspectRateFixed; } };
                    DisableFeedback(window);
                    // Runs after the button lookups above, so the null checks in InitEventHandler
                    // see the buttons actually found.
                    InitEventHandler();
                    Log.Debug(Def.S_FEND);
                });
            });
            Log.Debug(Def.S_FEND);
        }

        private void AddDebugButton() {
            // A 1x1 button whose click calls ChangeLang. It is added only when "TitleTextPanel" is
            // a StackPanel.
            Button bt = new Button {
                Name = "TestButton",
                Content = "●(_D)",
                IsEnabled = true,
                Width = 1,
                Height = 1
            };
            if (window.FindName("TitleTextPanel") is StackPanel panel1) {
                panel1.Children.Add(bt);
                bt.Click += (s, e) => {
                    ChangeLang();
                };
            }
        }

        /// <summary>
        /// UIのフィードバックを無効化する。
        /// </summary>
        /// <param name="win">DependencyObject</param>
        public static void DisableFeedback(DependencyObject win) {
            // Turns off the stylus visual feedback, press-and-hold and flick gestures for the
            // element, so the system does not treat the keys' touches as its own gestures.
            System.Windows.Input.Stylus.SetIsTouchFeedbackEnabled(win, false);
            System.Windows.Input.Stylus.SetIsTapFeedbackEnabled(win, false);
            System.Windows.Input.Stylus.SetIsPressAndHoldEnabled(win, false);
            System.Windows.Input.Stylus.SetIsFlicksEnabled(win, false);
        }

        private void InitEventHandler() {
            Log.Debug(Def.S_FSTART);
            window.Closing += Window_Closing;
            // LocationChanged gets two handlers: one moves the preview and one re-anchors the
            // touch pad.
            window.LocationChanged += Window_LocationChanged;
            window.SizeChanged += Window_SizeChanged;
            window.StateChanged += Window_StateChanged;
            window.LocationChanged += (s, e) => { SetTouchPadLocation(); };

            // Each button is optional. One missing from the XAML is skipped rather than failing
            // setup.
            if (SwitchLangButton != null) {
                SwitchLangButton.Click += new RoutedEventHandler(Button_Click_Switch_Lang);
            }
            if (MinButton != null) {
                MinButton.Click += new RoutedEventHandler(Button_Click_Min);
            }
            if (CloseButton != null) {
                CloseButton.Click += new RoutedEventHandler(Button_Click_Close);
            }
            if (SettingButton != null) {
                SettingButton.Click += new RoutedEventHandler(Button_Click_Setting);
            }
            if (MouseButton != null) {
                MouseButton.Click += new RoutedEventHandler(MouseButton_Click);
            }

            WinApi.Load(window);

            // Subscribes to the static power mode event so Topmost is re-asserted after sleep or
            // wake.
            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
            Log.Debug(Def.S_FEND);

        }

        private void Window_StateChanged(object sender, EventArgs e) {
            // Keeps the touch pad in step with the main window. When the window is restored, the
            // pad is placed above it again.
            if (window.WindowState == WindowState.Minimized) {
                touchPad.ChangeStateMinimize();
            } else {
                touchPad.ChangeStateNormal();
                SetTouchPadLocation();
            }
        }

        private void MakePreviewWindowInfo() {
            // Copies the values first, then registers one preview entry per table entry.
            Enumerable.ToList(table.Values).ForEach((val) => { previewCtrl.MakePreviewInfo(val); });
        }

        public void InitImeMode() {
            Log.Debug(Def.S_FSTART);

            // Picks the first group flagged Init as the starting state.
            currentState = Enumerable.FirstOrDefault(
                Enumerable.Select(
                    Enumerable.Where(AppData.Conf.Groups, g => g.Init),
                    g => new Tuple<string, ImeMode>(g.Name, UtilImeMode.StrToImeMode(g.ImeMode))
                ));
            // Without an Init group, the first configured group is used.
            if (currentState == null) {
                //1つしか定義されていない時。
                var grp = Enumerable.FirstOrDefault(AppData.Conf.Groups);
                currentState = new Tuple<string, ImeMode>(grp.Name, UtilImeMode.StrToImeMode(grp.ImeMode));
            }

            // Compares the system IME with the group's mode, using English when unset, and sends
            // the toggle key only on a mismatch. This way an already-matching IME is not flipped.
            if (WinApi.GetIme() != (currentState?.Item2 ?? ImeMode.English)) {
                SendKeyKanji();
            }
        }

        public void RunMinimize() {
            // Minimizes the touch pad together with the main window.
            touchPad.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            window.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// キーを送信する。
        /// </summary>
        /// <param name="ki"></param>
        private void SendKey(KeyInfo ki) {

            // Code 1080 resends the previous key, so it is never recorded. Otherwise Rerun would
            // resend itself.
            if (ki.Code != 1080) {
                PrevKeyInfo = ki;
            }
            // Positive codes are either the special actions below or virtual keys. Codes of zero
            // or less send the key string instead.
            if (ki.Code > 0) {
                //定義名の場合。
                Log.Trace(string.Format("sendKey={0}", ki.Code));
                switch (ki.Code) {
                    case 1024: //言語切り替え処理。
                        ChangeLang();
                        break;
                    case 1025: //前の文字を大文字に変換処理。
                        ChangeBigBeforeChar();
                        break;
                    case 1026: //複数個文字を変すえる。
                        UtilKeys.ChangeBigBeforeChar();
                        break;
                    case 1027: //配列でベースになる文字を変更する。
                        UtilKeys.ChangeBigBeforeJchar();
                        break;
                    case 1028: //濁点
                        UtilKeys.ChangeDakuten();
                        break;
                    case 1029: //半濁点
                        UtilKeys.ChangeHanDakuten();
                        break;
                    case 1050: //変換途中の文字をカナに変更する。
                        UtilKeys.ChangeKana();
                        break;
                    case 1060: //くらしき符号
                        UtilKeys.SendWait("+( )");
                        break;
                    case 1070: //実行ファイルを起動する。
                        RunExternalExe(ki.Launcher, ki.Args);
                        break;
                    case 1080: //前回のキーを再送信する。
                        Rerun();
                        break;
                    default: //それ以外はキーが押されたら、内部フラグON。キーが上がったら、内部フラグOFF。
                        // Sends a virtual key with its press flag. The callback recolors a title
                        // flag when the key's internal flag state changes.
                        UtilKeys.SendVirtualKey(ki.Code, ki.Pressed, OnChangeKeyFlag);
                        break;
                }
            } else {
                //キーボードコードの場合。
                Log.Trace("sendKey=" + ki.KeyStr);
                // Zero or negative codes send the configured key string, and flag changes are
                // reported through the same callback.
                UtilKeys.Send(ki.KeyStr, OnChangeKeyFlag);
            }
        }

        private void Rerun() {
            // PrevKeyInfo is null until some other key has been sent; then there is nothing to resend.
            if (PrevKeyInfo == null) {
                return;
            }
            // PrevKeyInfo never holds code 1080, so this resend cannot call Rerun again.
            SendKey(PrevKeyInfo);
        }

        private void RunExternalExe(string launcher, string args) {
            Log.Trace(launcher + ":" + args);
            // Starts the configured program with the configured argument string.
            System.Diagnostics.Process.Start(launcher, args);
        }

        private void Close() {
            // Closing the window raises Closing, which runs Finish through Window_Closing.
            window.Close();
        }

        private void Finish() {
            // Clearing live makes ChangeLoopSize exit after its current one-second wait.
            live = false;
            //normal化しないと、起動時に最小化で起動する。
            window.WindowState = WindowState.Normal;
            //input reset
            UtilExcept.CatchAndShow(
                () => UtilKeys.ClearPressed(),
                ex => ex.Message
            );
            //終了処理。
            UtilExcept.CatchAndShow(
                () => previewCtrl.Close(),
                ex => ex.Message
            );
            // Each cleanup step is wrapped on its own so one failure does not skip the later ones.
            UtilExcept.CatchAndShow(
                () => touchPad?.Close(),
                ex => ex.Message
            );

            // Saves the window and touch pad state to memory and then writes it to file. A failure
            // here reaches the save error message in Window_Closing.
            UserConfToObj.SaveObjToMemory(window, touchPad);
            UserConfToObj.SaveMemoryToFile();
        }

        void ChangeLang() {
            // The toggle key is sent only when SwitchLang reports that the system IME needs
            // changing.
            if (SwitchLang()) {
                SendKeyKanji();
            }
        }

        /// <summary>
        /// フォントサイズを変更する。
        /// </summary>
        public void ChangeFontSize() {
            // Only marks a resize as pending. The background loop does the layout within about a
            // second. For example, 800x300 changing to 820x300 sets the flag, while a repeat of
            // 820x300 returns early.
            Size sizeNow = new Size(window.Width, window.Height);
            if (PrevWindowSize == sizeNow) {
                return;
            }
            isFormSizeChanged = true;
            PrevWindowSize = sizeNow;
        }

        /// <summary>
        /// [漢字変換禁止→漢字変換あり]に変換する。
        /// </summary>
        private void SendKeyKanji() {
            // Sends virtual key 25, with title flag updates through OnChangeKeyFlag.
            UtilKeys.SendVirtualKey(25, false, OnChangeKeyFlag);
        }

        /// <summary>
        /// 前の文字を大文字にする動作
        /// </summary>
        /// <returns></returns>
        public void ChangeBigBeforeChar() {

            //直前の文字をカナに置き換える。
            UtilKeys.SendWait("+{LEFT}");
            // Shift+Left selects the previous character first. Then virtual key 28 is sent, then
            // F9, F8, F8 and Enter. The order matters because each step works on the selection
            // made before it.
            UtilKeys.SendVirtualKey(28, false, OnChangeKeyFlag);
            //カナに置き換える。
            UtilKeys.SendWait("{F9}{F8}{F8}{ENTER}");
        }

        /// <summary>
        /// キーの内部フラグ状態に応じて、NumLockとCapsLockの文字の色を変更する。
        /// </summary>
        /// <param name="textBlockName"></param>
        /// <param name="flag"></param>
        public void OnChangeKeyFlag(String textBlockName, bool flag) {
            // Recolors a title text block to show a key flag. A missing element, or one that is
            // not a TextBlock, is silently ignored.
            var obj = window.FindName(textBlockName);
            if (obj == null) {
                return;
            }
            var txtBlk = obj as TextBlock;
            if (txtBlk == null) {
                return;
            }
            var flgOnOff = flag ? "TitleFlagOnBush" : "TitleFlagOffBush";
            // FindResource throws if the on/off brush resource is not defined.
            var brush = window.FindResource(flgOnOff) as SolidColorBrush;
            if (txtBlk == null) {
                return;
            }
            txtBlk.Foreground = brush;
        }



        /// <summary>
        /// 言語切り替える。
        /// </summary>
        /// <returns></returns>
        private bool SwitchLang() {

            Log.Trace(Def.S_FSTART);

            // With no groups loaded there is nothing to switch to, and false means no toggle key
            // is sent.
            if (langList.Count == 0) {
                //コンフィグにイヤ区画してない
                Log.Error("langList.Count == 0");
                return false;
            }

            // FindIndex gives -1 for an unknown current group, so the increment starts at the
            // first entry.
            var index = langList.FindIndex((e) => e.Item1 == currentState.Item1);
            index++;
            // Wraps around. With 3 groups and the current one at index 2, the next index 3 becomes
            // 0.
            if (langList.Count <= index) {
                Log.Trace("langList.Count <= index");
                index = 0;
            }
            var next = langList[index];
            Log.Trace(String.Format("currentState={0}", currentState));
            Log.Trace(String.Format("nextImeMode={0}", next));
            // When the IME mode changes, the visible group switches and true is returned only if
            // the system IME differs from the new mode.
            if (next.Item2 != currentState.Item2) {
                Log.Trace("変換有り。");
                currentState = next;
                ChangeVisibleGridInternals();
                if (WinApi.GetIme() != currentState.Item2) {
                    //imeが一致していない時だけ変換キーを送信
                    return true;
                }
                return false;
            }
            Log.Trace("変換無。");
            //漢字境界が変わらないので、変換キーを送信する必要がなくなった。
            currentState = next;
            ChangeVisibleGridInternals();
            return false;
        }

        /// <summary>
        /// 指を上げた時と、指が存在する時の距離を計算する。
        /// </summary>
        /// <param name="e"></param>
        /// <param name="touchDownTBox"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        private static void CalcDistance(TouchEventArgs e, FrameworkElement touchDownTBox, out double x, out double y) {

            Log.Trace(e.GetTouchPoint(touchDownTBox).ToString());

            // Uses the center of the pressed element as the origin, or 0 when no element was
            // recorded.
            double baseX = touchDownTBox != null ? touchDownTBox.RenderSize.Width / 2 : 0;
            double baseY = touchDownTBox != null ? touchDownTBox.RenderSize.Height / 2 : 0;
            Log.Trace(String.Format("TouchDown Deviece Center (x,y)={0},{1}", baseX, baseY));
            TouchPoint tp = e.GetTouchPoint(touchDownTBox);
            Log.Trace("tp.Position=" + tp?.Position);

            // For example, a 100x80 element touched at (90,40) gives x=40, y=0, which
            // ExecTouchLeave treats as a right flick.
            x = tp != null ? tp.Position.X - baseX : 0;
            y = tp != null ? tp.Position.Y - baseY : 0;
            Log.Trace(String.Format("between TouchUp and TouchDown distance (x,y)={0},{1}", x, y));
        }

        /// <summary>
        /// グリッドのサイズを変更する。
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        private void ChangeSize(object sender, SizeChangedEventArgs e) {
            // Every size change goes through ChangeFontSize, which only sets the pending flag.
            ChangeFontSize();
        }

        /// <summary>
        /// ウインドウの大きさ変更監視スレッド。
        /// </summary>
        private async void ChangeLoopSize() {
            // Names the thread the loop starts on. Continuations after an await may run on other
            // pool threads.
            Thread.CurrentThread.Name = "Font" + Thread.CurrentThread.ManagedThreadId;
            Log.Debug("Thread start.");
            // The first one-second wait gives the XAML time to finish drawing before any resize.
            await Task.Delay(1000); //xamlのドローイングが終わるまで待つ
            while (live) {
                await Task.Delay(1000);
                if (isFormSizeChanged) {
                    // The flag is cleared before the pass, so a size change during the pass is
                    // picked up on the next tick.
                    isFormSizeChanged = false;
                    RunChangeFormSize();
                }
            }
        }
        private async void RunChangeFormSize() {
            // Waits in 100 ms steps until FirstGrid is assigned, then expands the panels and
            // resizes fonts through UtilWindow.Invoke.
            while (FirstGrid == null) {
                await Task.Delay(100);
            }
            UtilWindow.Invoke(window, FirstGrid, (wnd, elem) => {
                UtilWindow.ExpandPanel(wnd, elem);
                UtilWindow.ChangeFontSize(wnd, elem);
            });
        }

        /// <summary>
        /// 長押し判定時間が過ぎたかどうか、ウオッチする。
        /// </summary>
        /// <param name="touchDevice">タブレットのデバイス情報</param>
        /// <param name="touchDownTBox">タッチダウンされた座標が存在したコントロール</param>
        public async void WatchLongPress(TouchDevice touchDevice, FrameworkElement touchDownTBox) {
            Log.Trace(Def.S_FSTART);
            try {
                // The key is resolved at press time, so a later group switch does not change what
                // this press repeats.
                PointInfo pointInfo = FindGridTable(currentState, touchDownTBox, this.table);

                // Waits the start delay. If the finger has been lifted by then, no timer is
                // created.
                await Task.Delay(Data.KeyStartTimeMs);
                Log.Trace("delay finish.");
                if (!touchDevice.IsActive) {
                    return;
                }

                // A DispatcherTimer ticks on the dispatcher thread of the thread that creates it.
                DispatcherTimer pressTimer = new DispatcherTimer();
                // Timers are kept in the list until StopTimers stops and drops them.
                pressTimerList.Add(pressTimer);
                // Repeats every Data.KeyIntarvalMs milliseconds until StopTimers runs on the next
                // touch event or when the device is deactivated.
                pressTimer.Interval = new TimeSpan(0, 0, 0, 0, Data.KeyIntarvalMs);
                pressTimer.Tag = pointInfo;
                pressTimer.Tick += PressTimer_Tick;
                pressTimer.Start();

            } catch (Exception ex) {
                // Failures are only logged, so a long-press problem never shows a message.
                Log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// 長押し中、中央のキーを繰り返し送信する。
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        private void OnLongPress(object sender, EventArgs e) {
            Log.Trace("<IC>");
            // Ignores ticks from anything other than a timer tagged with a PointInfo.
            if (!((sender as DispatcherTimer)?.Tag is PointInfo pi)) {
                return;
            }
            ConfigGroupKey key = pi.KeyInfo;
            // Repeats the center key with the press flag false, unlike a tap, which uses the
            // configured Center.Press.
            SendKey(new KeyInfo(key.Center.Code, false, key.Center.Value, key.Center.Launch, key.Center.Args));
        }

        /// <summary>
        /// タイマーを止める。
        /// </summary>
        private void StopTimers() {
            // Stops timers from a copy of the list, then empties the list so each timer is stopped
            // once and released.
            Enumerable.ToList(pressTimerList).ForEach(e => e.Stop());
            pressTimerList.Clear();
        }

        /// <summary>
        /// タッチパネルドラッグ用フォームを表示状態を変更する。 
        /// </summary>
        private void MouseFormToggle() {
            // Flips visibility and then re-anchors, so the touch pad appears in the right place.
            touchPad.Visible = !touchPad.Visible;
            SetTouchPadLocation();
        }

        /// <summary>
        /// タッチパネルドラッグ用フォームの位置を上に追呈させる。
        /// </summary>
        public void SetTouchPadLocation() {
            // Converts the window's client origin to screen coordinates.
            var formPoint = window.PointToScreen(new Point(0, 0));
            touchPad.Left = (int)formPoint.X;
            // Places the pad directly above the window. For example, a window origin at screen
            // y=500 and a pad height of 120 give a pad top of 380, with coordinates truncated to
            // int.
            touchPad.Top = (int)formPoint.Y - touchPad.Height;
        }
    }
}

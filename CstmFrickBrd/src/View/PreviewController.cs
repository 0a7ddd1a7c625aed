/*
 * Drives a separate preview window that shows the five flick characters of the touched key: up,
 * left, center, right and down. The constructor looks up five named TextBlocks and three optional
 * Point resources in that window. MakePreviewInfo turns a key's PointInfo into short texts and one
 * shared font size, and ShowPreviewWindow later places the window and copies those texts and that
 * size into the TextBlocks. Position can come from three sources, each off while it holds the
 * NonDefPoint sentinel: a fixed point applied at construction, an offset from the parent window in
 * MoveSynch, and an offset from the finger on each touch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CstmFrickBrd.Util;
using CstmFrickBrd.Model;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Input;

namespace CstmFrickBrd.View {

    /// <summary>
    /// プレビュー操作を行うクラス
    /// </summary>
    public class PreviewController {
        /// <summary>
        /// These are the TextBlock names looked up with FindName in the constructor; the preview
        /// window's XAML must use these exact names, or the matching TextBlock property stays null.
        /// </summary>
        public static readonly string NameUp = "labelUp";
        public static readonly string NameLeft = "labelLeft";
        public static readonly string NameCenter = "labelCenter";
        public static readonly string NameRight = "labelRight";
        public static readonly string NameDown = "labelDown";

        public System.Windows.Controls.TextBlock TextBlockUp { get; set; }
        public System.Windows.Controls.TextBlock TextBlockLeft { get; set; }
        public System.Windows.Controls.TextBlock TextBlockCenter { get; set; }
        public System.Windows.Controls.TextBlock TextBlockRight { get; set; }
        public System.Windows.Controls.TextBlock TextBlockDown { get; set; }

        /// <summary>
        /// Reads and writes the preview window's own Topmost; nothing is stored in this class.
        /// </summary>
        public bool Topmost {
            get => this.preview.Topmost;
            set => this.preview.Topmost = value;
        }
        
        /// <summary>
        /// 指相対プレビューの絶対位置
        /// </summary>
        public System.Windows.Point RelativeFingerPoint { get; set; } = NonDefPoint;
        /// <summary>
        /// ウィンドウ相対プレビューの絶対位置
        /// </summary>
        public System.Windows.Point RelativeWindowPoint { get; set; } = NonDefPoint;
        /// <summary>
        /// 絶対位置プレビュー位置
        /// </summary>
        public System.Windows.Point AbsPoint { get; set; } = NonDefPoint;

        /// <summary>
        /// Sentinel meaning a position is not configured. Every positioning path compares against
        /// it before using a point, so a real setting cannot be exactly 999999,999999.
        /// </summary>
        public static readonly System.Windows.Point NonDefPoint = new System.Windows.Point(999999, 999999);
        public static readonly string ResKeyRelativeFromFinger = "RelativeFromFinger";
        private static readonly string ResKeyRelativeFromWindow = "RelativeFromWindow";
        private static readonly string ResKeyAbs = "Absolute";

        private System.Windows.Window preview;
        /// <summary>
        /// The window's Content, captured in the constructor. When it is null, MakePreviewInfo,
        /// ShowHidden, MoveSynch, ShowPreviewWindow and ShowTest all return at once.
        /// </summary>
        private object content;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="preview">プレビューを保持するウィンドウ</param>
        public PreviewController(System.Windows.Window preview) {
            Log.Debug(Def.S_FSTART);


            this.preview = preview;
            // Turning off stylus touch, tap, press-and-hold and flick handling keeps Windows from
            // adding its own visual feedback or gestures on the preview.
            System.Windows.Input.Stylus.SetIsTouchFeedbackEnabled(preview, false);
            System.Windows.Input.Stylus.SetIsTapFeedbackEnabled(preview, false);
            System.Windows.Input.Stylus.SetIsPressAndHoldEnabled(preview, false);
            System.Windows.Input.Stylus.SetIsFlicksEnabled(preview, false);
            // The preview has not been shown yet, so its handle is created here for the style.
            WinApi.SetNotActiveWindow(new WindowInteropHelper(this.preview).EnsureHandle());
            // The window stays hidden until ShowPreviewWindow is called with a visible state, or
            // ShowTest is called.
            this.preview.Visibility = Visibility.Hidden;
            this.content = this.preview?.Content;
            TextBlockUp = this.preview.FindName(NameUp) as System.Windows.Controls.TextBlock;
            TextBlockLeft = this.preview.FindName(NameLeft) as System.Windows.Controls.TextBlock;
            TextBlockCenter = this.preview.FindName(NameCenter) as System.Windows.Controls.TextBlock;
            TextBlockRight = this.preview.FindName(NameRight) as System.Windows.Controls.TextBlock;
            TextBlockDown = this.preview.FindName(NameDown) as System.Windows.Controls.TextBlock;

            // Each lookup falls back to NonDefPoint when the resource is missing or is not a
            // Point, so any of the three modes can be left out of the XAML.
            this.RelativeFingerPoint = FindPointSetting(preview, ResKeyRelativeFromFinger);
            this.RelativeWindowPoint = FindPointSetting(preview, ResKeyRelativeFromWindow);
            this.AbsPoint            = FindPointSetting(preview, ResKeyAbs);
            // Only the absolute position is applied here; the two relative offsets are used later,
            // by MoveSynch and ShowPreviewWindow.
            if(this.AbsPoint != NonDefPoint) {
                this.preview.Top = this.AbsPoint.Y;
                this.preview.Left = this.AbsPoint.X;
            }

            Log.Debug(Def.S_FEND);
        }

        /// <summary>
        /// FindResource throws when the key cannot be found. The empty catch turns a missing key
        /// into the NonDefPoint result, the same result as a resource of another type.
        /// </summary>
        private System.Windows.Point FindPointSetting(System.Windows.Window preview, string resourceKey) {
            try {
                var res = preview.FindResource(resourceKey);
                if ( res is Point) {
                    return (Point)res;
                }
            } catch {
            }
            return NonDefPoint;
        }

        /// <summary>
        /// プレビュー情報を生成
        /// </summary>
        /// <param name="val"></param>
        public void MakePreviewInfo(PointInfo val) {

            // Without content, val.Preview is left untouched and is not even created.
            if(this.content==null) {
                return;
            }
            var fontSizeList = new List<float>();
            val.Preview = new PreviewInfo();
            // First pass: take the key's Value with every brace character removed, or a single
            // space when the key, the direction or the value is null. For example, a Value of
            // {ENTER} becomes ENTER.
            val.Preview.Up = val.KeyInfo?.Up?.Value?.Replace("{","").Replace("}","") ?? " ";
            val.Preview.Right = val.KeyInfo?.Right?.Value?.Replace("{", "").Replace("}", "") ?? " ";
            val.Preview.Center = val.KeyInfo?.Center?.Value?.Replace("{", "").Replace("}", "") ?? " ";
            val.Preview.Left = val.KeyInfo?.Left?.Value?.Replace("{", "").Replace("}", "") ?? " ";
            val.Preview.Down = val.KeyInfo?.Down?.Value?.Replace("{", "").Replace("}", "") ?? " ";
            // Second pass: a non-empty Preview text on the key overrides the derived value, so a
            // key can show a label different from its Value.
            val.Preview.Up = string.IsNullOrEmpty(val.KeyInfo?.Up?.Preview) ? val.Preview.Up : val.KeyInfo?.Up?.Preview;
            val.Preview.Right = string.IsNullOrEmpty(val.KeyInfo?.Right?.Preview) ? val.Preview.Right : val.KeyInfo?.Right?.Preview;
            val.Preview.Center = string.IsNullOrEmpty(val.KeyInfo?.Center?.Preview) ? val.Preview.Center : val.KeyInfo?.Center?.Preview;
            val.Preview.Left = string.IsNullOrEmpty(val.KeyInfo?.Left?.Preview) ? val.Preview.Left : val.KeyInfo?.Left?.Preview;
            val.Preview.Down = string.IsNullOrEmpty(val.KeyInfo?.Down?.Preview) ? val.Preview.Down : val.KeyInfo?.Down?.Preview;

            //文字数制限
            val.Preview.Up = val.Preview.Up.Length >= 3 ? val.Preview.Up.Substring(0, 3) : val.Preview.Up;
            // As with Up just above, each text is cut to its first three characters, so ENTER
            // becomes ENT. Shorter texts, including the single-space placeholder, pass through
            // unchanged. Substring counts UTF-16 code units, so a character outside the basic
            // plane uses two of the three.
            val.Preview.Left = val.Preview.Left.Length >= 3 ? val.Preview.Left.Substring(0, 3) : val.Preview.Left;
            val.Preview.Center = val.Preview.Center.Length >= 3 ? val.Preview.Center.Substring(0, 3) : val.Preview.Center;
            val.Preview.Right = val.Preview.Right.Length >= 3 ? val.Preview.Right.Substring(0, 3) : val.Preview.Right;
            val.Preview.Down = val.Preview.Down.Length >= 3 ? val.Preview.Down.Substring(0, 3) : val.Preview.Down;

            //フォントサイズをキー座標に合わせて調整
            TextBlockUp.Text = val.Preview.Up;
            // The TextBlocks are filled here so that UtilFont.GetFontSize can measure each text
            // against its block's Width and Height. ShowPreviewWindow sets the same texts again
            // from val.Preview.
            TextBlockLeft.Text = val.Preview.Left;
            TextBlockCenter.Text = val.Preview.Center;
            TextBlockRight.Text = val.Preview.Right;
            TextBlockDown.Text = val.Preview.Down;
            fontSizeList.Add(UtilFont.GetFontSize(TextBlockUp, TextBlockUp.Width, TextBlockUp.Height));
            fontSizeList.Add(UtilFont.GetFontSize(TextBlockLeft, TextBlockLeft.Width, TextBlockLeft.Height));
            fontSizeList.Add(UtilFont.GetFontSize(TextBlockCenter, TextBlockCenter.Width, TextBlockCenter.Height));
            fontSizeList.Add(UtilFont.GetFontSize(TextBlockRight, TextBlockRight.Width, TextBlockRight.Height));
            fontSizeList.Add(UtilFont.GetFontSize(TextBlockDown, TextBlockDown.Width, TextBlockDown.Height));
            // The smallest of the five sizes is kept, so all texts share one size; for example,
            // sizes 40, 32, 40, 28 and 40 give 28.
            val.Preview.FontSize = fontSizeList.Min();
        }
        /// <summary>
        /// Calling Show and then Hidden leaves the window shown once but invisible.
        /// </summary>
        public void ShowHidden(double windowTop, double windowLeft) {

            if(this.content == null) {
                return;
            }

            this.preview.Show();
            Hidden();
        }
        /// <summary>
        /// This checks preview rather than content, so hiding works for a window without content as
        /// well.
        /// </summary>
        public void Hidden() {
            if(this.preview==null) {
                return;
            }
            this.preview.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 親ウィンドウとを追従する
        /// </summary>
        public void MoveSynch(double windowTop, double windowLeft) {

            if(this.content == null) {
                return;
            }

            // Window-relative following is off while the offset is the sentinel. Example: a parent
            // at Top 100, Left 200 with an offset of X 10, Y -50 puts the preview at Top 50, Left
            // 210.
            if(RelativeWindowPoint==NonDefPoint) {
                return;
            }
            preview.Top = windowTop + RelativeWindowPoint.Y;
            preview.Left = windowLeft + RelativeWindowPoint.X;
            Log.Trace(string.Format("x={0},y={1}", preview.Left, preview.Top));
        }
        /// <summary>
        /// タッチダウンでPreviewを転送したキーに調整する
        /// </summary>
        /// <param name="val">タッチ座標のキー情報</param>
        public void ShowPreviewWindow(PointInfo val,Visibility vis, System.Windows.Input.TouchEventArgs touchArgs, Window mainWin) {

            if(this.content == null) {
                return;
            }

            //------------------
            // 座標調整
            //------------------
            //タッチポイント＋任意位置
            if(RelativeFingerPoint != NonDefPoint) {
                // GetTouchPoint gives the touch relative to mainWin; adding mainWin's Top and Left
                // turns it into a screen position before the finger offset is added. Example: a
                // window at Left 100, Top 50, a touch at 30, 40 and an offset of 0, -80 give Left
                // 130, Top 10.
                var tp = touchArgs.GetTouchPoint(mainWin);
                preview.Top = mainWin.Top + tp.Position.Y + RelativeFingerPoint.Y;
                preview.Left = mainWin.Left + tp.Position.X + RelativeFingerPoint.X;
                Log.Trace(string.Format("x={0},y={1}", preview.Left, preview.Top));
            }

            //------------------
            // テキスト
            //------------------
            TextBlockUp.Text = val.Preview.Up;
            TextBlockLeft.Text = val.Preview.Left;
            TextBlockCenter.Text = val.Preview.Center;
            TextBlockRight.Text = val.Preview.Right;
            TextBlockDown.Text = val.Preview.Down;
            // The texts and the font size are read from val.Preview as MakePreviewInfo filled
            // them.
            var perfectFontSize = val.Preview.FontSize;
            TextBlockUp.FontSize = perfectFontSize;
            TextBlockLeft.FontSize = perfectFontSize;
            TextBlockCenter.FontSize = perfectFontSize;
            TextBlockRight.FontSize = perfectFontSize;
            TextBlockDown.FontSize = perfectFontSize;

            // The caller's vis decides whether the window appears; the position and texts are
            // applied either way.
            preview.Visibility = vis;
            Log.Trace($"vis={vis}");
        }
        public void ShowTest() {

            if(this.content == null) {
                return;
            }

            // The window becomes visible with whatever texts, font size and position it currently
            // has.
            this.preview.Visibility = Visibility.Visible;
        }
        public void Close() {
            // A WPF window cannot be shown again once it has been closed.
            preview.Close();
        }
    }
}

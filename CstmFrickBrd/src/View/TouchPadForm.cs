using System.Windows.Forms;
using CstmFrickBrd.Util;
using CstmFrickBrd.Model;

namespace CstmFrickBrd.View {
    /// <summary>
    /// タッチパッドのフォーム。指でなぞった位置へマウスを移し、右端と下端の帯でスクロールする。
    /// It never takes activation and stays on top, so the keys and the mouse go to the program in
    /// front.
    /// </summary>
    public class TouchPadForm : Form {
        private const int WS_EX_TOPMOST = 0x00000008;
        private const int WS_EX_NOACTIVATE = 0x08000000;
        private const int ScrollBarSize = 24;

        /// <summary>
        /// Last screen position the pad moved the mouse to; the scroll strips send the wheel there.
        /// </summary>
        public int MouseX { get; set; }
        public int MouseY { get; set; }

        /// <summary>
        /// 縦横比の固定（Save.Data.TouchPadAspectRateFixed の間）
        /// </summary>
        public WinApiFormAspect AspectRate { get; }

        public TouchPadForm() {
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            MinimumSize = new System.Drawing.Size(100, 60);
            Size = new System.Drawing.Size(300, 120);

            var warp = new TouchPadMouseWarp { Dock = DockStyle.Fill, TouchPadForm = this };
            var vertical = new TouchPadScroll { Dock = DockStyle.Right, Width = ScrollBarSize, HorizontalScroll = false };
            var horizon = new TouchPadScroll { Dock = DockStyle.Bottom, Height = ScrollBarSize, HorizontalScroll = true };
            vertical.BackColor = horizon.BackColor = System.Drawing.SystemColors.ControlDark;
            // Fill is added first so the docked strips take their edges before it.
            Controls.Add(warp);
            Controls.Add(vertical);
            Controls.Add(horizon);

            AspectRate = new WinApiFormAspect(this) { FuncSyncFlag = () => Save.Data.TouchPadAspectRateFixed };
        }

        protected override bool ShowWithoutActivation => true;

        protected override CreateParams CreateParams {
            get {
                CreateParams p = base.CreateParams;
                p.ExStyle |= WS_EX_NOACTIVATE | WS_EX_TOPMOST;
                return p;
            }
        }

        /// <summary>
        /// メイン画面の最小化に追従する。
        /// </summary>
        public void ChangeStateMinimize() {
            WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// メイン画面の復帰に追従する。
        /// </summary>
        public void ChangeStateNormal() {
            WindowState = FormWindowState.Normal;
        }
    }
}

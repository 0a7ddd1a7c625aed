/*
 * Turns touches on this Windows Forms control into absolute mouse-pointer moves. Each pointer
 * down, update or up message scales the touch position from the control's area to the whole
 * primary screen and moves the pointer there. The resulting screen position is also written to
 * TouchPadForm.MouseX and MouseY, where TouchPadScroll reads it back. If TouchPadForm is null, the
 * exception is logged and the pointer does not move.
 */
using System;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using System.Windows.Controls;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using CstmFrickBrd.Util;
using CstmFrickBrd.Model;


namespace CstmFrickBrd.View {
    /// <summary>
    /// タッチパネルのタッチ操作を受け取ってマウスにワープさせる
    /// </summary>
    public class TouchPadMouseWarp : System.Windows.Forms.UserControl {
        private const int WM_POINTERUPDATE = 0x0245;
        private const int WM_POINTERDOWN = 0x0246;
        private const int WM_POINTERUP = 0x0247;

        /// <summary>
        /// 親キー
        /// </summary>
        public TouchPadForm TouchPadForm { get; set; }

        private System.ComponentModel.IContainer components = null;

        public TouchPadMouseWarp() {
            InitializeComponent();
        }

        /// <summary>
        /// Windowsメッセージの処理
        /// </summary>
        /// <param name="m">Windowsメッセージ</param>
        protected override void WndProc(ref Message m) {

            // An exception from any message, including one thrown by the base handling, is logged
            // and not rethrown, so the window procedure always returns normally.
            try {
                RunWndProc(ref m);
            } catch(Exception ex) {
                Log.Error(ex.ToString());
            }
        }
        private void RunWndProc(ref Message m) {
            switch(m.Msg) {
                //----------------------------
                //ポインタ操作
                //----------------------------
                case WM_POINTERUPDATE:
                case WM_POINTERDOWN:
                case WM_POINTERUP:
                    //マウスポインタ移動
                    var touchX = WinApi.LoWord(m.LParam.ToInt32());
                    var touchY = WinApi.HiWord(m.LParam.ToInt32());
                    // For WM_POINTER messages, the low and high words of LParam hold the touch's X
                    // and Y in screen coordinates. That is why MouseWarp subtracts the control's
                    // screen origin.
                    MouseWarp(touchX, touchY);
                    // Def.MouseEat is stored as the result and base.WndProc is skipped, so the
                    // control does no default handling of these pointer messages.
                    m.Result = Def.MouseEat;
                    return;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// フォームの座標をマウスの座標に変換
        /// </summary>
        /// <param name="touchX">タッチのX座標</param>
        /// <param name="touchY">タッチのY座標</param>
        private void MouseWarp(int touchX,int touchY) {
            //全体幅
            var screenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            //全体高さ
            var screenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            //コントロールの幅
            var controlW = this.Width;
            //コントロールの高さ
            var controlH = this.Height;
            //コントロールから画面の左上までの絶対位置
            var basePoint = this.PointToScreen(new System.Drawing.Point(0, 0));
            //コントロール上の位置
            var relTouchX = touchX - basePoint.X;
            // An offset outside the range from 0 to the control's size maps to a point beyond the
            // screen edges.
            var relTouchY = touchY - basePoint.Y;

            //コントロールでの位置と画面の比率から、画面の絶対位置に変換
            int mouseX = screenWidth * relTouchX / controlW;
            // The integer math multiplies before dividing, so precision is lost only once, at the
            // truncating division; a zero control size throws, and WndProc logs it. Example: a
            // control at screen 100, 200, sized 400 by 300, on a 1920 by 1080 screen turns a touch
            // at 300, 350 into relative 200, 150 and then mouse 960, 540.
            int mouseY = screenHeight * relTouchY / controlH;

            // The position is saved so that TouchPadScroll can place the pointer next to this spot
            // before sending wheel input.
            this.TouchPadForm.MouseX = mouseX;
            this.TouchPadForm.MouseY = mouseY;

            //マウスポインタ移動
            WinApi.MoveMouse(mouseX, mouseY);

            Log.Trace($"touchX,touchY=[{touchX},{touchY}],reltouchX,relTouchY=[{relTouchX},{relTouchY}],screenX,screenY=[{screenWidth},{screenHeight}], controlW,controlH=[{controlW},{controlH}],mouseX,mouseY=[{mouseX},{mouseY}]");
        }


        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナで生成されたコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion

    }
}

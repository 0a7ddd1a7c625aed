/*
 * Turns a finger drag on this strip into mouse-wheel input. A pointer down records the starting
 * coordinate. Each pointer update sends the change since the previous message, multiplied by a
 * speed from Save.Data, as one wheel step. HorizontalScroll picks whether the X or the Y
 * coordinate is tracked, and which wheel is used. Before each step, the pointer is moved beside
 * the position that TouchPadMouseWarp stored on the shared TouchPadForm.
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
    /// タッチパネルのタッチ操作を受け取ってスクロールさせる
    /// </summary>
    public class TouchPadScroll : System.Windows.Forms.UserControl {
        private const int WM_POINTERUPDATE = 0x0245;
        private const int WM_POINTERDOWN = 0x0246;
        private const int WM_POINTERUP = 0x0247;

        /// <summary>
        /// 垂直スクロールだったら false、水平は true
        /// </summary>
        public bool HorizontalScroll { get; set; }

        /// <summary>
        /// 親キー
        /// </summary>
        public TouchPadForm TouchPadForm { get; set; }

        /// <summary>
        /// The coordinate along the scroll axis from the previous down or update message.
        /// </summary>
        private int beforeTouch;
        /// <summary>
        /// Counts the moves with a non-zero change since the last pointer down; it chooses between
        /// the initial and the normal wheel speed.
        /// </summary>
        private int counter;

        private System.ComponentModel.IContainer components = null;

        public TouchPadScroll() {
            InitializeComponent();
        }

        protected override void WndProc(ref Message m) {
            try {
                RunWndProc(ref m);
            } catch(Exception ex) {
                Log.Error(ex.ToString());
            }
        }
        private void RunWndProc(ref Message m) {
            switch(m.Msg) {
                //-------------------------------
                //ポインタ操作
                //-------------------------------
                case WM_POINTERDOWN:
                    if(HorizontalScroll) {
                        beforeTouch = WinApi.LoWord(m.LParam.ToInt32());
                    } else {
                        beforeTouch = WinApi.HiWord(m.LParam.ToInt32());
                    }
                    m.Result = Def.MouseEat;
                    // Resetting here means every new drag starts again at the initial speed.
                    counter = 0;
                    break;
                case WM_POINTERUPDATE:
                    var afterTouch = HorizontalScroll ? WinApi.LoWord(m.LParam.ToInt32()) : WinApi.HiWord(m.LParam.ToInt32());
                    TouchScroll(afterTouch);
                    m.Result = Def.MouseEat;
                    break;
                // Pointer up is swallowed as well but changes no state; the next pointer down
                // resets both fields.
                case WM_POINTERUP:
                    m.Result = Def.MouseEat;
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        /// <summary>
        /// スクロール処理
        /// </summary>
        /// <param name="current"></param>
        private void TouchScroll(int current) {
            Log.Debug("start");
            // Only relative movement is used: the difference from the previous message.
            // beforeTouch is updated at once, so the next update measures from here.
            var delta = current - beforeTouch;
            beforeTouch = current;


            // A zero change returns before counter is incremented, so pauses in a drag do not use
            // up the initial-speed moves.
            if(delta==0) {
                return;
            }

            // The first WheelInitFrameCount non-zero moves use WheelInitSpeed and later moves use
            // WheelSpeed. Example: with a count of 3, the moves at counter 0, 1 and 2 use the
            // initial speed, and the fourth move uses the normal one; a delta of 5 at a speed of 2
            // sends 10.
            var ratio = counter++ < Save.Data.WheelInitFrameCount ? Save.Data.WheelInitSpeed : Save.Data.WheelSpeed;


            // The pointer is placed one pixel right of the position TouchPadMouseWarp saved, so
            // the wheel input happens there. A null TouchPadForm throws at this line, and WndProc
            // logs the exception.
            WinApi.MoveMouse(TouchPadForm.MouseX + 1, TouchPadForm.MouseY);
            if(HorizontalScroll) {
                WinApi.WheelX(delta * ratio);
            } else {
                WinApi.WheelY(delta * ratio);
            }
        }

        private void TouchPadScroll_Load(object sender, EventArgs e) {
            // TouchPadForm stays null when the parent form is of another type.
            this.TouchPadForm = this.ParentForm as TouchPadForm;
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
            this.SuspendLayout();
            // 
            // TouchPadScroll
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "TouchPadScroll";
            this.Size = new System.Drawing.Size(16, 100);
            this.Load += new System.EventHandler(this.TouchPadScroll_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}

/*
 * Hosts WPF content inside a Windows Forms control whose window does not take activation. The
 * constructor applies WinApi.SetNotActiveWindow to the handle, CreateParams adds the transparent
 * and topmost extended styles before that handle is made, and WndProc answers hit-test,
 * mouse-activation and pointer messages itself.
 */
using System;
using System.Windows.Interop;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using CstmFrickBrd.Util;
using CstmFrickBrd.Model;

namespace CstmFrickBrd.View {
    /// <summary>
    /// タッチパネルを乗せたフォーム表示がフォーカスを奪わないようにする
    /// </summary>
    public class TouchPadHost : ElementHost {
        private const int HTTRANSPARENT = (-1);
        private const int WM_NCHITTEST = 0x0084;
        private const int WM_MOUSEACTIVATE = 0x0021;
        private const int WM_POINTERUPDATE = 0x0245;
        private const int WM_POINTERDOWN = 0x0246;
        private const int WM_POINTERUP = 0x0247;
        private const int MA_NOACTIVATE = 3;
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int WS_EX_TOPMOST = 0x00000008;

        private System.ComponentModel.IContainer components = null;

        public TouchPadHost() {
            InitializeComponent();

            // Reading Handle forces the native window to exist, built with the extended styles
            // from CreateParams, before the no-activate setting is applied to it.
            WinApi.SetNotActiveWindow(this.Handle);
        }

        protected override void WndProc(ref Message m) {
            if(m.Msg==WM_NCHITTEST) {
                //HTTRANSPARENT - マウスの位置にあるウィンドウは、ハードウェア的には操作できないが、
                //同じアプリケーションの別のスレッドにあるウィンドウでは操作できる。
                m.Result = new IntPtr(HTTRANSPARENT);
            } else if(m.Msg==WM_MOUSEACTIVATE 
                || m.Msg == WM_POINTERUP 
                || m.Msg == WM_POINTERDOWN
                || m.Msg == WM_POINTERUPDATE) {
                //マウスアクティブ化とポインタ操作ではウィンドウをアクティブにしない
                m.Result = new IntPtr(MA_NOACTIVATE);
                // Returning here skips base.WndProc, so these messages are answered with
                // MA_NOACTIVATE and get no default handling.
                return;
            }
            // Hit-test messages reach this line after Result has been set to HTTRANSPARENT, and so
            // does every message not handled above.
            base.WndProc(ref m);
        }

        // WS_EX_TRANSPARENT と WS_EX_TOPMOST を指定する
        protected override CreateParams CreateParams {
            get {
                // Both bits are ORed into the extended style the base ElementHost asks for, so the
                // base class's own bits are kept.
                CreateParams p = base.CreateParams;
                p.ExStyle |= WS_EX_TRANSPARENT;
                p.ExStyle |= WS_EX_TOPMOST;
                return p;
            }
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
        }
        #endregion       
    }
}

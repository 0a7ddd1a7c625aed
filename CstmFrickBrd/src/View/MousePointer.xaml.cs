/*
 * Renders the Windows Forms hand cursor into a small bitmap and shows it in the window's image
 * element when the window loads, so the window displays a drawn pointer. Loading runs through
 * UtilExcept.CatchAndShow, which receives the drawing step and a function that turns any exception
 * into its full text.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using CstmFrickBrd.Util;

namespace CstmFrickBrd.View {
    /// <summary>
    /// マウスポインタを表示を独自に設定する
    /// </summary>
    public partial class MousePointer : Window {
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        public System.Windows.Forms.Cursor CustomCursor { get; set; }

        public MousePointer() {
            InitializeComponent();
        }

        /// <summary>
        /// ロード
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            UtilExcept.CatchAndShow(
                () => {
                    LoadCursor();
                },
                ex => {
                    return ex.ToString();
                }
            );
        }

        /// <summary>
        /// カーソルを読み込む
        /// </summary>
        private void LoadCursor() {

            // The canvas is a fixed 20 by 20, and the cursor is drawn into the same 0,0,20,20
            // rectangle, so changing the size means changing both sets of numbers.
            var bitmap = new System.Drawing.Bitmap(20, 20);
            using(var g = System.Drawing.Graphics.FromImage(bitmap)) {
                var r = new System.Drawing.Rectangle(0,0,20,20);
                var c = System.Windows.Forms.Cursors.Hand;
                c.Draw(g, r);
            }
            // GetHbitmap returns a new GDI bitmap handle that the caller owns, separate from the
            // managed Bitmap. That is why the Bitmap can be disposed at once, while the handle is
            // freed by DeleteObject only after the BitmapSource has been made from it.
            var hBitmap = bitmap.GetHbitmap();
            bitmap.Dispose();
            image.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                            hBitmap,
                                            IntPtr.Zero,
                                            System.Windows.Int32Rect.Empty,
                                            System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(hBitmap);
        }
    }
}

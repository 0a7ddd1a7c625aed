/*
 * Code-behind for a WPF Grid that builds a touch pad view from its XAML. The constructor loads
 * that markup and connects the click, load and touch handlers below, most of which have empty
 * bodies.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;
using CstmFrickBrd.Model;
using CstmFrickBrd.Util;

namespace CstmFrickBrd.View {
    /// <summary>
    /// タッチパネルのビューを実装
    /// </summary>
    public partial class TouchPadView : System.Windows.Controls.Grid {
        public TouchPadView() {
            InitializeComponent();
        }

        private void btnLeft_Click(object sender, RoutedEventArgs e) {
            System.Windows.MessageBox.Show("a");
        }
        private void btnRight_Click(object sender, RoutedEventArgs e) {
        }
        private void TouchGrid_Loaded(object sender, RoutedEventArgs e) {
        }


        private void Grid_TouchMove(object sender, System.Windows.Input.TouchEventArgs e) {
        }


        private void Grid_TouchDown(object sender, System.Windows.Input.TouchEventArgs e) {
        }

    }
}

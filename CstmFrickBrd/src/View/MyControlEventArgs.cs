using System;

namespace CstmFrickBrd.View {
    /// <summary>
    /// コントロールのイベント発生分で渡したい値を含めるクラス
    /// </summary>
    public class MyControlEventArgs : EventArgs {

    }
}

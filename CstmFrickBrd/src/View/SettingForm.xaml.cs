/*
 * The settings window's code-behind, which loads settings into the controls, lets the user edit
 * them and saves them back. Init runs from the ContentRendered handler: it fills the combo boxes
 * from the configuration folders and sets sliders and checkboxes from the shared Save.Data object,
 * the live main window and the touch pad. Only after that does it attach the touch pad size and
 * aspect-lock handlers, so loading the initial values does not fire them. Moving a touch pad
 * slider resizes the pad at once, while the main window is resized only by the apply button.
 * Saving copies the controls into Save.Data, writes memory and then file, and fades in a
 * confirmation tooltip.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using CstmFrickBrd.Model;
using CstmFrickBrd.Util;
using Microsoft.Win32;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace CstmFrickBrd.View
{
  /// <summary>
  /// SettingForm.xaml の相互作用ロジック
  /// </summary>
  public partial class SettingForm
  {
    #region プロパティ
    /// <summary>
    /// メインフォーム参照プロパティ
    /// </summary>
    public Window MainWindow{ get; private set; }

    /// <summary>
    /// コントローラ参照プロパティ
    /// </summary>
    public MainWindow Controller{ get; }

    /// <summary>
    /// プレビュー参照プロパティ
    /// </summary>
    public PreviewController Preview{ get; private set; }

    /// <summary>
    /// タッチパッド参照プロパティ
    /// </summary>
    public TouchPadForm TouchPad{ get; private set; }

    #endregion

    /// <summary>
    /// XMLフォーム初期化
    /// </summary>
    /// <param name="MainWindow">メインフォーム</param>
    /// <param name="controller">コントローラ参照</param>
    /// <param name="preview">プレビューフォーム</param>
    /// <param name="tPad">タッチパッドフォーム</param>
    public SettingForm( Window MainWindow, MainWindow controller, PreviewController preview ,TouchPadForm tPad)
    {
      Controller = controller;
      InitializeComponent();
      // The parameter has the same name as the property, so this. is needed to assign the property
      // rather than the parameter.
      this.MainWindow = MainWindow;
      Preview = preview;
      TouchPad = tPad;
    }

    /// <summary>
    /// フォーム初期化
    /// </summary>
    public void Init()
    {
      //保存データオブジェクト
      Save SaveData = Save.Data;
      // Designフォルダ内の各xamlデータをコンボボックスに追加
      cmBxMainDesignXaml.ItemsSource = UtilConfDir.GetDesignXamlList();
      // Designフォルダ内の各keyConfig.xamlデータをコンボボックスに追加
      cmBxKeyDesign.ItemsSource = UtilConfDir.GetKeyXamlList();
      // Xmlフォルダ内のxmlデータをコンボボックスに追加
      cmBxKeyConfig.ItemsSource = UtilConfDir.GetXmlList();
      // プレビューフォーム用xamlデータをコンボボックスに追加
      cmBxPreviewDesignXaml.ItemsSource = UtilConfDir.GetPreviewXamlList();
      // メインフォーム画像ファイルリストをコンボボックスに追加
      cmBxMainPicture.ItemsSource = UtilConfDir.GetPictureList();
      // 各コンボボックス初期値設定(保存データの値あり)
      cmBxMainDesignXaml.SelectedItem = SaveData.DesignXaml;
      // Each saved name is matched against the list just loaded; a name missing from the list
      // leaves that combo box with no selection.
      cmBxKeyDesign.SelectedItem = SaveData.KeyDesignXaml;
      cmBxKeyConfig.SelectedItem = SaveData.ConfigXml;
      cmBxPreviewDesignXaml.SelectedItem = SaveData.PreviewDesignXaml;
      cmBxMainPicture.SelectedItem = SaveData.MainFormPicture;
      SldrLongPressStartTime.Value = SaveData.KeyStartTimeMs;
      SldrLongPressInterval.Value = SaveData.KeyIntarvalMs;
      SldrMouseInitSpeed.Value = SaveData.MouseInitSpeed;
      SldrMouseInitFrameCount.Value = SaveData.MouseInitFrameCount;
      SldrMouseSpeed.Value = SaveData.MouseSpeed;
      SldrWheelInitSpeed.Value = SaveData.WheelInitSpeed;
      SldrWheelInitFrameCount.Value = SaveData.WheelInitFrameCount;
      SldrWheelSpeed.Value = SaveData.WheelSpeed;
      // Ranges are set before the size values below because a Slider coerces Value into
      // Minimum..Maximum; for example, a 2000-wide window on a 1920-wide work area shows 1920 on
      // its slider.
      SldrMainSizeX.Maximum = SystemParameters.WorkArea.Width;
      SldrMainSizeY.Maximum = SystemParameters.WorkArea.Height;
      SldrTouchPadSizeX.Maximum = SystemParameters.WorkArea.Width;
      SldrTouchPadSizeY.Maximum = SystemParameters.WorkArea.Height;
      SldrMainSizeX.Minimum = this.MainWindow.MinWidth;
      SldrMainSizeY.Minimum = this.MainWindow.MinHeight;
      // The touch pad's minimum comes from its MinimumSize, while the main window's comes from
      // MinWidth/MinHeight.
      SldrTouchPadSizeX.Minimum = TouchPad.MinimumSize.Width;
      SldrTouchPadSizeY.Minimum = TouchPad.MinimumSize.Height;
      cmBxResizeMode.SelectedItem = this.MainWindow.ResizeMode;
      SldrMainSizeX.Value = this.MainWindow.Width;
      SldrMainSizeY.Value = this.MainWindow.Height;
      // The checkbox state is assigned before its Checked/Unchecked handlers are attached, so
      // loading it does not recalculate any aspect rate.
      ChkMainFixRate.IsChecked = SaveData.MainWindowAspectRateFixed;
      SldrTouchPadSizeX.Value = TouchPad.Width;
      SldrTouchPadSizeY.Value = TouchPad.Height;
      ChkTouchPadFixRate.IsChecked = SaveData.TouchPadAspectRateFixed;

      //イベントハンドラ登録
      SldrTouchPadSizeX.ValueChanged += new RoutedPropertyChangedEventHandler<double>(SldrTouchPadSizeX_ValueChanged);
      SldrTouchPadSizeY.ValueChanged += new RoutedPropertyChangedEventHandler<double>(SldrTouchPadSizeY_ValueChanged);
      ChkMainFixRate.Checked += new RoutedEventHandler(ChkMainFixRate_Checked);
      ChkMainFixRate.Unchecked += new RoutedEventHandler(ChkMainFixRate_Unchecked);
      ChkTouchPadFixRate.Checked += new RoutedEventHandler(ChkTpadFixRate_Checked);
      ChkTouchPadFixRate.Unchecked += new RoutedEventHandler(ChkTpadFixRate_Unchecked);
      // The handlers were not running when the checkboxes were loaded, so the height controls are
      // enabled or disabled here directly from the saved flags, matching what the
      // Checked/Unchecked handlers would do.
      SldrMainSizeY.IsEnabled = !SaveData.MainWindowAspectRateFixed;
      tBoxMainSizeY.IsEnabled = !SaveData.MainWindowAspectRateFixed;
      btnLeftMainSizeY.IsEnabled = !SaveData.MainWindowAspectRateFixed;
      btnRightMainSizeY.IsEnabled = !SaveData.MainWindowAspectRateFixed;
      SldrTouchPadSizeY.IsEnabled = !SaveData.TouchPadAspectRateFixed;
      tBoxTouchPadSizeY.IsEnabled = !SaveData.TouchPadAspectRateFixed;
      btnLeftTouchPadSizeY.IsEnabled = !SaveData.TouchPadAspectRateFixed;
      btnRightTouchPadSizeY.IsEnabled = !SaveData.TouchPadAspectRateFixed;
    }

    /// <summary>
    /// 保存ファイルへデータ保存
    /// </summary>
    private void SaveFile()
    {
      //保存データオブジェクト
      Save SaveData = Save.Data;
      // Each combo box needs a selection here; with none, ToString is called on null and throws,
      // and BtnSave_Click's CatchAndShow reports it before the file write is reached.
      SaveData.DesignXaml = cmBxMainDesignXaml.SelectedItem.ToString();
      SaveData.KeyDesignXaml = cmBxKeyDesign.SelectedItem.ToString();
      SaveData.ConfigXml = cmBxKeyConfig.SelectedItem.ToString();
      SaveData.PreviewDesignXaml = cmBxPreviewDesignXaml.SelectedItem.ToString();
      SaveData.MainFormPicture = cmBxMainPicture.SelectedItem.ToString();
      // Convert.ToInt32 rounds a double to the nearest integer with ties to even, so 2.5 becomes 2
      // and 3.5 becomes 4.
      SaveData.KeyStartTimeMs = Convert.ToInt32(SldrLongPressStartTime.Value);
      SaveData.KeyIntarvalMs = Convert.ToInt32(SldrLongPressInterval.Value);
      SaveData.MouseInitFrameCount = Convert.ToInt32(SldrMouseInitFrameCount.Value);
      SaveData.MouseInitSpeed = Convert.ToInt32(SldrMouseInitSpeed.Value);
      SaveData.MouseSpeed = Convert.ToInt32(SldrMouseSpeed.Value);
      SaveData.WheelInitFrameCount = Convert.ToInt32(SldrWheelInitFrameCount.Value);
      SaveData.WheelInitSpeed = Convert.ToInt32(SldrWheelInitSpeed.Value);
      SaveData.WheelSpeed = Convert.ToInt32(SldrWheelSpeed.Value);
      // The resize mode is parsed back from the selected item's text and then stored again at the
      // next line, so the combo box holds the enum value actually applied.
      this.MainWindow.ResizeMode = (ResizeMode)Enum.Parse(typeof(ResizeMode), cmBxResizeMode.SelectedItem.ToString());
      cmBxResizeMode.SelectedItem = this.MainWindow.ResizeMode;
      // The sliders are reset to the real window sizes, so a main window size that was moved but
      // not applied is dropped rather than saved; the touch pad sliders' handlers are attached, so
      // these assignments run them with the pad's current size.
      SldrMainSizeX.Value = this.MainWindow.Width;
      SldrMainSizeY.Value = this.MainWindow.Height;
      SldrTouchPadSizeX.Value = TouchPad.Width;
      SldrTouchPadSizeY.Value = TouchPad.Height;

      //ユーザー設定のデータ更新と保存
      UserConfToObj.SaveObjToMemory(this.MainWindow, TouchPad);
      UserConfToObj.SaveMemoryToFile();

      // The tooltip fades from 1.0 to just under 0.50 in 0.01 steps, about 50 steps of 20 ms,
      // roughly one second.
      ShowSaveToolTip(saveMessage, 20);
    }

    /// <summary>
    /// メインフォーム 表示反映ボタン押下
    /// </summary>
    private void ClickBtnApplyMainForm(object sender, RoutedEventArgs e)
    {
      Log.Debug(Def.S_FSTART);
      // The main window size changes only here, not while the sliders move.
      this.MainWindow.Width = SldrMainSizeX.Value;
      if ( Save.Data.MainWindowAspectRateFixed)
      {
        // With the ratio locked, height is derived from width: for width 800 and AspectRate.Value
        // 1.6 the height is 500. It passes through the height slider first, so it is clamped to
        // that slider's range before it reaches the window.
        SldrMainSizeY.Value = this.MainWindow.Width / Controller.AspectRate.Value;
        this.MainWindow.Height = SldrMainSizeY.Value;
      }
      else
      {
        this.MainWindow.Height = SldrMainSizeY.Value;
      }
      Log.Debug(Def.S_FEND);
    }

    /// <summary>
    /// メインフォーム横幅スライダー移動イベントハンドラ
    /// </summary>
    /// <param name="e">イベント引数</param>
    private void ChangeMainFormSizeX( RoutedPropertyChangedEventArgs<double> e )
    {
      // Only logs; slider movement does not resize the main window, ClickBtnApplyMainForm does.
      Log.Debug(Def.S_FSTART);
      Log.Debug(Def.S_FEND);
    }

    /// <summary>
    /// メインフォーム縦幅スライダー移動イベントハンドラ
    /// </summary>
    /// <param name="e">イベント引数</param>
    private void ChangeMainFormSizeY( RoutedPropertyChangedEventArgs<double> e )
    {
    }

    /// <summary>
    /// ハイパーリンク要求時に呼び出されるEvent
    /// </summary>
    /// <param name="sender">要求オブジェクト</param>
    /// <param name="e">RequestNavigateEventArgs</param>
    private void RequestNavigate( object sender, System.Windows.Navigation.RequestNavigateEventArgs e )
    {
      // Failures are reported with the message for opening the save data file.
      UtilExcept.CatchAndShow(() => RequestNavigate(e), ex => Properties.Resources.MsgErrOpenSaveDataFile + ex.Message);
    }

    /// <summary>
    /// ハイパーリンク要求時に呼び出されるEvent
    /// </summary>
    /// <param name="e">RequestNavigateEventArgs</param>
    private static void RequestNavigate( System.Windows.Navigation.RequestNavigateEventArgs e )
    {
      // The link's own URI is not used; the save file path is started instead, and Handled stops
      // the event from routing further.
      System.Diagnostics.Process.Start(UtilConfFile.GetSaveFilePath());
      e.Handled = true;
    }

    #region ボタン押下イベント

    /// <summary>
    /// ボタン押下時のイベント
    /// </summary>
    /// <param name="sender">要求オブジェクト</param>
    /// <param name="e">イベント引数</param>
    private void ClickBtnSlider( object sender, RoutedEventArgs e )
    {
      // Any exception is shown with its full ToString text.
      UtilExcept.CatchAndShow(() => ChangeSliderOnPressButton(sender, e), ex => ex.ToString());
    }

    /// <summary>
    /// スライダーのオンプレスボタン
    /// </summary>
    /// <param name="sender">要求オブジェクト</param>
    /// <param name="e">イベント引数</param>
    private void ChangeSliderOnPressButton( object sender, RoutedEventArgs e )
    {
      Log.Debug(Def.S_FSTART);
      // Senders that are not FrameworkElements are ignored.
      FrameworkElement elemSender = sender as FrameworkElement;
      if ( elemSender == null )
      {
        return;
      }
      Slider targetSlider = null;
      // Buttons are identified by comparing Name strings; each left button steps its slider down
      // by SmallChange.
      if (        elemSender.Name == btnLeftLongPressStartTime.Name )
      {
        targetSlider = SldrLongPressStartTime;
      }
      else if ( elemSender.Name == btnLeftLongPressInterval.Name )
      {
        targetSlider = SldrLongPressInterval;
      }
      else if ( elemSender.Name == btnLeftMouseInitSpeed.Name )
      {
        targetSlider = SldrMouseInitSpeed;
      }
      else if ( elemSender.Name == btnLeftMouseInitFrameCount.Name )
      {
        targetSlider = SldrMouseInitFrameCount;
      }
      else if ( elemSender.Name == btnLeftMouseSpeed.Name )
      {
        targetSlider = SldrMouseSpeed;
      }
      else if ( elemSender.Name == btnLeftWheelInitSpeed.Name )
      {
        targetSlider = SldrWheelInitSpeed;
      }
      else if ( elemSender.Name == btnLeftWheelInitFrameCount.Name )
      {
        targetSlider = SldrWheelInitFrameCount;
      }
      else if ( elemSender.Name == btnLeftWheelSpeed.Name)
      {
        targetSlider = SldrWheelSpeed;
      }
      else if ( elemSender.Name == btnLeftMainSizeX.Name )
      {
        targetSlider = SldrMainSizeX;
      }
      else if ( elemSender.Name == btnLeftMainSizeY.Name )
      {
        targetSlider = SldrMainSizeY;
      }
      else if ( elemSender.Name == btnLeftTouchPadSizeX.Name)
      {
        targetSlider = SldrTouchPadSizeX;
      }
      else if ( elemSender.Name == btnLeftTouchPadSizeY.Name)
      {
        targetSlider = SldrTouchPadSizeY;
      }
      if ( targetSlider != null )
      {
        // The step is clamped at Minimum: with Minimum 0, SmallChange 10 and Value 5, the result
        // is 0, not -5.
        if ( targetSlider.Value - targetSlider.SmallChange < targetSlider.Minimum)
        {
          targetSlider.Value = targetSlider.Minimum;
          return;
        }
        targetSlider.Value -= targetSlider.SmallChange;
        Log.Debug(Def.S_FEND);
        return;
      }
      // 左ボタンでなく右ボタンを押下したとき
      if (        elemSender.Name == btnRightLongPressStartTime.Name )
      {
        targetSlider = SldrLongPressStartTime;
      }
      else if ( elemSender.Name == btnRightLongPressInterval.Name )
      {
        targetSlider = SldrLongPressInterval;
      }
      else if ( elemSender.Name == btnRightMouseInitSpeed.Name )
      {
        targetSlider = SldrMouseInitSpeed;
      }
      else if ( elemSender.Name == btnRightMouseInitFrameCount.Name )
      {
        targetSlider = SldrMouseInitFrameCount;
      }
      else if ( elemSender.Name == btnRightMouseSpeed.Name )
      {
        targetSlider = SldrMouseSpeed;
      }
      else if ( elemSender.Name == btnRightWheelInitSpeed.Name )
      {
        targetSlider = SldrWheelInitSpeed;
      }
      else if ( elemSender.Name == btnRightWheelInitFrameCount.Name )
      {
        targetSlider = SldrWheelInitFrameCount;
      }
      else if ( elemSender.Name == btnRightWheelSpeed.Name)
      {
        targetSlider = SldrWheelSpeed;
      }
      else if ( elemSender.Name == btnRightMainSizeX.Name )
      {
        targetSlider = SldrMainSizeX;
      }
      else if ( elemSender.Name == btnRightMainSizeY.Name )
      {
        targetSlider = SldrMainSizeY;
      }
      else if ( elemSender.Name == btnRightTouchPadSizeX.Name)
      {
        targetSlider = SldrTouchPadSizeX;
      }
      else if ( elemSender.Name == btnRightTouchPadSizeY.Name)
      {
        targetSlider = SldrTouchPadSizeY;
      }
      if ( targetSlider != null )
      {
        // The step is clamped at Maximum: with Maximum 1000, SmallChange 10 and Value 995, the
        // result is 1000. For the touch pad sliders this change also fires their ValueChanged
        // handlers and resizes the pad.
        if ( targetSlider.Value + targetSlider.SmallChange > targetSlider.Maximum)
        {
          targetSlider.Value = targetSlider.Maximum;
        }
        else
        {
          Log.Debug(Def.S_FEND);
          targetSlider.Value += targetSlider.SmallChange;
        }
      }
    }

    /// <summary>
    /// 縦横比固定の状態が切り替わった場合に呼び出される
    /// </summary>
    private void ChangeMainFormChecked()
    {
      // While the ratio is locked, height comes from width, so every height control is disabled.
      SldrMainSizeY.IsEnabled = false;
      tBoxMainSizeY.IsEnabled = false;
      btnLeftMainSizeY.IsEnabled = false;
      btnRightMainSizeY.IsEnabled = false;

      // The flag is set before CalcAspectRate is called; ClickBtnApplyMainForm later divides the
      // width by AspectRate.Value while this flag is true.
      Save.Data.MainWindowAspectRateFixed = true;
      Controller.AspectRate.CalcAspectRate();
    }

    /// <summary>
    /// 縦横比固定復帰の状態が切り替わった場合に呼び出される
    /// </summary>
    private void ChangeMainFormUnChecked()
    {
      // Unlocking restores the height controls; the stored aspect rate is left as it is.
      SldrMainSizeY.IsEnabled = true;
      tBoxMainSizeY.IsEnabled = true;
      btnLeftMainSizeY.IsEnabled = true;
      btnRightMainSizeY.IsEnabled = true;
      Save.Data.MainWindowAspectRateFixed = false;
    }

    #endregion

    /// <summary>
    /// タッチパッド横幅のフォームを固定したとき
    /// </summary>
    private void ChangeTpadFormChecked()
    {
      // The touch pad version of the lock: height controls are disabled and its own aspect-rate
      // object is recalculated after the flag is set.
      SldrTouchPadSizeY.IsEnabled = false;
      tBoxTouchPadSizeY.IsEnabled = false;
      btnLeftTouchPadSizeY.IsEnabled = false;
      btnRightTouchPadSizeY.IsEnabled = false;

      Save.Data.TouchPadAspectRateFixed = true;
      TouchPad.AspectRate.CalcAspectRateForm();
    }

    /// <summary>
    /// タッチパッド横幅の固定を外した時
    /// </summary>
    private void ChangeTpadFormUnChecked()
    {
      // Re-enables manual touch pad height; ChangeTouchPadSizeX stops deriving the height once the
      // flag is false.
      SldrTouchPadSizeY.IsEnabled = true;
      tBoxTouchPadSizeY.IsEnabled = true;
      btnLeftTouchPadSizeY.IsEnabled = true;
      btnRightTouchPadSizeY.IsEnabled = true;
      Save.Data.TouchPadAspectRateFixed = false;
    }

    /// <summary>
    /// タガタパッドの横幅スライダー移動イベントハンドラ
    /// </summary>
    /// <param name="e">イベント引数</param>
    private void ChangeTouchPadSizeX( RoutedPropertyChangedEventArgs<double> e )
    {
      // The touch pad is a Windows Forms form and may already be closed; a disposed pad is skipped
      // instead of resized.
      if ( TouchPad is null || TouchPad.IsDisposed)
      {
        return;
      }
      // The cast truncates toward zero, so 350.7 becomes 350, because the form's Width is an int.
      TouchPad.Width = (int)e.NewValue;
      // The pad's position is reset after every size change.
      Controller.SetTouchPadLocation();
      if ( Save.Data.TouchPadAspectRateFixed)
      {
        // With the lock on, the height slider is set to width divided by the ratio, for example
        // 300 / 1.5 = 200; that assignment fires SldrTouchPadSizeY_ValueChanged, which applies the
        // height to the pad.
        SldrTouchPadSizeY.Value = TouchPad.Width / TouchPad.AspectRate.Value;
      }
    }

    /// <summary>
    /// タガタパッドの縦幅スライダー移動イベントハンドラ
    /// </summary>
    /// <param name="e">イベント引数</param>
    private void ChangeTouchPadSizeY( RoutedPropertyChangedEventArgs<double> e )
    {
      if ( TouchPad is null || TouchPad.IsDisposed)
      {
        return;
      }
      // The width is not adjusted here even when locked; the height controls are disabled while
      // the lock is on.
      TouchPad.Height = (int)e.NewValue;
      Controller.SetTouchPadLocation();
    }

    /// <summary>
    /// 保存時のメッセージ表示
    /// </summary>
    /// <param name="elem">表示中のフレームワーク要素</param>
    /// <param name="delayMs">ディレイ時間[ms]</param>
    private async void ShowSaveToolTip(FrameworkElement elem, int delayMs)
    {
      // Only a ToolTip object can be faded; an element with a string tooltip or none is skipped.
      if ( !( elem.ToolTip is ToolTip toolTip ) )
      {
        return;
      }
      // Opacity is reset to full so each call starts the fade from the beginning.
      toolTip.Opacity = 1.0;
      toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
      toolTip.PlacementTarget = elem;
      toolTip.IsOpen          = true;
      // Each step awaits on the UI thread without blocking it; with 70 ms steps the fade takes
      // about 3.5 seconds.
      while ( toolTip.Opacity >= 0.50 )
      {
        await Task.Delay(delayMs);
        toolTip.Opacity -= 0.01;
      }
      toolTip.IsOpen = false;
    }

    /// <summary>
    /// フォーム終了時の後処理
    /// </summary>
    private void CloseForm()
    {
      // Removing a new delegate instance works because delegates compare equal when target and
      // method match.
      SldrTouchPadSizeX.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(SldrTouchPadSizeX_ValueChanged);
      SldrTouchPadSizeY.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(SldrTouchPadSizeY_ValueChanged);
      // The main window's native handle is passed to WinApi.SetNotActiveWindow as the form closes.
      WinApi.SetNotActiveWindow((new WindowInteropHelper(this.MainWindow)).Handle);
    }

    /// <summary>
    /// 画像が変更された場合に
    /// </summary>
    private void ChangePicture()
    {
      // With no picture name, no message is shown.
      if (        string.IsNullOrEmpty(cmBxMainPicture.SelectedValue.ToString()))
      {
        return;
      }
        // The message is shown when the selected main design's name does not contain "Picture".
        if ( ! cmBxMainDesignXaml.SelectedValue.ToString().Contains("Picture"))
        {
          ShowSaveToolTip(msgPictureChange, 70);
        }
    }

    #region イベントハンドラ

    /// <summary>
    /// タッチパッド横幅スライダー値変更イベント
    /// </summary>
    /// <param name="sender">要求オブジェクト</param>
    /// <param name="e">イベント引数</param>
    private void SldrTouchPadSizeX_ValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e )
    {
      // Each handler runs its work through CatchAndShow so an exception is shown as a message
      // instead of leaving the UI event.
      UtilExcept.CatchAndShow(() => ChangeTouchPadSizeX(e), ex => ex.ToString());
    }

    /// <summary>
    /// タッチパッド縦幅スライダー値変更イベント
    /// </summary>
    /// <param name="sender">要求オブジェクト</param>
    /// <param name="e">イベント引数</param>
    private void SldrTouchPadSizeY_ValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e )
    {
      UtilExcept.CatchAndShow(() => ChangeTouchPadSizeY(e), ex => ex.ToString());
    }

    /// <summary>
    /// 保存ボタン押下イベント
    /// </summary>
    /// <param name="sender">要求オブジェクト</param>
    /// <param name="e">イベント引数</param>
    private void BtnSave_Click( object sender, RoutedEventArgs e )
    {
      // Save failures are reported with the write-error message followed by the exception text.
      UtilExcept.CatchAndShow(() => SaveFile(), ex => Properties.Resources.MsgErrWriteSaveDataFile + ex.Message);
    }

    /// <summary>
    /// キャンセルボタン押下イベント
    /// </summary>
    /// <param name="sender">要求オブジェクト</param>
    /// <param name="e">イベント引数</param>
    private void BtnCancel_Click( object sender, RoutedEventArgs e )
    {
      // Cancel only closes the form; nothing is written to the file, but lock flags already set in
      // Save.Data by the checkboxes stay changed in memory.
      UtilExcept.CatchAndShow(() => Close(), ex => Properties.Resources.MsgErrCloseSettingForm + ex.Message);
    }

    /// <summary>
    /// メインフォーム画像選択変更イベント
    /// </summary>
    /// <param name="sender">要求オブジェクト</param>
    /// <param name="e">イベント引数</param>
    private void CmBxMainPicture_SelectionChanged( object sender, SelectionChangedEventArgs e )
    {
      UtilExcept.CatchAndShow(() => ChangePicture(), ex => ex.ToString());
    }

    /// <summary>
    /// フォーム終了イベント
    /// </summary>
    /// <param name="sender">要求オブジェクト</param>
    /// <param name="e">イベント引数</param>
    private void SettingForm_Closed( object sender, EventArgs e )
    {
      // Closing detaches the touch pad slider handlers before the main window handle is passed on.
      UtilExcept.CatchAndShow(() => CloseForm(), ex => ex.ToString());
    }

    /// <summary>
    /// メインフォーム縦横比固定チェックイベント
    /// </summary>
    /// <param name="sender">要求オブジェクト</param>
    /// <param name="e">イベント引数</param>
    private void ChkMainFixRate_Checked( object sender, RoutedEventArgs e )
    {
      // These checkbox handlers run only after Init has attached them.
      UtilExcept.CatchAndShow(() => ChangeMainFormChecked(), ex => ex.ToString());
    }

    /// <summary>
    /// メインフォーム縦横比固定チェック解除イベント
    /// </summary>
    /// <param name="sender">要求オブジェクト</param>
    /// <param name="e">イベント引数</param>
    private void ChkMainFixRate_Unchecked( object sender, RoutedEventArgs e )
    {
      UtilExcept.CatchAndShow(() => ChangeMainFormUnChecked(), ex => ex.ToString());
    }

    /// <summary>
    /// タッチパッド縦横比固定チェックイベント
    /// </summary>
    /// <param name="sender">要求オブジェクト</param>
    /// <param name="e">イベント引数</param>
    private void ChkTpadFixRate_Checked( object sender, RoutedEventArgs e )
    {
      UtilExcept.CatchAndShow(() => ChangeTpadFormChecked(), ex => ex.ToString());
    }

    /// <summary>
    /// タッチパッド縦横比固定チェック解除イベント
    /// </summary>
    /// <param name="sender">要求オブジェクト</param>
    /// <param name="e">イベント引数</param>
    private void ChkTpadFixRate_Unchecked( object sender, RoutedEventArgs e )
    {
      UtilExcept.CatchAndShow(() => ChangeTpadFormUnChecked(), ex => ex.ToString());
    }

    /// <summary>
    /// フォーム描画完了イベント
    /// </summary>
    /// <param name="sender">要求オブジェクト</param>
    /// <param name="e">イベント引数</param>
    private void settingForm_ContentRendered( object sender, EventArgs e )
    {
      // Init runs after the window first renders, so the combo boxes and sliders are filled only
      // then.
      UtilExcept.CatchAndShow(() => Init(), ex => ex.ToString());
    }

    #endregion
  }
}

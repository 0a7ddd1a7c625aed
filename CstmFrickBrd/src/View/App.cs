/*
 * Starts the program: Main runs a WPF application whose Startup handler calls Start, which reads
 * the instance id, loads the save data and the key config, and builds the main window from design
 * XAML files. A MainWindow controller then wires the window in two stages, before and after Show.
 * Any exception during start is shown to the user.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CstmFrickBrd.Model;
using CstmFrickBrd.Util;

namespace CstmFrickBrd.View {
    /// <summary>
    /// 起動処理。保存データとキー設定を読み、デザインファイルからメイン画面を作って表示する。
    /// </summary>
    public class App : Application {
        /// <summary>
        /// Command line argument that TaskNotify passes: ProcessInstanceId=N.
        /// </summary>
        private static readonly string PidStr = "ProcessInstanceId=";

        [STAThread]
        public static void Main(string[] args) {
            var app = new App { ShutdownMode = ShutdownMode.OnMainWindowClose };
            app.Startup += (s, e) => {
                UtilExcept.CatchAndShow(
                    () => app.Start(e.Args),
                    ex => "起動処理に失敗しました。エラー内容=" + ex.Message
                );
                // Without a main window nothing would end the program.
                if (app.MainWindow == null) {
                    app.Shutdown();
                }
            };
            app.Run();
        }

        private void Start(string[] args) {
            Log.Debug(Def.S_FSTART);
            // An argument "ProcessInstanceId=3" sets ProcessInstanceId to "3", which
            // GetSaveFilePath turns into save3.xml; without the argument the id keeps its prior
            // value.
            var pid = args.FirstOrDefault(a => a.StartsWith(PidStr));
            if (pid != null) {
                ProcessData.ProcessInstanceId = pid.Substring(PidStr.Length);
            }
            Save.LoadFile();
            AppData.Conf = UtilXml.Deserialize<Config>(Path.Combine(UtilConfDir.XmlDir, Save.Data.ConfigXml));

            var window = (Window)UtilConfDir.ReadXaml(Path.Combine(UtilConfDir.DesignDir, Save.Data.DesignXaml));
            // Merging the key design into the window's resources lets AutoGridBuilder find
            // KeyCenterLabel and KeyFlickLabel through TryFindResource.
            window.Resources.MergedDictionaries.Add(
                (ResourceDictionary)UtilConfDir.ReadXaml(Path.Combine(UtilConfDir.DesignDir, Save.Data.KeyDesignXaml)));

            var controller = new MainWindow(window) {
                FirstGrid = window.FindName("FirstGrid") as Grid,
                MainGrid = window.FindName("MainGrid") as Grid,
            };
            controller.MakeLangList();
            controller.InitImeMode();
            controller.MakePointsTable();
            controller.BuildGrid();
            controller.BuildTouchEvent();
            controller.LoadPosition();

            // Setting MainWindow before Show lets the Startup handler see a window, so it does not
            // shut down, and makes closing this window end the program under OnMainWindowClose.
            MainWindow = window;
            window.Show();
            // These need the window's handle and position.
            controller.BuildPreviewWindow();
            controller.BuildPicture();
            controller.InitComponent();
            Log.Debug(Def.S_FEND);
        }
    }
}

/*
 * Keeps a tray icon whose context menu launches numbered instances of FlickTouch.exe, while the
 * form itself stays invisible. Menu_ItemClicked routes each click to adding, removing or launching
 * the numbered 起動:n items, and shows any exception as a balloon tip. Numbered items sit at the top
 * of the menu, newest first. Their count both names the next item and guards removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TaskNotify
{
    public class Form : System.Windows.Forms.Form
    {
        public Form()
        {
            // Creates the visible tray icon; the form itself is never shown.
            InitializeComponent();
        }

        #region イベント
        /// <summary>
        /// コンテキストメニュー > クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Menu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            try
            {
                if (e.ClickedItem == this.exitTaskTray)
                {
                    // 終了処理
                    Application.Exit();
                }
                else if (e.ClickedItem == this.startAllProcess)
                {
                    // 全て起動
                    StartAllProcess();
                }
                else if (e.ClickedItem == this.createNew)
                {
                    // 新規画面
                    CreateNew();
                }
                else if (e.ClickedItem == this.deleteItem)
                {
                    // 画面削除
                    DeleteMenu();
                }
                else
                {
                    // 画面起動
                    LaunchProcess(e);
                }
            }
            catch (Exception ex)
            {
                ShowBalloon(ex.Message);
            }
        }
        #endregion

        #region コンテキストメニュー制御
        /// <summary>
        /// 全て起動する。
        /// </summary>
        private void StartAllProcess()
        {
            // The 全て起動 item also contains 起動 but has no colon, so LaunchProcess returns for it
            // without starting anything.
            menu.Items
                .Cast<ToolStripItem>()
                .Where(item => item.Text.Contains(MenuLaunchStr))
                .ToList()
                .ForEach(i =>
                {
                    LaunchProcess(i.Text);
                });
        }
        /// <summary>
        /// 画面削除
        /// </summary>
        private void DeleteMenu()
        {
            // Counting only 起動: items keeps removal from reaching the separator or command items
            // once no numbered item is left.
            if(menu.Items
                .Cast<ToolStripItem>()
                .Count(item => item.Text.Contains(MenuLaunchStr + ":")) > 0)
            {
                // CreateNew inserts at index 0, so this removes the newest, highest-numbered item.
                menu.Items.RemoveAt(0);
                return;
            }
            ShowBalloon("これ以上削除できません。");
        }
        /// <summary>
        /// 新規画面
        /// </summary>
        private void CreateNew()
        {
            // The count becomes the suffix: with only 起動:0 present it is 1, giving 起動:1; after
            // deletions numbers are reused.
            var num = menu.Items
                .Cast<ToolStripItem>()
                .Count(item => item.Text.Contains(MenuLaunchStr + ":"));

            var item = new ToolStripMenuItem(MenuLaunchStr + ":" + num);

            menu.Items.Insert(0, item);
        }
        /// <summary>
        /// バルーン表示
        /// </summary>
        /// <param name="str"></param>
        private void ShowBalloon(string str)
        {
            notifyIcon.BalloonTipText = str;
            // The timeout is in milliseconds, so this asks for 30 seconds.
            notifyIcon.ShowBalloonTip(30 * 1000);
        }
        #endregion

        #region プロセス制御
        /// <summary>
        /// プロセス起動
        /// </summary>
        /// <param name="e"></param>
        private void LaunchProcess(ToolStripItemClickedEventArgs e)
        {
            LaunchProcess(e.ClickedItem.Text);
        }
        /// <summary>
        /// プロセス起動
        /// </summary>
        /// <param name="menuStr"></param>
        private void LaunchProcess(string menuStr)
        {
            var arg = "";
            // For 起動:2 the parts are 起動 and 2; text without a colon gives one part and is skipped.
            var idStr = menuStr.Split(new char[] { ':' });

            if (idStr.Length < 2) return;

            arg = idStr[1];
            // Looks in the current working directory and passes one argument such as
            // ProcessInstanceId=2.
            Process.Start(Directory.GetCurrentDirectory() + "\\FlickTouch.exe", PidStr + arg);
        }
        /// <summary>
        /// 全て終了する
        /// </summary>
        private void KillAllProcess()
        {
            // Only FlickTouch processes whose assembly carries this GUID get a close request, not
            // a forced kill.
            Process.GetProcessesByName("FlickTouch")
                .Where(p => GetGuid(p) == "D7A3995E-1288-4206-BBD4-26BE3E9FB096")
                .ToList()
                .ForEach(p => p.CloseMainWindow());
        }
        /// <summary>
        /// オリジナルファイル名の取得
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private string GetOriginalFilename(Process p)
        {
            string OriginalFileName = "";

            try
            {
                // Reading another process's module can throw; the message is shown and an empty
                // string returned.
                OriginalFileName = p.MainModule.FileVersionInfo.OriginalFilename;
            }
            catch (Exception ex)
            {
                ShowBalloon(ex.Message);
            }

            return OriginalFileName;
        }
        /// <summary>
        /// プロセスのGUIDを調べる。
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        private string GetGuid(Process process)
        {
            string guid = "";
            // Loads the main module's assembly file to read its GuidAttribute; any failure is
            // shown as a balloon and yields an empty string.
            try
            {
                //アセンブリのロード
                var assembly = Assembly.LoadFile(process.MainModule?.FileName ?? "");
                if (assembly == null) return "";
                //アセンブリからGuidAttributeを取得する
                var att = (GuidAttribute)assembly.GetCustomAttribute(typeof(GuidAttribute));
                if (att == null) return "";
                guid = att.Value;
            }
            catch (Exception ex)
            {
                ShowBalloon(ex.Message);
            }
            return guid;
        }
        #endregion

        //タグ定数
        public static readonly string PidStr = "ProcessInstanceId=";//定数

        //コンテキストメニュー起動のテキスト
        static readonly string MenuLaunchStr = "起動";

        #region Windows フォーム デザイナで生成されたコード
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Starts the menu with 起動:0 above the separator, attaches it to the tray icon and hides
        /// the form with zero opacity and no taskbar entry.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form));
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.menu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.launch0 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.createNew = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startAllProcess = new System.Windows.Forms.ToolStripMenuItem();
            this.exitTaskTray = new System.Windows.Forms.ToolStripMenuItem();
            this.menu.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon
            // 
            this.notifyIcon.BalloonTipTitle = "FlickTouch";
            this.notifyIcon.ContextMenuStrip = this.menu;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "FlickTouchTaskNotify";
            this.notifyIcon.Visible = true;
            // 
            // menu
            // 
            this.menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.launch0,
            this.toolStripSeparator1,
            this.createNew,
            this.deleteItem,
            this.startAllProcess,
            this.exitTaskTray});
            this.menu.Name = "menu";
            this.menu.Size = new System.Drawing.Size(166, 120);
            this.menu.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.Menu_ItemClicked);
            // 
            // launch0
            // 
            this.launch0.Name = "launch0";
            this.launch0.Size = new System.Drawing.Size(165, 22);
            this.launch0.Text = "起動:0";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(162, 6);
            // 
            // createNew
            // 
            this.createNew.Name = "createNew";
            this.createNew.Size = new System.Drawing.Size(165, 22);
            this.createNew.Text = "新規画面";
            // 
            // deleteItem
            // 
            this.deleteItem.Name = "deleteItem";
            this.deleteItem.Size = new System.Drawing.Size(165, 22);
            this.deleteItem.Text = "末尾の画面を削除";
            // 
            // startAllProcess
            // 
            this.startAllProcess.Name = "startAllProcess";
            this.startAllProcess.Size = new System.Drawing.Size(165, 22);
            this.startAllProcess.Text = "全て起動";
            // 
            // exitTaskTray
            // 
            this.exitTaskTray.Name = "exitTaskTray";
            this.exitTaskTray.Size = new System.Drawing.Size(165, 22);
            this.exitTaskTray.Text = "タスクトレイ終了";
            // 
            // Form
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(120, 0);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form";
            this.Opacity = 0;
            this.ShowInTaskbar = false;
            this.Text = "FlickTouchTaskNotify";
            this.menu.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Container that owns the tray icon and menu, so Dispose releases them together.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip menu;
        private System.Windows.Forms.ToolStripMenuItem exitTaskTray;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem createNew;
        private System.Windows.Forms.ToolStripMenuItem launch0;
        private System.Windows.Forms.ToolStripMenuItem deleteItem;
        private System.Windows.Forms.ToolStripMenuItem startAllProcess;
    }
    #endregion

}

/*
 * Drives TaskNotify's tray form from the outside by reading its private fields through reflection
 * and replaying mouse events on its context menu. All of this runs on UiThread's single STA
 * thread. Each test builds a fresh form and makes a fresh temporary directory the current
 * directory; Dispose restores the old directory, disposes the form on the UI thread and deletes
 * the temporary directory. Launches are observed through a shell script named FlickTouch.exe that
 * records its arguments. Parallel runs are turned off because the tests change the process-wide
 * current directory and share one UI thread and one Application.Exit.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Drives the tray menu of TaskNotify.Form as Program builds it, clicking its items.
    /// </summary>
    public class TaskNotifyTests : IDisposable
    {
        private readonly string oldDir = Directory.GetCurrentDirectory();
        private readonly string workDir = Path.Combine(Path.GetTempPath(), "tasknotify-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so the form exists before the
        /// current directory is switched.
        /// </summary>
        private readonly TaskNotify.Form form = UiThread.Run(() => new TaskNotify.Form());

        public TaskNotifyTests()
        {
            Directory.CreateDirectory(workDir);
            Directory.SetCurrentDirectory(workDir);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(oldDir);
            UiThread.Run(form.Dispose);
            Directory.Delete(workDir, true);
        }

        private T Field<T>(string name) => Field<T>(form, name);

        /// <summary>
        /// Reads a private instance field by name; a wrong name makes GetField return null, and the
        /// call then fails with NullReferenceException.
        /// </summary>
        private static T Field<T>(TaskNotify.Form tray, string name) =>
            (T)typeof(TaskNotify.Form).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tray);

        private string[] Texts() => Field<ContextMenuStrip>("menu").Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray();

        /// <summary>Opens the tray menu and clicks the item with the mouse: move, press, release.</summary>
        private void Click(string text) => UiThread.Run(() => Click(Field<ContextMenuStrip>("menu"), text));

        /// <summary>
        /// Show lays out the menu first, so the item's Bounds are real; the press lands at the
        /// item's centre, for example bounds (2, 30, 100, 22) give the point (52, 41).
        /// </summary>
        internal static void Click(ContextMenuStrip menu, string text)
        {
            menu.Show(0, 0);
            var bounds = menu.Items.Cast<ToolStripItem>().First(i => i.Text == text).Bounds;
            var args = new MouseEventArgs(MouseButtons.Left, 1, bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0);
            foreach (var name in new[] { "OnMouseMove", "OnMouseDown", "OnMouseUp" })
            {
                // The protected handlers are picked by their exact MouseEventArgs overload and
                // called in the order move, down, up, so the item is selected before it is
                // pressed.
                menu.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(MouseEventArgs) }, null)
                    .Invoke(menu, new object[] { args });
            }
        }

        private string Balloon() => Field<NotifyIcon>("notifyIcon").BalloonTipText;

        /// <summary>A FlickTouch.exe that writes its arguments, one start a line.</summary>
        private string FakeFlickTouch()
        {
            var exe = Path.Combine(workDir, "FlickTouch.exe");
            // The script appends all of its arguments as one line to args.txt beside itself, so
            // each start adds one line; it needs a shell and the chmod that follows.
            File.WriteAllText(exe, "#!/bin/sh\necho \"$@\" >> \"$(dirname \"$0\")/args.txt\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + exe).WaitForExit();
            return Path.Combine(workDir, "args.txt");
        }

        /// <summary>
        /// Polls up to 100 times, 100 ms apart (about 10 s). Once the count is reached it waits 200
        /// ms more so that late writers can land, then reads again. On timeout it returns whatever
        /// lines exist, or none.
        /// </summary>
        private static string[] WaitLines(string file, int count)
        {
            for (int i = 0; i < 100; i++)
            {
                if (File.Exists(file) && File.ReadAllLines(file).Length >= count)
                {
                    Thread.Sleep(200);
                    return File.ReadAllLines(file);
                }
                Thread.Sleep(100);
            }
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        [Fact]
        public void CreateNewAddsNumberedEntriesAtTheTop()
        {
            Click("新規画面");
            // The first new entry is numbered 1 and goes above the existing 起動:0.
            Assert.Equal("起動:1", Texts()[0]);
            Click("新規画面");
            Assert.Equal(new[] { "起動:2", "起動:1", "起動:0" }, Texts().Take(3));
        }

        [Fact]
        public void DeleteRemovesNewestAndRefusesWhenNoneIsLeft()
        {
            Click("新規画面");
            Click("末尾の画面を削除");
            Assert.Equal("起動:0", Texts()[0]);
            // This removes 起動:0, so no numbered entries are left; the next delete must leave the
            // menu unchanged and set the balloon text.
            Click("末尾の画面を削除");
            var left = Texts();
            Assert.DoesNotContain(left, t => t.StartsWith("起動:"));
            Click("末尾の画面を削除");
            Assert.Equal(left, Texts());
            Assert.Equal("これ以上削除できません。", Balloon());
        }

        [Fact]
        public void LaunchStartsFlickTouchWithInstanceId()
        {
            var args = FakeFlickTouch();
            Click("新規画面");
            Click("起動:1");
            Assert.Equal(new[] { "ProcessInstanceId=1" }, WaitLines(args, 1));
        }

        [Fact]
        public void LaunchWithoutFlickTouchShowsTheErrorAndKeepsRunning()
        {
            // No FlickTouch.exe exists in the working directory, so the failure shows up as
            // balloon text and the menu keeps responding.
            Click("起動:0");
            Assert.False(string.IsNullOrEmpty(Balloon()));
            Click("新規画面");
            Assert.Equal("起動:1", Texts()[0]);
        }

        [Fact]
        public void StartAllStartsEveryNumberedEntryOnly()
        {
            var args = FakeFlickTouch();
            Click("新規画面");
            Click("全て起動");
            var lines = WaitLines(args, 2);
            // The two processes may write in either order, so the lines are sorted; exactly two
            // lines means the other menu items started nothing.
            Assert.Equal(new[] { "ProcessInstanceId=0", "ProcessInstanceId=1" }, lines.OrderBy(l => l));
        }

        [Fact]
        public void ExitEndsTheMessageLoop()
        {
            var loop = UiThread.Start(() =>
            {
                using (var tray = new TaskNotify.Form())
                {
                    var menu = Field<ContextMenuStrip>(tray, "menu");
                    EventHandler once = null;
                    // The handler removes itself first so it clicks only once, on the first idle
                    // of the running loop; the exit item must end Application.Run, or Wait times
                    // out.
                    once = (s, e) => { Application.Idle -= once; Click(menu, "タスクトレイ終了"); };
                    Application.Idle += once;
                    Application.Run();
                }
            });
            Assert.True(loop.Wait(10000));
        }

        [Fact]
        public void SecondCopyEndsAtOnce()
        {
            // Invoke with null arguments works only if the entry point takes no parameters.
            var main = typeof(TaskNotify.Form).Assembly.EntryPoint;
            var running = new ManualResetEventSlim();
            var first = UiThread.Start(() =>
            {
                EventHandler once = null;
                // running is set once the first copy's message loop has gone idle.
                once = (s, e) => { Application.Idle -= once; running.Set(); };
                Application.Idle += once;
                main.Invoke(null, null);
            });
            Assert.True(running.Wait(10000));
            var second = new Thread(() => main.Invoke(null, null));
            second.Start();
            // The second copy must return within 5 s while the first keeps running.
            Assert.True(second.Join(5000));
            Assert.False(first.IsCompleted);
            // As UiThread notes, the quit message goes to the UI thread, which ends the first
            // copy's loop.
            Application.Exit();
            Assert.True(first.Wait(10000));
        }
    }
}

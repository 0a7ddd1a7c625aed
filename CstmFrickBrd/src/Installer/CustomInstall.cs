/*
 * Registers a Windows Task Scheduler task during setup that starts the installed executable
 * elevated under the installing user. It also launches that executable once the installation is
 * committed, and deletes the task again on rollback or uninstall. The install framework drives the
 * overridden Install, Commit, Rollback and Uninstall steps. RegisterTask and RemoveTask get the
 * task name from GetExeName, so both address the same task in the root folder. Every step catches
 * its own exceptions and shows them in a message box instead of rethrowing them, so a failure
 * there does not abort the surrounding setup step.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Configuration.Install;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CstmFrickBrd.Util;

using TaskScheduler;


namespace CstmFrickBrd.Installer {
  [System.ComponentModel.RunInstaller(true)]
  public class CustomInstall : System.Configuration.Install.Installer {
    public override void Install(IDictionary stateSaver) {
      try {
        base.Install(stateSaver);

        // Context.Parameters is a StringDictionary, so its keys ignore case; "assemblypath" here
        // and "AssemblyPath" in Commit read the same value, which is the path of the installed
        // executable.
        string assemblyPath = Context.Parameters["assemblypath"];

        RegisterTask(assemblyPath);

      } catch (Exception e) {
        // The exception is only displayed; the installation goes on without the scheduled task.
        MessageBox.Show(e.ToString());
      }
    }

    public override void Commit(IDictionary stateSaver) {
      try {
        // Runs the freshly installed executable as soon as setup has committed.
        Process.Start(Context.Parameters["AssemblyPath"]);
      } catch (Exception e) {
        MessageBox.Show(e.ToString());
      }
    }

    public override void Rollback(IDictionary stateSaver) {
      try {
        RemoveTask();
      } catch (Exception ex) {
        System.Windows.MessageBox.Show(ex.ToString());
      }
    }

    public override void Uninstall(IDictionary stateSaver) {
      try {
        base.Uninstall(stateSaver);

        RemoveTask();

        // Tells the user the application-data folder path, followed by the resource text.
        // DefaultDesktopOnly makes the box appear on the active desktop, even though it is raised
        // from the installer process.
        MessageBox.Show(
          UtilConfFile.GetPathAppData() + Environment.NewLine + Properties.Resources.MsgDeleteManually,
          "",
          MessageBoxButtons.OK,
          MessageBoxIcon.Asterisk,
          MessageBoxDefaultButton.Button1,
          MessageBoxOptions.DefaultDesktopOnly);
      } catch (Exception e) {
        System.Windows.MessageBox.Show(e.ToString());
      }
    }

    /// <summary>
    /// Deletes the task by the same name RegisterTask used. COM objects are released in finally,
    /// folder before service.
    /// </summary>
    static void RemoveTask() {
      ITaskService service = null;
      try {
        service = new TaskScheduler.TaskScheduler();
        // Passing null for every argument connects to the local machine with the caller's
        // credentials.
        service.Connect(null, null, null, null);

        ITaskFolder taskFolder = null;
        try {
          taskFolder = service.GetFolder(@"\");

          try {
            // Must produce the same name RegisterTask used, or the delete targets a different or
            // missing task.
            string logonName = GetExeName();

            //ta.Principal.UserId; のユーザーが実行してる場合以外、
            //実行しているユーザーが削除を行うとアクセス拒否例外が発生する
            taskFolder.DeleteTask(logonName, 0);

          } catch (UnauthorizedAccessException) {
            // Both handlers rethrow unchanged, so the caller's message box reports the failure.
            throw;
          } catch (Exception) {
            throw;
          }
        } finally {
          if (taskFolder != null) Marshal.ReleaseComObject(taskFolder);
        }

      } finally {
        if (service != null) Marshal.ReleaseComObject(service);
      }
    }

    /// <summary>
    /// タスクスケジューラ参照元
    /// https://msdn.microsoft.com/ja-jp/library/windows/desktop/aa446766(v=vs.85).aspx#creating_net_clr_tasks
    /// </summary>
    public void RegisterTask(string exePath) {
      ITaskService service = null;
      try {
        service = new TaskScheduler.TaskScheduler();
        service.Connect(null, null, null, null);

        ITaskFolder taskFolder = null;
        try {
          var execAssembly = Assembly.GetExecutingAssembly();
          string logonName = GetExeName();

          taskFolder = service.GetFolder(@"\");

          string taskName = logonName;
          // The flags argument of NewTask must be 0.
          ITaskDefinition task = service.NewTask(0);

          IRegistrationInfo regInfo = task.RegistrationInfo;
          var execAction = (IExecAction)task.Actions.Create(_TASK_ACTION_TYPE.TASK_ACTION_EXEC);
          ITaskSettings settings = task.Settings;

          regInfo.Author = logonName;
          regInfo.Description = "管理者権限で" + logonName + "を実行する。";

          IPrincipal principal = task.Principal;
          // The task runs as the user named by the USERNAME environment variable of the installing
          // process. With an interactive token it only runs while that user is logged on, and it
          // runs in that user's session.
          principal.UserId = Environment.GetEnvironmentVariable("USERNAME");
          principal.LogonType = _TASK_LOGON_TYPE.TASK_LOGON_INTERACTIVE_TOKEN;
          // The Highest run level lets the task start the program elevated without a consent
          // prompt.
          principal.RunLevel = _TASK_RUNLEVEL.TASK_RUNLEVEL_HIGHEST;

          //優先度 (ITaskSettings経由で指定しないとエラーが出る)
          settings.Priority = 6;

          settings.DisallowStartIfOnBatteries = false;
          settings.StopIfGoingOnBatteries = false;
          // Parallel lets a new run start while an earlier run is still active.
          settings.MultipleInstances = _TASK_INSTANCES_POLICY.TASK_INSTANCES_PARALLEL;

          // 作業ディレクトリ取得
          string WorkDir = Path.GetDirectoryName(execAssembly.Location);

          //実行ファイルにパス 
          execAction.Arguments = "RunTask $(Arg0)";
          execAction.Path = exePath;
          execAction.WorkingDirectory = WorkDir;

          try {
            // CREATE_OR_UPDATE overwrites an existing task of the same name on reinstall. Null
            // credentials with LOGON_NONE leave the principal set above in charge.
            taskFolder.RegisterTaskDefinition(
              taskName, task,
              (int)_TASK_CREATION.TASK_CREATE_OR_UPDATE,
              null, null,
              _TASK_LOGON_TYPE.TASK_LOGON_NONE,
              null);
          } catch (UnauthorizedAccessException) {
            throw;
          } catch (Exception) {
            throw;
          }


        } finally {
          if (taskFolder != null) Marshal.ReleaseComObject(taskFolder);
        }
      } finally {
        if (service != null) Marshal.ReleaseComObject(service);
      }
    }

    /// <summary>
    /// Returns the AssemblyTitle of the executing assembly if one is declared, otherwise the
    /// fallback Def.S_EXE_NAME.
    /// </summary>
    static string GetExeName() {
      var execAssembly = Assembly.GetExecutingAssembly();
      string exeName = Def.S_EXE_NAME;
      var attr = execAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
      if (attr != null && attr.Length > 0) {
        exeName = ((AssemblyTitleAttribute)attr[0]).Title;
      }
      return exeName;
    }
  }
}

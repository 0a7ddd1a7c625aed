// Stand-in for the Windows Task Scheduler COM interop (namespace TaskScheduler), which calls an
// OS service that cannot be had off Windows. It holds only the types and members that
// CstmFrickBrd.Installer.CustomInstall calls, and keeps the registered task definitions in memory
// by folder and name.
using System.Collections.Generic;
using System.IO;

namespace TaskScheduler {
  public enum _TASK_ACTION_TYPE { TASK_ACTION_EXEC = 0 }
  public enum _TASK_LOGON_TYPE { TASK_LOGON_NONE = 0, TASK_LOGON_INTERACTIVE_TOKEN = 3 }
  public enum _TASK_RUNLEVEL { TASK_RUNLEVEL_HIGHEST = 1 }
  public enum _TASK_INSTANCES_POLICY { TASK_INSTANCES_PARALLEL = 0 }
  public enum _TASK_CREATION { TASK_CREATE_OR_UPDATE = 6 }

  public interface ITaskService {
    void Connect(object serverName, object user, object domain, object password);
    ITaskFolder GetFolder(string path);
    ITaskDefinition NewTask(int flags);
  }

  public interface ITaskFolder {
    void DeleteTask(string name, int flags);
    void RegisterTaskDefinition(string path, ITaskDefinition definition, int flags,
      object userId, object password, _TASK_LOGON_TYPE logonType, object sddl);
  }

  public interface ITaskDefinition {
    IRegistrationInfo RegistrationInfo { get; }
    IActionCollection Actions { get; }
    ITaskSettings Settings { get; }
    IPrincipal Principal { get; }
  }

  public interface IRegistrationInfo {
    string Author { get; set; }
    string Description { get; set; }
  }

  public interface IActionCollection {
    IAction Create(_TASK_ACTION_TYPE type);
  }

  public interface IAction { }

  public interface IExecAction : IAction {
    string Path { get; set; }
    string Arguments { get; set; }
    string WorkingDirectory { get; set; }
  }

  public interface ITaskSettings {
    int Priority { get; set; }
    bool DisallowStartIfOnBatteries { get; set; }
    bool StopIfGoingOnBatteries { get; set; }
    _TASK_INSTANCES_POLICY MultipleInstances { get; set; }
  }

  public interface IPrincipal {
    string UserId { get; set; }
    _TASK_LOGON_TYPE LogonType { get; set; }
    _TASK_RUNLEVEL RunLevel { get; set; }
  }

  /// <summary>
  /// The service object. Every instance sees the same registered tasks.
  /// </summary>
  public class TaskScheduler : ITaskService {
    /// <summary>
    /// Tasks live only in this process's memory, keyed by folder path and then by task name; the
    /// real service keeps them in the system, where they outlive the process.
    /// </summary>
    private static readonly Dictionary<string, TaskFolder> folders = new Dictionary<string, TaskFolder>();

    public void Connect(object serverName, object user, object domain, object password) {
    }

    /// <summary>
    /// An unknown path makes a new empty folder here, whereas the real service fails with a
    /// not-found error.
    /// </summary>
    public ITaskFolder GetFolder(string path) {
      lock (folders) {
        if (!folders.TryGetValue(path, out var folder)) {
          folders[path] = folder = new TaskFolder();
        }
        return folder;
      }
    }

    public ITaskDefinition NewTask(int flags) {
      return new TaskDefinition();
    }
  }

  internal class TaskFolder : ITaskFolder {
    private readonly Dictionary<string, ITaskDefinition> tasks = new Dictionary<string, ITaskDefinition>();

    public void DeleteTask(string name, int flags) {
      lock (tasks) {
        // The service answers an unknown name with "file not found".
        if (!tasks.Remove(name)) {
          throw new FileNotFoundException("The task does not exist.", name);
        }
      }
    }

    /// <summary>
    /// Flags, user, password, logon type and sddl are ignored and nothing is returned, whereas the
    /// real method returns the registered task.
    /// </summary>
    public void RegisterTaskDefinition(string path, ITaskDefinition definition, int flags,
      object userId, object password, _TASK_LOGON_TYPE logonType, object sddl) {
      // Only TASK_CREATE_OR_UPDATE is asked for: a task of the same name is replaced.
      lock (tasks) {
        tasks[path] = definition;
      }
    }
  }

  internal class TaskDefinition : ITaskDefinition {
    public IRegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();
    public IActionCollection Actions { get; } = new ActionCollection();
    public ITaskSettings Settings { get; } = new TaskSettings();
    public IPrincipal Principal { get; } = new Principal();
  }

  internal class RegistrationInfo : IRegistrationInfo {
    public string Author { get; set; }
    public string Description { get; set; }
  }

  internal class ActionCollection : IActionCollection {
    private readonly List<IAction> actions = new List<IAction>();

    public IAction Create(_TASK_ACTION_TYPE type) {
      var action = new ExecAction();
      actions.Add(action);
      return action;
    }
  }

  internal class ExecAction : IExecAction {
    public string Path { get; set; }
    public string Arguments { get; set; }
    public string WorkingDirectory { get; set; }
  }

  internal class TaskSettings : ITaskSettings {
    public int Priority { get; set; }
    public bool DisallowStartIfOnBatteries { get; set; }
    public bool StopIfGoingOnBatteries { get; set; }
    public _TASK_INSTANCES_POLICY MultipleInstances { get; set; }
  }

  internal class Principal : IPrincipal {
    public string UserId { get; set; }
    public _TASK_LOGON_TYPE LogonType { get; set; }
    public _TASK_RUNLEVEL RunLevel { get; set; }
  }
}

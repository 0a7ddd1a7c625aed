namespace CstmFrickBrd.Model {
  /// <summary>
  /// One key stroke to send, taken from a direction of a ConfigGroupKey.
  /// </summary>
  public class KeyInfo {
    public int Code { get; }
    public bool Pressed { get; }
    public string KeyStr { get; }
    public string Launcher { get; }
    public string Args { get; }

    public KeyInfo(int code, bool press, string value, string launch, string args) {
      Code = code;
      Pressed = press;
      KeyStr = value;
      Launcher = launch;
      Args = args;
    }
  }
}

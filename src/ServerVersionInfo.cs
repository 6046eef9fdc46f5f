/// <summary>
/// Holds a server version number triple and a status: unknown, okay or maintenance.
/// </summary>
public class ServerVersionInfo
{
  public enum Status
  {
    Unknown,
    Okay,
    Maintenance
  }
  public int major;
  public int minor;
  public int package;
  public ServerVersionInfo.Status status;

  public ServerVersionInfo()
  {
  }
}

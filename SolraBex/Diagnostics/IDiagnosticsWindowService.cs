/*
 * Single-method contract that displays the diagnostics window when Show is called.
 */
namespace Amazon.CloudDrive.Diagnostics
{
  public interface IDiagnosticsWindowService
  {
    void Show();
  }
}

using Google.Protobuf.Reflection;

namespace Google.Draroro.HardwareInfo {
  // A yes or no answer that may be unknown.
  public enum TriState {
    [OriginalName("TRI_STATE_UNKNOWN")] Unknown = 0,
    [OriginalName("TRI_STATE_YES")] Yes = 1,
    [OriginalName("TRI_STATE_NO")] No = 2,
  }
}

namespace Google.Draroro.HardwareInfo {
  // Kind of drive a folder lives on, slower kinds first, so the lower value is the slower drive.
  public enum DriveType {
    Unknown = 0,
    Hdd = 1,
    Ssd = 2,
  }
}

/*
 * Builds, once per process, the protobuf file descriptor for this namespace's hardware-info
 * messages and enums, and exposes it through the static Descriptor property. The static
 * constructor decodes an embedded Base64 text into serialized descriptor bytes. It then passes
 * those bytes to the Google.Protobuf runtime together with a table that binds each described enum
 * and message to its C# type, parser and property names. The single static field is written only
 * inside the static constructor, so the runtime's type-initialization rules make first access free
 * of races. Callers never see the field before it is assigned.
 */
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

#region Designer generated code
namespace Google.Draroro.HardwareInfo {

  /// <summary>Holder for reflection information generated from Proto/hardware_info_stripped.proto</summary>
  public static class HardwareInfoStrippedReflection {

    #region Descriptor
    /// <summary>File descriptor for Proto/hardware_info_stripped.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the field with no null check or lazy setup, because the CLR finishes the static
      // constructor before this getter can run. If that constructor throws, for example on a bad
      // Base64 text or a type table that does not match the bytes, the getter never returns null.
      // Every later access to the class fails with TypeInitializationException instead.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned exactly once, as the last step of the static constructor, and never reassigned
    /// anywhere in this class. Every caller therefore shares the same fully linked descriptor
    /// instance.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs once per application domain, on first use of the class. Other threads touching the
    /// class wait until it completes. The two steps must stay in this order: first decode the text
    /// to bytes, then link those bytes to CLR types. The type table built in the second step is
    /// matched to the descriptor by position, not by name. Its five enum types and fifteen message
    /// entries must follow the order in which the bytes declare them, and adding or moving an entry
    /// on one side only breaks the pairing.
    /// </summary>
    static HardwareInfoStrippedReflection() {
      // The descriptor bytes are stored as Base64 split into short literal pieces, and
      // string.Concat rejoins them in order before decoding. The pieces form one continuous
      // encoding. Editing, reordering or dropping any piece makes FromBase64String throw
      // FormatException, or yields bytes the protobuf parser rejects or reads as a different
      // schema. A schema change means replacing the whole text, not patching part of it.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiJQcm90by9oYXJkd2FyZV9pbmZvX3N0cmlwcGVkLnByb3RvEiVnb29nbGUu",
            "cGxheS5nYW1lcy5oYXJkd2FyZV9pbmZvLnByb3RvIq0BCglCaW9zRW50cnkS",
            "GQoMbWFudWZhY3R1cmVyGAEgASgJSACIAQESHAoPZGVmYXVsdF92ZXJzaW9u",
            "GAIgASgJSAGIAQESHAoPc21fYmlvc192ZXJzaW9uGAMgASgJSAKIAQESEAoI",
            "dmVyc2lvbnMYBCADKAlCDwoNX21hbnVmYWN0dXJlckISChBfZGVmYXVsdF92",
            "ZXJzaW9uQhIKEF9zbV9iaW9zX3ZlcnNpb24ijgMKEEF1ZGlvRGV2aWNlRW50",
            "cnkSGQoMbWFudWZhY3R1cmVyGAEgASgJSACIAQESGAoLZGV2aWNlX25hbWUY",
            "AiABKAlIAYgBARITCgZzdGF0dXMYAyABKAlIAogBARIYCgtzdGF0dXNfaW5m",
            "bxgEIAEoDUgDiAEBEiYKGWNvbmZpZ19tYW5hZ2VyX2Vycm9yX2NvZGUYBSAB",
            "KA1IBIgBARIYCgtkcml2ZXJfbmFtZRgGIAEoCUgFiAEBEhsKDmRyaXZlcl92",
            "ZXJzaW9uGAcgASgJSAaIAQESIQoUZHJpdmVyX3Byb3ZpZGVyX25hbWUYCCAB",
            "KAlIB4gBAUIPCg1fbWFudWZhY3R1cmVyQg4KDF9kZXZpY2VfbmFtZUIJCgdf",
            "c3RhdHVzQg4KDF9zdGF0dXNfaW5mb0IcChpfY29uZmlnX21hbmFnZXJfZXJy",
            "b3JfY29kZUIOCgxfZHJpdmVyX25hbWVCEQoPX2RyaXZlcl92ZXJzaW9uQhcK",
            "FV9kcml2ZXJfcHJvdmlkZXJfbmFtZSKwAQoOQ29tcHV0ZXJTeXN0ZW0SGQoM",
            "bWFudWZhY3R1cmVyGAEgASgJSACIAQESEgoFbW9kZWwYAiABKAlIAYgBARJU",
            "ChthdXRvbWF0aWNfbWFuYWdlZF9wYWdlX2ZpbGUYAyABKA4yLy5nb29nbGUu",
            "cGxheS5nYW1lcy5oYXJkd2FyZV9pbmZvLnByb3RvLlRyaVN0YXRlQg8KDV9t",
            "YW51ZmFjdHVyZXJCCAoGX21vZGVsIokGCghDcHVFbnRyeRIkChdjcHVfbWFu",
            "dWZhY3R1cmVyX3N0cmluZxgBIAEoCUgAiAEBElUKEGNwdV9tYW51ZmFjdHVy",
            "ZXIYAiABKA4yNi5nb29nbGUucGxheS5nYW1lcy5oYXJkd2FyZV9pbmZvLnBy",
            "b3RvLkNwdU1hbnVmYWN0dXJlckgBiAEBEhgKC2NwdV92ZXJzaW9uGAMgASgJ",
            "SAKIAQESFgoJbnVtX2NvcmVzGAQgASgNSAOIAQESIwoWbnVtX2xvZ2ljYWxf",
            "cHJvY2Vzc29ycxgFIAEoDUgEiAEBEiQKF2N1cnJlbnRfY2xvY2tfc3BlZWRf",
            "bWh6GAYgASgNSAWIAQESIAoTbWF4X2Nsb2NrX3NwZWVkX21oehgHIAEoDUgG",
            "iAEBElIKGWlzX3ZpcnR1YWxpemF0aW9uX2VuYWJsZWQYCCABKA4yLy5nb29n",
            "bGUucGxheS5nYW1lcy5oYXJkd2FyZV9pbmZvLnByb3RvLlRyaVN0YXRlEl0K",
            "JGhhc19zZWNvbmRfbGV2ZWxfYWRkcmVzc190cmFuc2xhdGlvbhgJIAEoDjIv",
            "Lmdvb2dsZS5wbGF5LmdhbWVzLmhhcmR3YXJlX2luZm8ucHJvdG8uVHJpU3Rh",
            "dGUSGQoMcHJvY2Vzc29yX2lkGAogASgESAeIAQESHQoQcHJvY2Vzc29yX2Zh",
            "bWlseRgLIAEoDUgIiAEBEhwKD3Byb2Nlc3Nvcl9tb2RlbBgMIAEoDUgJiAEB",
            "QhoKGF9jcHVfbWFudWZhY3R1cmVyX3N0cmluZ0ITChFfY3B1X21hbnVmYWN0",
            "dXJlckIOCgxfY3B1X3ZlcnNpb25CDAoKX251bV9jb3Jlc0IZChdfbnVtX2xv",
            "Z2ljYWxfcHJvY2Vzc29yc0IaChhfY3VycmVudF9jbG9ja19zcGVlZF9taHpC",
            "FgoUX21heF9jbG9ja19zcGVlZF9taHpCDwoNX3Byb2Nlc3Nvcl9pZEITChFf",
            "cHJvY2Vzc29yX2ZhbWlseUISChBfcHJvY2Vzc29yX21vZGVsIpQCCglEaXNr",
            "RW50cnkSEQoEbmFtZRgBIAEoCUgAiAEBEj8KBW1lZGlhGAIgASgOMjAuZ29v",
            "Z2xlLnBsYXkuZ2FtZXMuaGFyZHdhcmVfaW5mby5wcm90by5NZWRpYVR5cGUS",
            "OwoDYnVzGAMgASgOMi4uZ29vZ2xlLnBsYXkuZ2FtZXMuaGFyZHdhcmVfaW5m",
            "by5wcm90by5CdXNUeXBlEhwKD2Rpc2tfc2l6ZV9ieXRlcxgEIAEoBEgBiAEB",
            "EhYKCWRldmljZV9pZBgFIAEoCUgCiAEBEhUKDWRyaXZlX2xldHRlcnMYBiAD",
            "KAlCBwoFX25hbWVCEgoQX2Rpc2tfc2l6ZV9ieXRlc0IMCgpfZGV2aWNlX2lk",
            "ItkBCg9EaXNrVm9sdW1lRW50cnkSGQoMZHJpdmVfbGV0dGVyGAEgASgJSACI",
            "AQESFgoJZGV2aWNlX2lkGAIgASgJSAGIAQESGAoLZmlsZV9zeXN0ZW0YAyAB",
            "KAlIAogBARIVCghjYXBhY2l0eRgEIAEoBEgDiAEBEhcKCmZyZWVfc3BhY2UY",
            "BSABKARIBIgBAUIPCg1fZHJpdmVfbGV0dGVyQgwKCl9kZXZpY2VfaWRCDgoM",
            "X2ZpbGVfc3lzdGVtQgsKCV9jYXBhY2l0eUINCgtfZnJlZV9zcGFjZSJuChRJ",
            "bmNvbXBhdGlibGVTb2Z0d2FyZRIaCg1hdmFzdF92ZXJzaW9uGAEgASgJSACI",
            "AQESGAoLYXZnX3ZlcnNpb24YAiABKAlIAYgBAUIQCg5fYXZhc3RfdmVyc2lv",
            "bkIOCgxfYXZnX3ZlcnNpb24ipwEKC01lbW9yeUVudHJ5EhgKC3BhcnRfbnVt",
            "YmVyGAEgASgJSACIAQESIwoWY29uZmlndXJlZF9jbG9ja19zcGVlZBgCIAEo",
            "DUgBiAEBEhsKDmNhcGFjaXR5X2J5dGVzGAMgASgESAKIAQFCDgoMX3BhcnRf",
            "bnVtYmVyQhkKF19jb25maWd1cmVkX2Nsb2NrX3NwZWVkQhEKD19jYXBhY2l0",
            "eV9ieXRlcyJgChBNb3RoZXJib2FyZEVudHJ5EhkKDG1hbnVmYWN0dXJlchgB",
            "IAEoCUgAiAEBEhQKB3Byb2R1Y3QYAiABKAlIAYgBAUIPCg1fbWFudWZhY3R1",
            "cmVyQgoKCF9wcm9kdWN0Iv8BCg9PcGVyYXRpbmdTeXN0ZW0SGgoNbWFqb3Jf",
            "dmVyc2lvbhgBIAEoBUgAiAEBEhoKDW1pbm9yX3ZlcnNpb24YAiABKAVIAYgB",
            "ARISCgVidWlsZBgEIAEoBUgCiAEBEhQKB2lzNjRiaXQYBSABKAhIA4gBARIZ",
            "Cgxwcm9kdWN0X25hbWUYBiABKAlIBIgBARIWCglidWlsZF9sYWIYByABKAlI",
            "BYgBAUIQCg5fbWFqb3JfdmVyc2lvbkIQCg5fbWlub3JfdmVyc2lvbkIICgZf",
            "YnVpbGRCCgoIX2lzNjRiaXRCDwoNX3Byb2R1Y3RfbmFtZUIMCgpfYnVpbGRf",
            "bGFiIpYBChRQYWdlRmlsZVNldHRpbmdFbnRyeRIRCgRuYW1lGAEgASgJSACI",
            "AQESHAoPaW5pdGlhbF9zaXplX21iGAIgASgNSAGIAQESHAoPbWF4aW11bV9z",
            "aXplX21iGAMgASgNSAKIAQFCBwoFX25hbWVCEgoQX2luaXRpYWxfc2l6ZV9t",
            "YkISChBfbWF4aW11bV9zaXplX21iIt4BCghQYWdlRmlsZRIRCgRuYW1lGAEg",
            "ASgJSACIAQESHgoRaXNfc3lzdGVtX21hbmFnZWQYAiABKAhIAYgBARIcCg9t",
            "YXhpbXVtX3NpemVfbWIYAyABKA1IAogBARIVCgh1c2FnZV9tYhgEIAEoDUgD",
            "iAEBEhkKDGFsbG9jYXRlZF9tYhgFIAEoDUgEiAEBQgcKBV9uYW1lQhQKEl9p",
            "c19zeXN0ZW1fbWFuYWdlZEISChBfbWF4aW11bV9zaXplX21iQgsKCV91c2Fn",
            "ZV9tYkIPCg1fYWxsb2NhdGVkX21iIqQBCg1QYWdlRmlsZVN0YXRlEisKHmlz",
            "X2F1dG9tYXRpY19tYW5hZ2VkX3BhZ2VfZmlsZRgBIAEoCEgAiAEBEkMKCnBh",
            "Z2VfZmlsZXMYAiADKAsyLy5nb29nbGUucGxheS5nYW1lcy5oYXJkd2FyZV9p",
            "bmZvLnByb3RvLlBhZ2VGaWxlQiEKH19pc19hdXRvbWF0aWNfbWFuYWdlZF9w",
            "YWdlX2ZpbGUiyAEKCEdwdUVudHJ5EgwKBG5hbWUYASABKAkSFgoOZHJpdmVy",
            "X3ZlcnNpb24YAiABKAkSHgoRYWRhcHRlcl9yYW1fYnl0ZXMYAyABKA1IAIgB",
            "ARIUCgxtYW51ZmFjdHVyZXIYBCABKAkSFgoJdmVuZG9yX2lkGAUgASgNSAGI",
            "AQESFgoJZGV2aWNlX2lkGAYgASgNSAKIAQFCFAoSX2FkYXB0ZXJfcmFtX2J5",
            "dGVzQgwKCl92ZW5kb3JfaWRCDAoKX2RldmljZV9pZCKUAQoNR3B1RHJpdmVy",
            "RGF0YRIRCgl2ZW5kb3JfaWQYASABKA0SEQoJZGV2aWNlX2lkGAIgASgNEhYK",
            "DmRyaXZlcl92ZXJzaW9uGAMgASgJEhcKD2lzX2FtZF9wcmVfcmRuYRgEIAEo",
            "CBIaCg1jYWJfZmlsZV9wYXRoGAUgASgJSACIAQFCEAoOX2NhYl9maWxlX3Bh",
            "dGgqRgoIVHJpU3RhdGUSFQoRVFJJX1NUQVRFX1VOS05PV04QABIRCg1UUklf",
            "U1RBVEVfWUVTEAESEAoMVFJJX1NUQVRFX05PEAIqSwoIQmlvc1R5cGUSFQoR",
            "QklPU19UWVBFX1VOS05PV04QABIUChBCSU9TX1RZUEVfTEVHQUNZEAESEgoO",
            "QklPU19UWVBFX1VFRkkQAiplCg9DcHVNYW51ZmFjdHVyZXISHAoYQ1BVX01B",
            "TlVGQUNUVVJFUl9VTktOT1dOEAASGgoWQ1BVX01BTlVGQUNUVVJFUl9JTlRF",
            "TBABEhgKFENQVV9NQU5VRkFDVFVSRVJfQU1EEAIqXwoJTWVkaWFUeXBlEhYK",
            "Ek1FRElBX1RZUEVfVU5LTk9XThAAEhIKDk1FRElBX1RZUEVfU1NEEAESEgoO",
            "TUVESUFfVFlQRV9IREQQAhISCg5NRURJQV9UWVBFX1NDTRADKvACCgdCdXNU",
            "eXBlEhQKEEJVU19UWVBFX1VOS05PV04QABIRCg1CVVNfVFlQRV9TQ1NJEAES",
            "EgoOQlVTX1RZUEVfQVRBUEkQAhIQCgxCVVNfVFlQRV9BVEEQAxIVChFCVVNf",
            "VFlQRV9UWVBFMTM5NBAEEhAKDEJVU19UWVBFX1NTQRAFEhoKFkJVU19UWVBF",
            "X0ZJQlJFX0NIQU5ORUwQBhIQCgxCVVNfVFlQRV9VU0IQBxIRCg1CVVNfVFlQ",
            "RV9SQUlEEAgSEgoOQlVTX1RZUEVfSVNDU0kQCRIQCgxCVVNfVFlQRV9TQVMQ",
            "ChIRCg1CVVNfVFlQRV9TQVRBEAsSDwoLQlVTX1RZUEVfU0QQDBIQCgxCVVNf",
            "VFlQRV9NTUMQDRIgChxCVVNfVFlQRV9GSUxFX0JBQ0tFRF9WSVJUVUFMEA4S",
            "GwoXQlVTX1RZUEVfU1RPUkFHRV9TUEFDRVMQDxIRCg1CVVNfVFlQRV9OVk1F",
            "EBBCGqoCF0dvb2dsZS5IcGUuSGFyZHdhcmVJbmZvYgZwcm90bzM="));
      // The empty array declares no dependency on other descriptor files, and the null after the
      // enum list means no extensions. In each message entry, the first array names one C#
      // property per field in field order. The second array names oneofs that share a field's
      // property name, the form proto3 optional fields use to track presence. Fields missing there
      // have no has-value state, for example Versions in BiosEntry, PageFiles in PageFileState, or
      // Name, DriverVersion and Manufacturer in GpuEntry. For GpuDriverData, only CabFilePath has
      // one. The three trailing nulls mean no nested enums, extensions or nested messages.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::Google.Draroro.HardwareInfo.TriState), typeof(global::Google.Draroro.HardwareInfo.BiosType), typeof(global::Google.Draroro.HardwareInfo.CpuManufacturer), typeof(global::Google.Draroro.HardwareInfo.MediaType), typeof(global::Google.Draroro.HardwareInfo.BusType), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Google.Draroro.HardwareInfo.BiosEntry), global::Google.Draroro.HardwareInfo.BiosEntry.Parser, new[]{ "Manufacturer", "DefaultVersion", "SmBiosVersion", "Versions" }, new[]{ "Manufacturer", "DefaultVersion", "SmBiosVersion" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Google.Draroro.HardwareInfo.AudioDeviceEntry), global::Google.Draroro.HardwareInfo.AudioDeviceEntry.Parser, new[]{ "Manufacturer", "DeviceName", "Status", "StatusInfo", "ConfigManagerErrorCode", "DriverName", "DriverVersion", "DriverProviderName" }, new[]{ "Manufacturer", "DeviceName", "Status", "StatusInfo", "ConfigManagerErrorCode", "DriverName", "DriverVersion", "DriverProviderName" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Google.Draroro.HardwareInfo.ComputerSystem), global::Google.Draroro.HardwareInfo.ComputerSystem.Parser, new[]{ "Manufacturer", "Model", "AutomaticManagedPageFile" }, new[]{ "Manufacturer", "Model" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Google.Draroro.HardwareInfo.CpuEntry), global::Google.Draroro.HardwareInfo.CpuEntry.Parser, new[]{ "CpuManufacturerString", "CpuManufacturer", "CpuVersion", "NumCores", "NumLogicalProcessors", "CurrentClockSpeedMhz", "MaxClockSpeedMhz", "IsVirtualizationEnabled", "HasSecondLevelAddressTranslation", "ProcessorId", "ProcessorFamily", "ProcessorModel" }, new[]{ "CpuManufacturerString", "CpuManufacturer", "CpuVersion", "NumCores", "NumLogicalProcessors", "CurrentClockSpeedMhz", "MaxClockSpeedMhz", "ProcessorId", "ProcessorFamily", "ProcessorModel" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Google.Draroro.HardwareInfo.DiskEntry), global::Google.Draroro.HardwareInfo.DiskEntry.Parser, new[]{ "Name", "Media", "Bus", "DiskSizeBytes", "DeviceId", "DriveLetters" }, new[]{ "Name", "DiskSizeBytes", "DeviceId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Google.Draroro.HardwareInfo.DiskVolumeEntry), global::Google.Draroro.HardwareInfo.DiskVolumeEntry.Parser, new[]{ "DriveLetter", "DeviceId", "FileSystem", "Capacity", "FreeSpace" }, new[]{ "DriveLetter", "DeviceId", "FileSystem", "Capacity", "FreeSpace" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Google.Draroro.HardwareInfo.IncompatibleSoftware), global::Google.Draroro.HardwareInfo.IncompatibleSoftware.Parser, new[]{ "AvastVersion", "AvgVersion" }, new[]{ "AvastVersion", "AvgVersion" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Google.Draroro.HardwareInfo.MemoryEntry), global::Google.Draroro.HardwareInfo.MemoryEntry.Parser, new[]{ "PartNumber", "ConfiguredClockSpeed", "CapacityBytes" }, new[]{ "PartNumber", "ConfiguredClockSpeed", "CapacityBytes" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Google.Draroro.HardwareInfo.MotherboardEntry), global::Google.Draroro.HardwareInfo.MotherboardEntry.Parser, new[]{ "Manufacturer", "Product" }, new[]{ "Manufacturer", "Product" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Google.Draroro.HardwareInfo.OperatingSystem), global::Google.Draroro.HardwareInfo.OperatingSystem.Parser, new[]{ "MajorVersion", "MinorVersion", "Build", "Is64Bit", "ProductName", "BuildLab" }, new[]{ "MajorVersion", "MinorVersion", "Build", "Is64Bit", "ProductName", "BuildLab" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Google.Draroro.HardwareInfo.PageFileSettingEntry), global::Google.Draroro.HardwareInfo.PageFileSettingEntry.Parser, new[]{ "Name", "InitialSizeMb", "MaximumSizeMb" }, new[]{ "Name", "InitialSizeMb", "MaximumSizeMb" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Google.Draroro.HardwareInfo.PageFile), global::Google.Draroro.HardwareInfo.PageFile.Parser, new[]{ "Name", "IsSystemManaged", "MaximumSizeMb", "UsageMb", "AllocatedMb" }, new[]{ "Name", "IsSystemManaged", "MaximumSizeMb", "UsageMb", "AllocatedMb" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Google.Draroro.HardwareInfo.PageFileState), global::Google.Draroro.HardwareInfo.PageFileState.Parser, new[]{ "IsAutomaticManagedPageFile", "PageFiles" }, new[]{ "IsAutomaticManagedPageFile" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Google.Draroro.HardwareInfo.GpuEntry), global::Google.Draroro.HardwareInfo.GpuEntry.Parser, new[]{ "Name", "DriverVersion", "AdapterRamBytes", "Manufacturer", "VendorId", "DeviceId" }, new[]{ "AdapterRamBytes", "VendorId", "DeviceId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Google.Draroro.HardwareInfo.GpuDriverData), global::Google.Draroro.HardwareInfo.GpuDriverData.Parser, new[]{ "VendorId", "DeviceId", "DriverVersion", "IsAmdPreRdna", "CabFilePath" }, new[]{ "CabFilePath" }, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code

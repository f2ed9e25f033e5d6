using System;
using System.Collections.Generic;
using System.Linq;
using Google.Draroro.Utils;
using Google.Draroro.Utils.Lock;
using Google.Play.Games.Observables;

namespace Google.Draroro.HardwareInfo
{
public class GpuDriverDataObservable : MutableObservable<IList<GpuDriverData>>
{
public GpuDriverDataObservable(IList<GpuDriverData> gpuDriverData)
  : base(gpuDriverData)
{
}

private bool GpuAdaptersChanged(IList<GpuAdapter> newGpuAdapters)
{
  var gpuDriverData = GetCurrentState();
  if (newGpuAdapters.Count() != gpuDriverData.Count())
  {
    return true;
  }

  return !newGpuAdapters.All(
    x => gpuDriverData.Any(y => x.DriverVersion == y.DriverVersion && x.VendorId == y.VendorId && x.DeviceId == y.DeviceId && x.NexusCabFile == y.CabFilePath));
}

public void RecordNewAdaptersFetch(IList<GpuAdapter> newGpuAdapters)
{
  Require.NotNull(newGpuAdapters);
  if (GpuAdaptersChanged(newGpuAdapters))
  {
    Commit(newGpuAdapters.Select(x => new GpuDriverData
    {
      DeviceId = x.DeviceId,
      VendorId = x.VendorId,
      DriverVersion = x.DriverVersion,
      IsAmdPreRdna = x.IsAmdPreRdnaDevice,
      CabFilePath = x.NexusCabFile ?? ""
    }).ToList());
  }
}
}
}

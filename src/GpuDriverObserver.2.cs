using System.Collections.Generic;
using Google.Play.Games.Observables;

namespace Google.Draroro.HardwareInfo
{
public class GpuDriverObserver : IGpuDriverObserver
{
  public IAsyncObservable<IList<GpuDriverData>> GpuDriversData => _gpuDriversData;

  public void UpdateGpuDriversData(IList<GpuAdapter> newGpuAdapters)
  {
    _gpuDriversData.RecordNewAdaptersFetch(newGpuAdapters);
  }
  
  private readonly GpuDriverDataObservable _gpuDriversData = new(new List<GpuDriverData>());
}
}

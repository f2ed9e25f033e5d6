using System.Collections.Generic;

using Google.Play.Games.Observables;

namespace Google.Draroro.HardwareInfo {
  /// <summary>
  /// Client interface to register for observation of <c>GpuDriverData</c>, which is
  /// based on observation of a list of <c>GpuAdapter</c>s.
  /// </summary>
  public interface IGpuDriverObserver {
    // Observable driver data passing to observers
    IAsyncObservable<IList<GpuDriverData>> GpuDriversData { get; }

    void UpdateGpuDriversData(IList<GpuAdapter> newGpuAdapters);
  }
}

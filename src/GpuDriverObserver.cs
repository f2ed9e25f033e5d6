/*
 * Keeps an observable list of per-adapter driver records and replaces it only when a new adapter
 * fetch differs from it. GpuDriverObserver owns one such observable, starting from an empty list,
 * exposes it to subscribers and forwards each fetched adapter list to it. A fetch is compared by
 * count and then field by field, and a differing fetch is committed as a fresh list of records.
 */
using Google.Draroro.Utils;
using Google.Play.Games.Observables;
using System.Collections.Generic;
using System.Linq;

namespace Google.Draroro.HardwareInfo
{
  /// <summary>
  /// Class that tracks GPU driver changes.
  /// </summary>
  public class GpuDriverDataObservable : MutableObservable<IList<GpuDriverData>>
  {
    public GpuDriverDataObservable(IList<GpuDriverData> gpuDriverData)
      : base(gpuDriverData)
    {
    }

    private bool GpuAdaptersChanged(IList<GpuAdapter> newGpuAdapters)
    {
      IList<GpuDriverData> gpuDriverData = GetCurrentState();
      // A count difference alone marks a change. Going from two adapters to one commits without
      // comparing any fields.
      if (newGpuAdapters.Count() != gpuDriverData.Count())
      {
        return true;
      }

      // Each new adapter only needs to match some stored record on all four fields, and the
      // matching is not one-to-one. So new [A, A] against stored [A, B] reports no change.
      return !newGpuAdapters.All(x => gpuDriverData.Any(y =>
        x.DriverVersion == y.DriverVersion &&
        x.VendorId == y.VendorId &&
        x.DeviceId == y.DeviceId &&
        (x.NexusCabFile ?? "") == y.CabFilePath));
    }

    /// <summary>
    /// Fetches and updates the cached gpu driver data.
    /// </summary>
    /// <param name="newGpuAdapters">Gpu adapter fetched from the HardwareInfo DXGI methods.</param>
    public void RecordNewAdaptersFetch(IList<GpuAdapter> newGpuAdapters)
    {
      Require.NotNull(newGpuAdapters);

      if (GpuAdaptersChanged(newGpuAdapters))
      {
        // IsAmdPreRdna is stored, but the change check ignores it, so a change in that flag alone
        // is never committed.
        Commit(newGpuAdapters.Select(x => new GpuDriverData()
        {
          DeviceId = x.DeviceId,
          VendorId = x.VendorId,
          DriverVersion = x.DriverVersion,
          IsAmdPreRdna = x.IsAmdPreRdnaDevice,
          // Nexus cab file
          CabFilePath = x.NexusCabFile ?? ""
        }
        ).ToList());
      }
    }
  }

  /// <summary>
  /// Class that tracks GPU driver changes.
  /// </summary>
  public class GpuDriverObserver : IGpuDriverObserver
  {
    /// <summary>
    /// Starts with an empty list, so the first fetch that has any adapters always commits.
    /// </summary>
    private readonly GpuDriverDataObservable _gpuDriversData = new GpuDriverDataObservable(new List<GpuDriverData>());

    public IAsyncObservable<IList<GpuDriverData>> GpuDriversData => _gpuDriversData;

    public void UpdateGpuDriversData(IList<GpuAdapter> newGpuAdapters)
    {
      _gpuDriversData.RecordNewAdaptersFetch(newGpuAdapters);
    }
  }
}

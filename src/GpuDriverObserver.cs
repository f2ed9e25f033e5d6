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

      // Each new adapter takes away one stored record that matches it on all five fields, so the
      // matching is one-to-one: new [A, A] against stored [A, B] reports a change.
      var unmatched = gpuDriverData.ToList();
      return !newGpuAdapters.All(x => unmatched.Remove(unmatched.FirstOrDefault(y =>
        x.DriverVersion == y.DriverVersion &&
        x.IsAmdPreRdnaDevice == y.IsAmdPreRdna &&
        x.VendorId == y.VendorId &&
        x.DeviceId == y.DeviceId &&
        (x.NexusCabFile ?? "") == y.CabFilePath)));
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

/*
 * Declares reading performance data with its top speed and RPM, resetting averages, saving for
 * offline use and opening a PDF.
 */
using System.Collections.Generic;
using VesselViewMobile.Core.Performance.Models;

namespace VesselViewMobile.Core.Performance
{
  public interface IPerformanceDataService
  {
    List<PerformanceData> GetPerformanceData();
    double TopSpeed { get; }
    int TopSpeedRPM { get; }
    void ResetAverages();
    void SavePerformanceDataForOffline();
    void OpenPdf(string fileName);
  }
}

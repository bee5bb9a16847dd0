using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Performance.Models;

namespace VesselViewMobile.Core.Reports
{
  /// <summary>
  /// Builds and opens PDF reports; generate methods return a string result.
  /// </summary>
  public interface IReportService
  {
    void OpenPdf(string fileName);
    void OnPdfEndPreview(object sender, EventArgs e);
    Task<string> GenerateReport(List<PerformanceData> data, double topSpeed, int topSpeedRPM);
    /// <summary>
    /// Takes top speed and its RPM from the run stored on the current boat.
    /// </summary>
    Task<string> GenerateReport(List<PerformanceData> data);
    Task<string> GenerateMaintenanceSpecReport(EngineMaintenance data, string SerialNum);
  }
}

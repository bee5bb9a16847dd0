/*
 * Holds the latest readings for one engine plus running RPM statistics. Setting RPM rounds the
 * value to the nearest ten, then updates the average and the peak from that rounded value.
 * EngineRunTime divides any value assigned to it by 60 before storing it.
 */
using System;
using VesselViewMobile.Core.Profile;

namespace VesselViewMobile.Core.Engine.Models
{
    public class EngineData
    {
      private int _RPMSampeCount;

      public int EngineID { get; set; }
      public double Voltage { get; set; }
      public double FuelUsed { get; set; }
      public double FuelBurnedTripA { get; set; }
      public double FuelFlowTotal { get; set; }
      public double StarboardCoolantTemp { get; set; }
      public double OilPressure { get; set; }
      public double OilTemperature { get; set; }
      public double BlockPressure { get; set; }
      public double SeawaterTemperature { get; set; }
      private double _EngineRunTime;
      public double EngineRunTime
      {
        get { return _EngineRunTime; }
        // The getter returns the divided value, so reading the property and writing it back
        // divides again: setting 120 reads back 2.
        set { _EngineRunTime = value/60.0; }
      }

      private double _RPM;
      public double RPM
      {
        get { return _RPM; }
        set
        {
          _RPM = value;
          // Math.Round with digits rounds halves to even: 1234 gives 123.4, then 123, then 1230;
          // 1235 gives 124 and 1240; 1225 gives 122.5, which becomes 1220.
          var num = (int)(Math.Round(_RPM / 10, 0) * 10);
          _RPM = num;
          SetAverageRPM();
          SetPeakRPM();
        }
      }

      private void SetAverageRPM()
      {
        // Zero or negative RPM is left out of the average, so engine-off samples do not pull it
        // down; e.g. 1000, then 0, then 2000 averages 1500.
        if (RPM > 0)
        {
          _RPMTotal += RPM;
          _RPMSampeCount++;
          AverageRPM = _RPMTotal / _RPMSampeCount;
        }
      }

      private void SetPeakRPM()
      {
        if (RPM > PeakRPM)
        {
          PeakRPM = RPM;
        }
      }

      private double _RPMTotal;
      public double AverageRPM { get; set; }
      public double PeakRPM { get; set; }
      public double FuelRemaining { get; set; }
    }
}

/*
 * Holds one set of engine readings (RPM, fuel flow, speed, economy, run time) and raises
 * PropertyChanged when GPH, MPH, MPG or EngineRunTime is assigned, so bound views can refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VesselViewMobile.Core.Performance.Models
{
    public class PerformanceData : INotifyPropertyChanged
    {
        private double _averageGph;
        private double _averageMph;
        private double _averageMpg;
        private double _EngineRunTime;

        /// <summary>
        /// Auto-property, so changing Rpm after construction notifies no listeners.
        /// </summary>
        public double Rpm { get; set; }

        public double GPH 
        { 
            get => _averageGph;
            set
            {
               _averageGph = value;
                // CallerMemberName supplies "GPH", so listeners see the public property name, not
                // the field's.
                OnPropertyChanged();

            } 
        }
        public double MPH 
        { 
            get => _averageMph;
            set
            {
                _averageMph = value;
                OnPropertyChanged();

            } 
        }
        public double MPG 
        { 
            get => _averageMpg;
            set
            {
                _averageMpg = value;
                OnPropertyChanged();

            } 
        }

        /// <summary>
        /// The constructor zeroes these, and nothing in this class reads or updates them.
        /// </summary>
        public long GphAvgCount { get; set; }
        public long MphAvgCount { get; set; }



        public double EngineRunTime
        {
            get => _EngineRunTime;
            set
            {
                _EngineRunTime = value;
                OnPropertyChanged();
            }
        }


        public PerformanceData(double rpm, double gph, double mph, double mpg)
        {
            Rpm = rpm;
            // No handler can be attached yet, so these setter notifications reach nobody;
            // EngineRunTime is left at 0.
            GPH = gph;
            MPH = mph;
            MPG = mpg;
            GphAvgCount = 0;
            MphAvgCount = 0;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional makes raising with no subscribers a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }
    }
}

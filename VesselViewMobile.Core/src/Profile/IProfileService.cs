/*
 * Declares boat profile storage: the current profile, lookup by device address, listing, adding
 * and deleting. It also declares per-profile identity data and fault lists.
 */
using System.Collections.Generic;
using VesselViewMobile.Core.Faults.Models;
using GenericDataAccess.Profile;

namespace VesselViewMobile.Core.Profile
{
  public interface IProfileService
  {
    IBoatProfile Current { get; }

    bool HasExistingDeviceProfile(string address);

    List<IBoatProfile> GetProfiles();

    void AddNewProfile(IBoatProfile profile);

    void DeleteProfile(IBoatProfile profile);
    
    void SetOfflineProfile(string profileId);

    /// <summary>
    /// Each of these setters takes four values, numbered 1 to 4 in parameter order. The
    /// serial-number setter adds an isVerifiedSerial flag that defaults to false.
    /// </summary>
    void SetSoftwareIds(string swid1, string swid2, string swid3, string swid4);
    void SetRuntimes(double run1, double run2, double run3, double run4);
    void SetSerialNumbers(string sn1, string sn2, string sn3, string sn4, bool isVerifiedSerial = false);
    void SetCalibrationIds(string cal1, string cal2, string cal3, string cal4);
    void SetModuleData(IModuleData moduleData);

    /// <summary>
    /// Adding a fault returns a bool while removing returns nothing. Faults are keyed by a string
    /// plus an engine id.
    /// </summary>
    bool AddIgnoredFault(string key, int engineId);    
    void RemoveIgnoredFault(string key, int engineId);
    bool AddBlockedFault(string faultKey, int engineId);
    void RemoveBlockedFault(string key, int engineId);
    void AddFault(Fault fault);
    void ClearFaults();
    void ClearBlockedFaults();
    void RemoveAllProfiles();
  }
}

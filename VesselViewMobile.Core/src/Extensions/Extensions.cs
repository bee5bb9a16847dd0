/*
 * Array and profile extension helpers. Slice copies a range of an array and clamps or adjusts the
 * end index; the payload parsing code uses it to cut fixed-size values out of byte arrays.
 * MapToProfilePostMessage copies a boat profile into a ProfilePostMessage with one engine entry
 * per engine.
 */
using System;
using VesselViewMobile.Core.Cloud.Models;
using GenericDataAccess.Profile;
using System.Collections.Generic;

namespace VesselViewMobile.Core.Extensions
{
    /// <summary>
    /// Array and profile extensions.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Slice the specified start and end.
        /// </summary>
        /// <returns>The slice.</returns>
        /// <param name="start">Start.</param>
        /// <param name="end">End.</param>
        public static T[] Slice<T>(this T[] source, int start, int end)
        {
            // Handles negative ends.
            if (end < 0)
            {
                // A negative end counts back from the length. For example, length 10 with end -2
                // gives end 8.
                end = source.Length + end;
            }
            if (end > source.Length)
            {
                // End is exclusive and clamped to the length, so Slice(8, 20) on 10 elements
                // returns the last 2.
                end = source.Length;
            }
            int len = end - start;


            // Return new array.                                      
            if (end < start)
            {
                // An end before start yields an empty array rather than a negative-length
                // allocation.
                return new T[0];
            }
            T[] res = new T[len];
            for (int i = 0; i < len; i++)
            {
                res[i] = source[i + start];
            }
            return res;
        }

        public static ProfilePostMessage MapToProfilePostMessage(this IBoatProfile boatProfile)
        {
            var profile = new ProfilePostMessage
            {
                profileId = boatProfile.Id,
                boatName = boatProfile.BoatName,
                engineInfo = new List<ProfilePostMessageEngineInfo>(),
                moduleId = boatProfile.ModuleId,
                numberOfEngines = boatProfile.NumberOfEngines
            };

            if (boatProfile.ModuleData != null)
            {
                // ModuleData is wrapped only when present; otherwise moduleData keeps its default.
                profile.moduleData = new ProfilePostMessageModuleData(boatProfile.ModuleData);
            }

            // Engines are numbered from 1, and GetEngineInfo is called for each number up to
            // numberOfEngines.
            for (int i = 0; i < profile.numberOfEngines; i++)
            {
                var engineId = i + 1;
                var engineInfo = boatProfile.GetEngineInfo(engineId);

                // Calibration and software IDs have NUL characters removed and surrounding
                // whitespace trimmed. hp, model, name and year are set to empty strings.
                profile.engineInfo.Add(new ProfilePostMessageEngineInfo
                {
                    calibrationId = engineInfo.CalibrationId.Replace("\0", "").Trim(),
                    engineId = engineId,
                    hp = "",
                    model = "",
                    name = "",
                    hours = engineInfo.Runtime,
                    serialNumber = engineInfo.SerialNumber,
                    isVerifiedSerialNumber = engineInfo.IsVerifiedSerialNumber,
                    softwareId = engineInfo.SoftwareId.Replace("\0", "").Trim(),
                    year = ""
                });
            }

            return profile;
        }
    }
}

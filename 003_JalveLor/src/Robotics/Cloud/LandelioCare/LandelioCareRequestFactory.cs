/*
 * Builds a maintenance service record request for a finished autotest from a workshop name, run
 * time, charge cycles, firmware version and record date, filling every other field with fixed
 * text.
 */
using System;
using System.Collections.Generic;

namespace JalveLor.Robotics.Cloud.LandelioCare
{
    public static class LandelioCareRequestFactory
    {
        /// <summary>
        /// Values are passed through without checks, so null strings and negative counts end up in
        /// the request unchanged.
        /// </summary>
        public static ServiceRecordRequest Create(string workshopName, int chargeCycles, int totalRuntime, 
            string firmwareVersion, DateTime recordDate)
        {
            // The workshop name fills both the workshop Id and WorkshopName. recordDate goes
            // through the RecordDate setter, which stores it as Unix milliseconds.
            return new ServiceRecordRequest
            {
                Data = new ServiceRecordData
                {
                    Attributes = new ServiceRecordAttributes
                    {
                        MetaData = new List<ServiceRecordMetaData>
                        {
                            new ServiceRecordMetaData
                            {
                                // Value is typed object, so the two counts serialize as JSON
                                // numbers and the firmware version as a string. The firmware
                                // entry's Unit is an empty string.
                                Key = "totalRunTime",
                                Name = "Run time",
                                Value = totalRuntime,
                                Unit = "hours"
                            },
                            new ServiceRecordMetaData
                            {
                                Key = "batteryChargeCycles",
                                Name = "Charge cycles",
                                Value = chargeCycles,
                                Unit = "counter"
                            },
                            new ServiceRecordMetaData
                            {
                                Key = "firmwareVersion",
                                Name = "Firmware version",
                                Value = firmwareVersion,
                                Unit = ""
                            }
                        },
                        Workshop = new ServiceRecordWorkshop
                        {
                            Id = workshopName,
                            WorkshopName = workshopName,
                            IdType = "salesCompanyAndCustomerNumber"
                        },
                        IprId = string.Empty,
                        PerformedByType = "Workshop",
                        Title = "Autocheck 3 service",
                        Description = "Successfully performed autotest",
                        RecordDate = recordDate,
                        Type = ServiceRecordRequestType.Maintenance
                    },
                    Type = "servicerecords"
                }
            };
        }
    }
}

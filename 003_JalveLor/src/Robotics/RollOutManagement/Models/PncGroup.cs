/*
 * Roll-out group matched by product number. ContainsPnc compares without regard to hyphens unless
 * both strings have equal length.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;

namespace JalveLor.Robotics.RollOutManagement.Models
{
    public class PncGroup : RollOutGroup
    {
        [JsonProperty("pncs")]
        public List<string> PncList { get; set; }

        public bool ContainsPnc(string productNumber)
        {
            if (productNumber == null)
            {
                return false;
            }

            // Equal-length strings are compared exactly, and only strings of different lengths are
            // normalized. Example: for "123-45-678" against "12345678", the lengths 10 and 8
            // differ, both normalize to "12345678", and the call returns true.
            foreach (var pnc in PncList)
            {
                if (pnc.Length == productNumber.Length)
                {
                    if (pnc.Equals(productNumber))
                    {
                        return true;
                    }

                    continue;
                }

                if (NormalizePnc(pnc).Equals(NormalizePnc(productNumber)))
                {
                    return true;
                }
            }

            return false;
        }

        private static string NormalizePnc(string pnc)
        {
            // Only strings of exactly 9 characters keep their hyphens.
            if (pnc.Length != 9)
            {
                return pnc.Replace("-", "");
            }
            else
            {
                return pnc;
            }
        }
    }
}

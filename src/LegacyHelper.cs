using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;

namespace CalMAN_Workflow
{
    class LegacyHelper
    {
        private int LicenseId { get; set; }
        private string LicensePassword { get; set; }

        public class Credentials
        {
            public int LicenseId { get; set; }
            public string LicensePassword { get; set; }
        }

        /// <summary>
        /// Checks for a valid Calman 5.x serial number and extracts the license strings if necessary
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public Credentials GetCredentialsFromKey(string key)
        {
            Credentials creds = new Credentials();

            // StsQuery stores its result in LicenseId and LicensePassword, so those are read only
            // when it returns true. A failed lookup yields id 0 and an empty password.
            if(StsQuery(key))
            {
                creds.LicenseId = LicenseId;
                creds.LicensePassword = LicensePassword;
            }
            else
            {
                creds.LicenseId = 0;
                creds.LicensePassword = "";
            }

            return creds;
        }


        /// <summary>
        /// Uses the STS API to convert a Calman SC license to a newer license
        /// </summary>
        /// <param name="key">Calman SC serial number</param>
        private bool StsQuery(string key)
        {
            bool success = false;

            string url = string.Format("https://licensing.example?scl={0}", key);

            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // Any failure in the request, read or parse is caught below, so this method
                    // returns false rather than throwing.
                    var value = client.GetAsync(url).Result.Content.ReadAsStringAsync().Result;

                    StsData data = JsonConvert.DeserializeObject<StsData>(value);

                    // Null data or results throws here and is caught, giving false. Each entry
                    // with a nonzero id overwrites the last, so the last such entry wins.
                    foreach (KeyValuePair<string, StsEntry> entry in data.results)
                    {
                        // the key of each results entry is unknown, so a simple iterator was used
                        int licenseId = 0;
                        // A null or non-numeric pdi_license leaves licenseId at 0, so the entry is
                        // skipped.
                        int.TryParse(entry.Value.pdi_license, out licenseId);

                        if (licenseId != 0)
                        {
                            LicenseId = licenseId;
                            LicensePassword = entry.Value.pdi_license_password;
                            success = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    CalAppPlatform.AppLogger.WriteDebugMessage
                        (CalAppPlatform.UI_IO_DebugDevice.Console, ex.ToString());
                    // no need to warn the user
                }
            }

            return success;
        }

        private class StsData
        {
            public int result_count { get; set; }
            public int error { get; set; }
            [JsonProperty("results")]
            public Dictionary<string, StsEntry> results { get; set; }
        }

        private class StsEntry
        {
            public string sc_license { get; set; }
            public string pdi_license { get; set; }
            public string pdi_license_password { get; set; }
        }
    }
}

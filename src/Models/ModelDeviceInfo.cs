/*
 * Holds a record of errors and device details as a class nested inside ModelDeviceInfo. The outer
 * class declares no members of its own, so code refers to this type as ModelDeviceInfo.Log.
 */
using System;

namespace Velnobex.Models
{
    public class ModelDeviceInfo
    {
        public class Log
        {
            /// <summary>
            /// The property name itself starts with an underscore, so any serialized field name
            /// uses that spelling.
            /// </summary>
            public int _ID { get; set; }
            public string error { get; set; }
            public string nombreClase { get; set; }
            public string nombreMetodo { get; set; }
            public int id_usuario { get; set; }
            public DateTime fechaHoraLogin { get; set; }
            public string versionApp { get; set; }
            public string os_name { get; set; }
            public string os_version_number { get; set; }
            public string app_name { get; set; }
            public string app_package { get; set; }
            public string app_version_name { get; set; }
            public string app_version_code { get; set; }
            public string device_name { get; set; }
            public string device_model { get; set; }
        }
    }
}

/*
 * Pass-or-fail result with a message, returned by the IVerfy steps. Verfy evaluates a condition
 * and turns false into an Error carrying the given text.
 */
using System;

namespace DALLALIN.RMS.LicenseKey
{
    class VerfyStatus
    {
        public bool Status { get; set; }

        public string ErrMsg { get; set; }

        public VerfyStatus(bool status, string errMsg)
        {
            Status = status;
            ErrMsg = errMsg;
        }

        public VerfyStatus() { }

        public static VerfyStatus Error(string msg)
        {
            return new VerfyStatus(false, msg);
        }

        public static VerfyStatus Verfy(Func<bool> check, string errorMsg)
        {
            return check.Invoke() ? VerfyStatus.Success : VerfyStatus.Error(errorMsg);
        }

        /// <summary>
        /// One shared instance is returned for every success. Its properties are settable, so a
        /// caller must not change it.
        /// </summary>
        public readonly static VerfyStatus Success = new VerfyStatus() { Status = true, ErrMsg = string.Empty };
    }
}

/*
 * Reads license dongles, which are USB keys or camera MAC entries, and turns their numeric keys
 * into OptiKeys flags. A caller can look up the licenses of one camera by its MAC, or build the
 * combined flags of every attached device, or of USB dongles only, by testing each OptiKeys value
 * against the base reader.
 */
using evdaro.ElneLia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace evdaro.AdditionalTimingLibrary
{
    public class DongleManager : DongleReader<UsbDongleOrCameraMac>
    {
        public DongleManager(string filename, string key) : base(filename, key)
        {
        }

        /// <summary>
        /// Returns the licenses for a camera with the given mac address
        /// </summary>
        /// <param name="macAddress"></param>
        /// <returns></returns>
        public OptiKeys GetLicensesForCamera(string macAddress)
        {
            // Colons are stripped from both sides, so "00:1A:2B" matches "001A2B". The first match
            // wins, and when there is no match the result is None.
            var dongleCamera = GetDongles()
                .FirstOrDefault(p=>p.SerialNumber.Replace(@":","") == macAddress.Replace(@":",""));
            if (dongleCamera != null) return dongleCamera.OptiKey;
            return OptiKeys.None;
        }

        public bool IsDongleWithKeyAttached(OptiKeys key)
        {
            return HasKey((int)key);
        }

        public OptiKeys GetAllLicensesForAttachedUsbDonglesOrConnectedCameras()
        {
            OptiKeys ret = OptiKeys.None;
            // Every defined OptiKeys value is tested, and each one found is OR-ed into the result.
            foreach(OptiKeys o in Enum.GetValues(typeof(OptiKeys)))
            {
                if (IsDongleWithKeyAttached(o)) ret |= o;
            }
            return ret;
        }

        public bool IsUsbDongleWithKeyAttached(OptiKeys key)
        {
            return HasUsbKey((int)key);
        }

        public OptiKeys GetAllLicensesForAttachedUsbDongles()
        {
            OptiKeys ret = OptiKeys.None;
            foreach (OptiKeys o in Enum.GetValues(typeof(OptiKeys)))
            {
                if (IsUsbDongleWithKeyAttached(o)) ret |= o;
            }
            return ret;
        }
    }

    public class UsbDongleOrCameraMac: evdaro.ElneLia.UsbDongle
    {

        public OptiKeys OptiKey => (OptiKeys)Key;

        public List<OptiKeys> GetSingleOptiKeys()
        {
            var ret = new List<OptiKeys>();
            foreach (int o in Enum.GetValues(typeof(OptiKeys)))
            {
                // A value is listed when all of its bits are set in Key. For example, with Key 5
                // the defined values 1, 4 and 5 would all be listed. Enum.GetValues returns them
                // in ascending order.
                if ((Key & o) == (int)o) ret.Add((OptiKeys) o);
            }
            return ret;
        }        

        /// <summary>
        /// Forwards to the base property without change.
        /// </summary>
        public new string SerialNumber
        {
            get
            {
                return base.SerialNumber;
            }
            set
            {
                base.SerialNumber = value;
            }
        }

        public string LicensesString
        {
            get
            {
                var list = GetSingleOptiKeys();
                // The list is in ascending order, so the entry removed is the lowest key, and only
                // when there is more than one.
                if (list.Count > 1) list.RemoveAt(0); //remove OptiC license
                return (string.Join(", ", list));
            }
        }
    }
}

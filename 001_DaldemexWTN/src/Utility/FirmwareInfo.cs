using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Daldemex.WTN.Utility.Exceptions;

namespace Daldemex.WTN.Utility
{
    /// <summary>
    /// Reads the version text that a WTN firmware image carries from its Intel-HEX file.
    /// </summary>
    public static class FirmwareInfo
    {
        private static readonly Regex VersionPattern = new Regex(@"\d+\.\d+(\.\d+)*");

        /// <summary>
        /// Returns the first version number (digits and dots, such as "13.2.7") stored as ASCII in
        /// the image's data records, or null when the file does not exist or holds none. A record
        /// that is not valid Intel-HEX (no colon, odd digits, wrong length or checksum) throws
        /// InvalidHexFileException.
        /// </summary>
        public static string GetFirmwareVersion(string hexPath)
        {
            if (!File.Exists(hexPath))
                return null;

            List<byte> image = new List<byte>();
            foreach (string rawLine in File.ReadAllLines(hexPath))
            {
                string line = rawLine.Trim();
                if (line.Length == 0)
                    continue;
                byte[] record = ParseRecord(line);
                byte type = record[3];
                if (type == 0x00)
                    image.AddRange(new ArraySegment<byte>(record, 4, record[0]));
                else if (type == 0x01)
                    break;
            }

            Match match = VersionPattern.Match(Encoding.ASCII.GetString(image.ToArray()));
            return match.Success ? match.Value : null;
        }

        private static byte[] ParseRecord(string line)
        {
            if (line[0] != ':' || line.Length < 11 || (line.Length - 1) % 2 != 0)
                throw new InvalidHexFileException();

            byte[] record = new byte[(line.Length - 1) / 2];
            byte sum = 0;
            for (int i = 0; i < record.Length; i++)
            {
                if (!byte.TryParse(line.Substring(1 + 2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out record[i]))
                    throw new InvalidHexFileException();
                sum += record[i];
            }
            // length, address (2), type, data, checksum; all bytes add up to zero
            if (record.Length != record[0] + 5 || sum != 0)
                throw new InvalidHexFileException();
            return record;
        }
    }
}

namespace evdaro.ElneLia
{
    /// <summary>
    /// One decrypted key-file record.
    /// </summary>
    class FileDongle
    {
        /// <summary>
        /// Seriennummer des USB-Sticks
        /// </summary>
        public string Serialnumber { get; set; }

        /// <summary>
        /// Programmschlüssel
        /// </summary>
        public int Key { get; set; }
    }
}

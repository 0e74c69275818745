/*
 * Holds a competition's name, optional date, description, folder and visibility flag as settable
 * properties.
 */
using System;
using LiteDB;

namespace IDCam
{
    class LiteDbCompetition
    {
        public string Name { get; set; }
        public DateTime? Date { get; set; }
        public string Description { get; set; }
        public string Folder { get; set; }
        public bool Visible { get; set; }

    }
}

// Stand-in for NewTek.NDI (the NDI SDK wrapper; the NDI runtime can't be had here): a finder that finds no sources.
using System;
using System.Collections.ObjectModel;

namespace NewTek.NDI
{
    public class Source
    {
        public string ComputerName { get; set; }
        public string SourceName { get; set; }
    }

    public class Finder : IDisposable
    {
        public Finder(bool showLocalSources, string[] groups, string[] extraIps) { }
        public ObservableCollection<Source> Sources { get; } = new ObservableCollection<Source>();
        public void Dispose() { }
    }
}

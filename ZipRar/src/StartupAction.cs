namespace ZipRar
{
    public enum StartupAction
    {
        None,           // normal launch
        Open,           // open archive given on command line
        Compress,       // show the compress dialog for the given files
        QuickZip,
        Quick7z,
        ExtractDialog,  // show the extract dialog for an archive
        ExtractHere,
        ExtractFolder,
        Test,
        RegisterShell,
        UnregisterShell
    }
}

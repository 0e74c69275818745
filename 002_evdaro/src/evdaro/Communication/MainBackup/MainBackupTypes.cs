/*
 * Marks a connection as main, backup or neither; None is 0, the default.
 */
namespace evdaro.Communication.MainBackup
{
    public enum MainBackupTypes
    {
        None,
        Main,
        Backup
    }
}

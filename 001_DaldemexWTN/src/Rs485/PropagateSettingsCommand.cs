/*
 * Defines the settings-propagation command with a 2-byte payload that no property of this class
 * reads or writes; Index names offset 1 as reserved.
 */
using System;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class PropagateSettingsCommand : Rs485Command
    {
        private enum Index
        {
            Rfu = 1
        }

        protected override int PayloadSize
        {
            get { return 2; }
        }

        public PropagateSettingsCommand(byte[] cmdData = null) : base(cmdData)
        {
            Cmd = (byte)CommandId.PROPAGATE_SETTINGS;
        }

        public PropagateSettingsCommand(byte addr) : base(addr, CommandId.PROPAGATE_SETTINGS)
        {
        }
    }
}

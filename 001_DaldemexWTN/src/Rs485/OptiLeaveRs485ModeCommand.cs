/*
 * Defines an address-only command with an empty payload, sent with an OptiCommandId value cast
 * into the CommandId type and a default address of 2.
 */
using System;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class OptiLeaveRs485ModeCommand : Rs485Command
    {
        protected override int PayloadSize
        {
            get { return 0; }
        }

        public OptiLeaveRs485ModeCommand(byte addr = 2) : base(addr, (CommandId)OptiCommandId.LEAVE_RS485_MODE)
        {
        }
    }
}

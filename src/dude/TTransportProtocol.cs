/*
 * COM-visible transport choices with explicit values 1 and 2, chosen before connection parameters
 * are set.
 */
using System;
using System.Runtime.InteropServices;

namespace dude
{
    [Guid("5C2F0F23-17FE-468B-9A51-66CA0DA1C2AB")]
    [ComVisible(true)]
    public enum TTransportProtocol
    {
        ctc_RS232 = 1,
        ctc_TCPIP = 2,
    }
}

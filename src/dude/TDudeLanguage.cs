/*
 * COM-visible language setting; DudeServ maps the command-line language option onto it.
 */
using System;
using System.Runtime.InteropServices;

namespace dude
{
    [Guid("39EC461F-FAA6-4F9A-A309-2DFD950D9846")]
    [ComVisible(true)]
    public enum TDudeLanguage
    {
        English = 0,
        Romanian = 1,
    }
}

/*
 * COM-visible script kinds; the command-line tool passes DS for every script it runs.
 */
using System;
using System.Runtime.InteropServices;

namespace dude
{
    [Guid("17129BF1-6D68-4737-8B81-833793FA1AC1")]
    [ComVisible(true)]
    public enum TScriptType
    {
        DS,
        FPrint,
    }
}

/*
 * Event arguments carrying one public, settable Text string.
 */
using System;

namespace DravoTix
{
    #region message events

    public class TextEventArgs : EventArgs
    {
        public string Text;

        public TextEventArgs()
        {
        }
    }

    #endregion
}

// Stand-in for EPiServer CMS's scheduled job base; the host page runs Execute and shows the status messages.
using System;

namespace EPiServer.BaseLibrary.Scheduling
{
    public abstract class JobBase
    {
        /// <summary>Raised with each status message; the host shows them.</summary>
        public event Action<string> StatusChanged;

        public abstract string Execute();

        protected void OnStatusChanged(string statusMessage)
        {
            var handler = StatusChanged;
            if (handler != null)
                handler(statusMessage);
        }
    }
}
